/*
 * Runs the save and load screen. ShowSave or ShowLoad sets the mode, and ShowFiles swaps the
 * header and action buttons, rebuilds the list and shows the panel. Load and delete look names up
 * only in the list from the last refresh, so a typed name counts only if it matches a listed file
 * exactly after trimming. Saving accepts any non-empty name, and after a save a queued basic-menu
 * function runs.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the saved games. The name field holds the file to act on: typed, or filled by clicking a
/// file in the list; save, load and delete work on it.
/// </summary>
public class FileMenu : MenuPanel
{
    public Text headerLabel;
    public InputField fileNameInput;
    public LayoutGroup fileListGrid;
    public GameObject listButtonPrefab;
    public GameObject saveButton;
    public GameObject loadButton;

    public bool isSaveMode;

    /// <summary>
    /// Snapshot taken by the last RefreshList; FileNamed searches only this, which is why delete
    /// rebuilds the list afterwards.
    /// </summary>
    List<FileMetadata> files = new List<FileMetadata>();

    public void ShowSave(string currentFileName)
    {
        isSaveMode = true;
        fileNameInput.text = currentFileName ?? string.Empty;
        ShowFiles();
    }

    public void ShowLoad()
    {
        isSaveMode = false;
        fileNameInput.text = string.Empty;
        ShowFiles();
    }

    void ShowFiles()
    {
        headerLabel.text = TextDisplay.LabelForMenuFunction(isSaveMode ? MenuFunction.Save : MenuFunction.Load);
        saveButton.SetActive(isSaveMode);
        loadButton.SetActive(!isSaveMode);
        RefreshList();
        Show();
    }

    public void RefreshList()
    {
        // Old buttons are cleared first so repeated refreshes don't stack entries; each button
        // carries its FileMetadata in loadedObject for OnSelectedFile to read back.
        Menu.ClearGrid(fileListGrid);
        files = FileManager.FileNames(SortMethod());
        foreach (FileMetadata file in files)
        {
            GameObject go = Instantiate(listButtonPrefab, fileListGrid.transform);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            ListButton button = go.GetComponent<ListButton>();
            button.loadedObject = file;
            button.buttonText.text = file.name;
            button.onSelectedDelegate += OnSelectedFile;
        }
    }

    // The player's choice of order, kept in the preferences; newest first until chosen.
    static FileSortMethod SortMethod()
    {
        return (FileSortMethod)PlayerPrefs.GetInt(Preferences.PrefMiscFileSortMethod, (int)FileSortMethod.ModifiedDescending);
    }

    public void OnSortPressed()
    {
        // Toggles between two orders: any stored value other than ModifiedDescending moves to
        // ModifiedDescending.
        FileSortMethod next = SortMethod() == FileSortMethod.ModifiedDescending ? FileSortMethod.AlphabeticalAscending : FileSortMethod.ModifiedDescending;
        PlayerPrefs.SetInt(Preferences.PrefMiscFileSortMethod, (int)next);
        RefreshList();
    }

    void OnSelectedFile(InteractiveMenuElement element)
    {
        fileNameInput.text = ((FileMetadata)((ListButton)element).loadedObject).name;
    }

    string EnteredName()
    {
        return (fileNameInput.text ?? string.Empty).Trim();
    }

    FileMetadata FileNamed(string name)
    {
        return files.Find(f => f.name == name);
    }

    public void OnSavePressed()
    {
        string name = EnteredName();
        // A name that is empty after trimming does nothing, and a failed SaveAs also leaves the
        // panel open.
        if (name.Length == 0)
        {
            return;
        }
        if (!FileManager.SaveAs(name, false))
        {
            return;
        }
        Hide();
        // A quit or exit that waited on the save prompt goes ahead now.
        BasicMenu basicMenu = Menu.Instance.basicMenu;
        MenuFunction queued = basicMenu.queuedMenuFunction;
        if (queued != MenuFunction.None)
        {
            // Reset before ShowMenu is called, so the queued function is used once.
            basicMenu.queuedMenuFunction = MenuFunction.None;
            basicMenu.ShowMenu(queued);
        }
    }

    public void OnLoadPressed()
    {
        string name = EnteredName();
        FileMetadata file = FileNamed(name);
        if (null == file)
        {
            return;
        }
        // The panels are hidden and the map cleared before TryLoad, so a failed load reports
        // through a modal message tied to MenuFunction.Welcome.
        Hide();
        Menu.Instance.homePanel.Hide();
        GameManager.ClearMap();
        GameManager.isLoading = true;
        LoadResult result = FileManager.TryLoad(file.name, file.fileSource);
        if (result != LoadResult.OK)
        {
            Menu.Instance.modalMessagePanel.ShowOKMessage(TextDisplay.LabelForLoadResult(result), MenuFunction.Welcome);
        }
    }

    public void OnDeletePressed()
    {
        FileMetadata file = FileNamed(EnteredName());
        if (null == file)
        {
            return;
        }
        string path = FileManager.FullPathForSaveFile(file.name, file.fileSource);
        // A listed file already gone from disk is skipped without error; the input is emptied and
        // the list rebuilt either way.
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        fileNameInput.text = string.Empty;
        RefreshList();
    }

    public void OnBackPressed()
    {
        Hide();
        Menu.BackToRoot();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}
