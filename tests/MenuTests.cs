/*
 * Drives the menus the way a player would, through TestWorld.Run scripts of key presses, button
 * calls, field sets and waits, plus direct OnClick calls on list rows. Every Run returns error
 * text, which each test adds up and expects to be empty at the end. Boot clears the scene and
 * starts the program again, so a second Boot in one test shows what PlayerPrefs carried over.
 * Dispose deletes the keys the tests write, reloads the language, clears both pause flags and
 * clears the scene, so the next test starts without them.
 */
using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// The options menus from the home panel and the panels of a running game, driven as the start
// drives them (keys, wired buttons, typed fields) and, for list rows, by the click the cursor gives.
[Collection("Game")]
public class MenuTests : IDisposable
{
    // Preferences, bindings and the pause are kept between boots: put back what these tests set.
    public void Dispose()
    {
        // "Bindings" is deleted along with the preference keys, because the rebinding tests store
        // their changed controls there.
        foreach (string key in new[] { Preferences.PrefAudioMusicVolume, Preferences.PrefVideoKeyShadows, Preferences.PrefInterfaceKeyLanguage, "Bindings" })
            PlayerPrefs.DeleteKey(key);
        // The language is reloaded only when a LocalizationManager exists, so the text follows the
        // deleted language key.
        if (LocalizationManager.Instance != null)
            LocalizationManager.Instance.LoadCurrentLanguage();
        TimeManager.isManuallyPaused = false;
        TimeManager.isMenuPaused = false;
        EngineLoop.ClearScene();
    }

    // The program started again: the scene loads and StartupManager applies the stored preferences.
    static string Boot(params string[] commands)
    {
        EngineLoop.ClearScene();
        Program.Boot();
        // Every boot begins with "wait 10" ahead of the caller's commands, so startup runs before
        // the first menu call.
        return TestWorld.Run(commands.Prepend("wait 10").ToArray());
    }

    /// <summary>
    /// Interface rows are looked up in videoPreferencesMenu too. First throws when no row has the
    /// key.
    /// </summary>
    static PreferenceCategoryItem Category(string key) =>
        (PreferenceCategoryItem)Menu.Instance.videoPreferencesMenu.categoryItems.First(i => ((PreferenceCategoryItem)i).preferenceKey == key);

    // The player clicks a preference row, then one of its options.
    static void Choose(string key, string option)
    {
        Category(key).OnClick();
        // The option row is the one whose loadedObject is the option's string.
        Menu.Instance.videoPreferencesMenu.listItems.First(b => (string)b.loadedObject == option).OnClick();
    }

    [Fact]
    public void PreferencesAreSavedAndAppliedAgainAtTheNextStart()
    {
        string errors = Boot("call HomePanel.OnOptionsPressed", "call BasicMenu.OnAudioPressed", "set AudioControlsPanel.musicVolumeSlider 40",
            "call AudioControlsPanel.OnVolumeChanged", "call AudioControlsPanel.OnBackPressed", "call BasicMenu.OnVideoPressed");
        Assert.Equal(0.4f, Preferences.musicVolume, 3);
        // Low shadows set HardOnly with a shadow distance of 75, and the row label reads "Low".
        Choose(Preferences.PrefVideoKeyShadows, Preferences.PrefGenericOptionLow);
        Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
        Assert.Equal(75f, QualitySettings.shadowDistance);
        Assert.Equal("Low", Category(Preferences.PrefVideoKeyShadows).preferenceValueLabel.text);

        // Both values are overwritten before the second boot, so the checks after it pass only if
        // the boot restores them from stored preferences.
        Preferences.musicVolume = 1f;
        QualitySettings.shadows = ShadowQuality.All;
        errors += Boot("call HomePanel.OnOptionsPressed", "call BasicMenu.OnAudioPressed");
        Assert.Equal(0.4f, Preferences.musicVolume, 3);
        Assert.Equal(40f, Menu.Instance.audioControlsPanel.musicVolumeSlider.value);
        Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
        Assert.Equal("", errors);
    }

    [Fact]
    public void ChoosingALanguageChangesTheTextsAndStays()
    {
        string errors = Boot("call HomePanel.OnOptionsPressed", "call BasicMenu.OnInterfacePressed");
        // The context-commands row reads "On" in English before the language is changed.
        Assert.Equal("On", Category(Preferences.PrefInterfaceKeyContextCommands).preferenceValueLabel.text);
        Choose(Preferences.PrefInterfaceKeyLanguage, Preferences.PrefInterfaceOptionLanguageFrench);
        Assert.Equal(UserLanguage.French, LocalizationManager.Instance.currentLanguage);
        // the open menu is rebuilt in the new language, with the language row open again
        Assert.Equal("Oui", Category(Preferences.PrefInterfaceKeyContextCommands).preferenceValueLabel.text);
        // Seven entries are listed, the options of the reopened language row.
        Assert.Equal(7, Menu.Instance.videoPreferencesMenu.listItems.Count);

        // A boot with no commands still runs the wait, and French comes back from PlayerPrefs.
        errors += Boot();
        Assert.Equal("Annuler", TextDisplay.Text("Cancel"));
        Assert.Equal("", errors);
    }

