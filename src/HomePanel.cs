using System.IO;
using UnityEngine;

/// <summary>
/// The title screen: new game, continue the last save, load, options, credits and quit.
/// </summary>
public class HomePanel : MenuPanel
{
    public GameObject continueButton;

    public override void Show()
    {
        // Continue needs a save to go back to: the last one saved or loaded, where LoadDefault looks.
        continueButton.SetActive(PlayerPrefs.HasKey(Preferences.LastSavedGame) && File.Exists(FileManager.FullPathForSaveFile(
            PlayerPrefs.GetString(Preferences.LastSavedGame), Platform.Instance.GetFileSource())));
        base.Show();
    }

    public void OnNewGamePressed() { Menu.Instance.basicMenu.ShowMenu(MenuFunction.NewGame); }
    public void OnContinuePressed() { Menu.Instance.basicMenu.ShowMenu(MenuFunction.ResumeLastGame); }
    public void OnLoadPressed() { Menu.Instance.basicMenu.ShowMenu(MenuFunction.Load); }
    public void OnOptionsPressed() { Menu.Instance.basicMenu.ShowMenu(MenuFunction.Options); }
    public void OnQuitPressed() { Menu.Instance.basicMenu.ShowMenu(MenuFunction.Exit); }

    public void OnCreditsPressed()
    {
        Hide();
        Menu.Instance.creditsPanel.Show();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
