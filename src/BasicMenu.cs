/*
 * ShowMenu is the single dispatch: grid buttons, through OnSelectedButton, and the On...Pressed
 * handlers both route into it. The GameMenu, Options and SavePrompt functions rebuild this panel's
 * button grid through ShowButtons. Most other functions hide this panel and open another panel or
 * act directly. QuitToMain and Exit stop at a save prompt when a running game has unsaved changes.
 * The request is kept in queuedMenuFunction so that the prompt's without-saving choice knows
 * whether to quit to the main screen or exit. Both without-saving branches reset it to None.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The button menus of the game (game menu, options, save prompt) and the dispatch of every menu
/// function to the panel or action that performs it.
/// </summary>
public class BasicMenu : MenuPanel
{
    public Text headerLabel;
    public LayoutGroup buttonGrid;
    public GameObject listButtonPrefab;

    /// <summary>
    /// The header function of the button set last built by ShowButtons.
    /// </summary>
    public MenuFunction displayedFunction;

    // A function waiting on the save prompt (quit to main or exit), run once the game is saved.
    [System.NonSerialized]
    public MenuFunction queuedMenuFunction;

    public void ShowMenu(MenuFunction f)
    {
        Menu menu = Menu.Instance;
        GameManager gm = GameManager.Instance;
        // Functions without a case, such as None, do nothing.
        switch (f)
        {
            case MenuFunction.Welcome:
                Hide();
                menu.homePanel.Show();
                break;
            case MenuFunction.GameMenu:
                ShowButtons(f, MenuFunction.ReturnToGame, MenuFunction.Save, MenuFunction.Load, MenuFunction.Options,
                    MenuFunction.Help, MenuFunction.QuitToMain, MenuFunction.Exit);
                break;
            case MenuFunction.Options:
                ShowButtons(f, MenuFunction.Audio, MenuFunction.Video, MenuFunction.Interface, MenuFunction.Gameplay,
                    MenuFunction.Controls, MenuFunction.Root);
                break;
            case MenuFunction.SavePrompt:
                // The middle button follows the queued request: a queued Exit offers
                // ExitWithoutSaving, anything else QuitWithoutSaving.
                ShowButtons(f, MenuFunction.Save,
                    queuedMenuFunction == MenuFunction.Exit ? MenuFunction.ExitWithoutSaving : MenuFunction.QuitWithoutSaving,
                    MenuFunction.Root);
                break;
            case MenuFunction.Root:
                Menu.BackToRoot();
                break;
            case MenuFunction.ReturnToGame:
                Hide();
                break;
            case MenuFunction.NewGame:
                Hide();
                menu.homePanel.Hide();
                gm.ShowCreateScreen();
                break;
            case MenuFunction.ResumeLastGame:
                Hide();
                menu.homePanel.Hide();
                gm.LoadDefault();
                break;
            case MenuFunction.Save:
                Hide();
                // The save dialog opens with the current file name already filled in.
                menu.fileMenu.ShowSave(gm.currentFileName);
                break;
            case MenuFunction.Load:
                Hide();
                menu.fileMenu.ShowLoad();
                break;
            case MenuFunction.Help:
                Hide();
                menu.guideMenu.ShowTarget(null);
                break;
            case MenuFunction.Audio:
                Hide();
                menu.audioControlsPanel.Show();
                break;
            case MenuFunction.Video:
            // These three pages share one preferences panel, which tells them apart by the
            // function passed.
            case MenuFunction.Interface:
            case MenuFunction.Gameplay:
                Hide();
                menu.videoPreferencesMenu.ShowFunction(f);
                break;
            case MenuFunction.Controls:
                Hide();
                menu.controlsMenu.Show();
                break;
            case MenuFunction.QuitToMain:
            case MenuFunction.Exit:
                // Unsaved changes in a running game ask first.
                if (gm.gameState == GameState.InGame && gm.isSaveFileStale)
                {
                    queuedMenuFunction = f;
                    ShowMenu(MenuFunction.SavePrompt);
                }
                else
                {
                    // Recurses once into the matching without-saving case, so both paths end the
                    // same way.
                    ShowMenu(f == MenuFunction.Exit ? MenuFunction.ExitWithoutSaving : MenuFunction.QuitWithoutSaving);
                }
                break;
            case MenuFunction.QuitWithoutSaving:
                // The request is cleared so a later prompt does not reuse it.
                queuedMenuFunction = MenuFunction.None;
                Hide();
                // The map is cleared before the welcome screen shows, so nothing of the old game
                // remains.
                GameManager.ClearMap();
                menu.ShowWelcome();
                break;
            case MenuFunction.ExitWithoutSaving:
                queuedMenuFunction = MenuFunction.None;
                Application.Quit();
                break;
            case MenuFunction.ShowOutputLogLocation:
                // Opens the persistent data folder with the operating system as a file URL.
                Application.OpenURL("file://" + Application.persistentDataPath);
                break;
        }
    }

    /// <summary>
    /// Each button stores its function in loadedObject, and OnSelectedButton reads it back; the
    /// grid is cleared first so earlier buttons do not remain.
    /// </summary>
    void ShowButtons(MenuFunction header, params MenuFunction[] functions)
    {
        displayedFunction = header;
        headerLabel.text = TextDisplay.LabelForMenuFunction(header);
        Menu.ClearGrid(buttonGrid);
        foreach (MenuFunction f in functions)
        {
            GameObject go = Instantiate(listButtonPrefab, buttonGrid.transform);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            ListButton button = go.GetComponent<ListButton>();
            button.loadedObject = f;
            button.buttonText.text = TextDisplay.LabelForMenuFunction(f);
            button.onSelectedDelegate += OnSelectedButton;
        }
        Show();
    }

    void OnSelectedButton(InteractiveMenuElement element)
    {
        ShowMenu((MenuFunction)((ListButton)element).loadedObject);
    }

    public void OnReturnToGamePressed() { ShowMenu(MenuFunction.ReturnToGame); }
    public void OnSavePressed() { ShowMenu(MenuFunction.Save); }
    public void OnLoadPressed() { ShowMenu(MenuFunction.Load); }
    public void OnOptionsPressed() { ShowMenu(MenuFunction.Options); }
    public void OnHelpPressed() { ShowMenu(MenuFunction.Help); }
    public void OnAudioPressed() { ShowMenu(MenuFunction.Audio); }
    public void OnVideoPressed() { ShowMenu(MenuFunction.Video); }
    public void OnInterfacePressed() { ShowMenu(MenuFunction.Interface); }
    public void OnGameplayPressed() { ShowMenu(MenuFunction.Gameplay); }
    public void OnControlsPressed() { ShowMenu(MenuFunction.Controls); }
    public void OnQuitToMainPressed() { ShowMenu(MenuFunction.QuitToMain); }
    /// <summary>
    /// Makes the same choice as the save prompt's middle button, from the queued request.
    /// </summary>
    public void OnQuitWithoutSavingPressed() { ShowMenu(queuedMenuFunction == MenuFunction.Exit ? MenuFunction.ExitWithoutSaving : MenuFunction.QuitWithoutSaving); }
    public void OnExitPressed() { ShowMenu(MenuFunction.Exit); }
    public void OnBackPressed() { ShowMenu(MenuFunction.Root); }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}