    [Fact]
    public void RebindingAControlChangesTheKeyItAnswersTo()
    {
        string errors = Boot("call HomePanel.OnOptionsPressed", "call BasicMenu.OnControlsPressed");
        ControlsMenu controls = Menu.Instance.controlsMenu;
        GameActionSet actions = CustomCursor.Instance.userInput.gameActionSet;
        // The pause row is found by its loadedObject being the TogglePause action. Its default key
        // is Space.
        var row = (ControlsListItem)controls.listItems.First(i => i.loadedObject == actions.TogglePause);
        Assert.Equal("Space", row.keyLabel.text);
        // Clicking the row shows the listening overlay, and the next key press ends listening and
        // becomes the binding.
        row.OnClick();
        Assert.True(controls.listenInterruptOverlay.activeSelf);
        errors += TestWorld.Run("key V");
        Assert.False(controls.listenInterruptOverlay.activeSelf);
        Assert.Equal("V", row.keyLabel.text);
        // Escape gives up listening and keeps the binding
        row.OnClick();
        errors += TestWorld.Run("key Escape");
        Assert.False(actions.TogglePause.IsListeningForBinding);
        // Single holds only if V replaced Space instead of being added beside it.
        Assert.Equal(new KeyBindingSource(Key.V), actions.TogglePause.Bindings.Single());

        // the binding is loaded at the next start, and the key pauses the game
        TestWorld.NewGame();
        // Space no longer pauses, while V sets the manual pause.
        errors += TestWorld.Run("key Space");
        Assert.False(TimeManager.isPaused);
        errors += TestWorld.Run("key V");
        Assert.True(TimeManager.isManuallyPaused);
        Assert.Equal("", errors);
    }

    [Fact]
    public void ThePauseKeyPausesAndResumesTheGame()
    {
        TestWorld.NewGame();
        // Space sets the manual pause, shows the pause panel and stops game time.
        string errors = TestWorld.Run("key Space");
        Assert.True(TimeManager.isManuallyPaused);
        Assert.True(Menu.Instance.pausePanel.IsVisible());
        Assert.Equal(0f, TimeManager.deltaGameTime);
        errors += TestWorld.Run("call PausePanel.OnResumePressed");
        Assert.False(TimeManager.isPaused);
        Assert.False(Menu.Instance.pausePanel.IsVisible());
        // Two presses pause and resume, so game time runs again.
        errors += TestWorld.Run("key Space", "key Space");
        Assert.False(TimeManager.isPaused);
        Assert.True(TimeManager.deltaGameTime > 0f);

        // while the game menu holds the game, the key does not toggle the pause under it
        errors += TestWorld.Run("key F10", "key Space");
        // F10 sets the menu pause, and the Space pressed after it leaves the manual pause unset.
        Assert.True(TimeManager.isMenuPaused);
        Assert.False(TimeManager.isManuallyPaused);
        errors += TestWorld.Run("call BasicMenu.OnReturnToGamePressed", "wait 1");
        Assert.False(TimeManager.isPaused);
        Assert.Equal("", errors);
    }

    [Fact]
    public void TheResearchPanelShowsProgressAndCompletedResearch()
    {
        GameManager gm = TestWorld.NewGame();
        // Adding 4 of the 10 knowledge needed shows "4 / 10" and a slider at 0.4. Pasture is not
        // listed while farming is incomplete.
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeFarming, 4);
        ResearchPanel panel = Menu.Instance.researchPanel;
        Menu.Instance.buildActionPanel.GetComponentsInChildren<ActionCategoryButton>().First(b => b.actionMode == PlayerActionMode.Research).OnClick();
        string errors = TestWorld.Run("wait 1");
        Assert.Same(panel, Menu.Instance.TopModalPanel());
        ResearchListItem farming = panel.listItems.Single(i => i.loadedResearch == RecipeType.ResearchFarming);
        Assert.Equal("4 / 10", farming.counter.text);
        Assert.Equal(0.4f, farming.progressSlider.value, 3);
        Assert.DoesNotContain(panel.listItems, i => i.loadedResearch == RecipeType.ResearchPasture);

        // completing it refreshes the open panel; reopened, it moves to the completed group and
        // what it unlocks is pending
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeFarming, 6);
        Assert.Equal(TextDisplay.Text("ResearchComplete"), farming.counter.text);
        int completed = panel.completedResearchGroup.transform.childCount;
        // Notifications are closed before R is pressed, and here R closes the research panel.
        errors += TestWorld.CloseNotifications() + TestWorld.Run("key R");
        Assert.False(panel.IsVisible());
        panel.Show();
        errors += TestWorld.Run("wait 1");
        Assert.DoesNotContain(panel.listItems, i => i.loadedResearch == RecipeType.ResearchFarming);
        Assert.Contains(panel.listItems, i => i.loadedResearch == RecipeType.ResearchPasture);
        Assert.Equal(completed + 1, panel.completedResearchGroup.transform.childCount);
        Assert.Equal("", errors);
    }

    [Fact]
    public void GamePanelsOpenByTheirKeysTheTutorialStepAndVictory()
    {
        GameManager gm = TestWorld.NewGame();
        Menu menu = Menu.Instance;
        // Each key opens its panel, and pressing it again closes it before the next key. The
        // economy panel's first icon starts with the compressed gold count followed by " (".
        string errors = TestWorld.Run("key O");
        Assert.Same(menu.economyPanel, menu.TopModalPanel());
        Assert.StartsWith(TextDisplay.CompressedNumber(gm.sharedInventory.Count(ItemType.Gold)) + " (",
            menu.economyPanel.costGrid.GetComponentsInChildren<CostIcon>()[0].textLabel.text);
        errors += TestWorld.Run("key O", "key I");
        Assert.Same(menu.playerInventoryPanel, menu.TopModalPanel());
        // The inventory grid has one child for each item whose shared count is above zero.
        Assert.Equal(gm.sharedInventory.items.Count(kv => kv.Value > 0), menu.playerInventoryPanel.itemGrid.transform.childCount);
        errors += TestWorld.Run("key I", "key K");
        Assert.Equal(AgentManager.Instance.agents.Count, menu.workerOverviewPanel.listItems.Count);
        errors += TestWorld.Run("key K", "key P");
        Assert.Equal(4, menu.productionChartPanel.costGrid.GetComponentsInChildren<CostIcon>().Length);
        errors += TestWorld.Run("key P");
        Assert.Null(menu.TopModalPanel());

        // with a base, a house and workers the last tutorial step shows; confirmed, it is done
        TestWorld.Place(BuildingType.Lodge, 4, 0);
        // Placing the lodge raises a notification that carries sub-notifications.
        Assert.NotNull(menu.notificationPanel.currentNotification.subNotifications);
        errors += TestWorld.CloseNotifications() + TestWorld.Run("wait 130");
        Assert.True(menu.tutorialPanel.IsVisible());
        Assert.Equal(TutorialState.FinishTutorial, TutorialManager.Instance.currentState);
        menu.tutorialPanel.confirmButton.OnClick();
        errors += TestWorld.Run("wait 40");
        Assert.True(TutorialManager.Instance.hasCompletedTutorial);
        Assert.False(menu.tutorialPanel.IsVisible());

        // Victory sets the menu pause, and the victory button lifts it.
        gm.DeclareVictory();
        errors += TestWorld.Run("wait 1");
        Assert.True(TimeManager.isMenuPaused);
        errors += TestWorld.Run("call VictoryPanel.OnButtonPressed");
        Assert.False(TimeManager.isPaused);
        Assert.Equal("", errors);
    }

    [Fact]
    public void AKeyTheDefaultsNeverNameCanBeBound()
    {
        string errors = Boot("call HomePanel.OnOptionsPressed", "call BasicMenu.OnControlsPressed");
        GameActionSet actions = CustomCursor.Instance.userInput.gameActionSet;
        var row = (ControlsListItem)Menu.Instance.controlsMenu.listItems.First(i => i.loadedObject == actions.BuildMenu);
        // N is bound to the build menu even though no default binding names it.
        row.OnClick();
        errors += TestWorld.Run("key N");
        Assert.Equal("N", row.keyLabel.text);

        // loaded by its name at the next start, N opens the build menu and B no longer does
        TestWorld.NewGame();
        // After the new start, B no longer opens the build menu and N does.
        errors += TestWorld.Run("key B");
        Assert.False(Menu.Instance.buildMenu.IsVisible());
        errors += TestWorld.Run("key N");
        Assert.True(Menu.Instance.buildMenu.IsVisible());
        Assert.Equal("", errors);
    }
}
