/*
 * Drives a fresh game through the in-game menu and the home panel with command strings, then
 * checks the files on disk, the player prefs and the game that loads back. Each test begins with
 * NewGame, which clears the scene, deletes each file directly in the saves directory and forgets
 * the last saved game. A listed save or a Continue button can then only come from the test itself.
 * A saved state and a reloaded one are compared as JSON after Comparable puts lists in a fixed
 * order and drops the fields that loading rewrites.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The game menu's file menu and the home panel: save, the list of saves, load, continue, delete.
[Collection("Game")]
public class FileMenuTests : IDisposable
{
    /// <summary>
    /// Clears the scene after each test, so the next test in the collection does not start inside
    /// this one's game or menus.
    /// </summary>
    public void Dispose() => EngineLoop.ClearScene();

    static string SavesDir => FileManager.SaveGamesDirectory();

    // A new game in a freshly booted scene, with no saves on disk yet.
    static GameManager NewGame()
    {
        EngineLoop.ClearScene();
        // Saves from an earlier test would otherwise appear in the file list and make Continue
        // available.
        foreach (string file in Directory.GetFiles(SavesDir))
            File.Delete(file);
        PlayerPrefs.DeleteKey(Preferences.LastSavedGame);
        return TestWorld.NewGame();
    }

    /// <summary>
    /// Each command's result is ignored here; ExitWithoutSavingEndsTheStart calls Program.Run
    /// itself where the returned bool matters.
    /// </summary>
    static void Run(params string[] commands)
    {
        foreach (string line in commands)
            Program.Run(line);
    }

    static string SaveText(string name) => File.ReadAllText(FileManager.FullPathForSaveFile(name, FileSource.ApplicationPersistentData));

    // Chunk order follows the terrain dictionary. Loading re-queues the path of a walking worker
    // (Behavior.FinalizeTarget) and sets a worker's max water to 100 (Person.LoadFromData).
    static JObject Comparable(string json)
    {
        JObject save = JObject.Parse(json);
        // Sorting the entries by their JSON text makes the comparison independent of the order in
        // which chunks and coordinates were enumerated.
        foreach (string list in new[] { "terrainChunks", "revealedCoords" })
            save[list] = new JArray(save[list].OrderBy(c => c.ToString()));
        // ToList collects every match before any removal, so the tree is not changed while the
        // queries still walk it. For ms the parent property goes, taking both key and value; for
        // p, only the entry whose key is mw is removed.
        foreach (JToken token in save.SelectTokens("agents[*].ms").Select(t => t.Parent).Concat(save.SelectTokens("agents[*].p[?(@.key == 'mw')]")).ToList())
            token.Remove();
        return save;
    }

    [Fact]
    public void SavedThroughTheFileMenuLoadsBackEqual()
    {
        GameManager gm = NewGame();
        Building mill = TestWorld.Place(BuildingType.LumberMill, 4, 0);
        ItemAgent[] workers = AgentManager.Instance.agents.ToArray();
        workers[0].AssignAndRunDeliverAll(new TargetData(mill));
        // Range(3, 8) covers columns 3 to 10 on row 6; the first with navigation data is the
        // target, so the second worker is walking when the game is saved.
        workers[1].AssignAndRunMove(Enumerable.Range(3, 8).Select(d => NavManager.Instance.GetData(BlockManager.Instance.GetTerrainPos(d, 6))).First(n => n != null).position);
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeWoodwork, 10);
        Run("call NotificationPanel.OnClosePressed");
        // The purchase count is raised together with converting one chunk, and it must read back
        // as 1 after the load.
        TerrainManager.Instance.chunksPurchased++;
        TerrainManager.Instance.terrainDictionary.Values.First(t => t.isPurchaseable).ConvertToPurchased();
        CameraManager.Instance.transform.position = new Vector3(5f, 0f, -3f);
        CameraManager.Instance.zoom = 0.7f;
        // Twenty frames let the workers start their orders, so their state is part of the save.
        Run("wait 20", "key Escape");
        Assert.Equal(MenuFunction.GameMenu, Menu.Instance.basicMenu.displayedFunction);
        Run("call BasicMenu.OnSavePressed", "set FileMenu.fileNameInput town", "call FileMenu.OnSavePressed");
        string saved = SaveText("town");
        Assert.False(Menu.Instance.fileMenu.IsVisible());
        Assert.Equal("town", gm.currentFileName);

        Run("wait 20", "key Escape", "call BasicMenu.OnLoadPressed");
        FileMenu fileMenu = Menu.Instance.fileMenu;
        ListButton listed = fileMenu.fileListGrid.GetComponentsInChildren<ListButton>().Single();
        Assert.Equal("town", listed.buttonText.text);
        // The click selects the listed save, and OnLoadPressed then loads that selection.
        listed.OnClick();
        fileMenu.OnLoadPressed();
        // GameStateAsString(false) serializes the live game, so the loaded world must match the
        // file that was written.
        Assert.True(JToken.DeepEquals(Comparable(saved), Comparable(GameSaveFileJson.GameStateAsString(false))));
        Assert.Equal(GameState.InGame, gm.gameState);
        Assert.Equal(1, BuildingManager.Instance.NumBuildingsOfType(BuildingType.LumberMill));
        Assert.IsType<DeliverAll>(AgentManager.Instance.agents.Single(a => a.targetID == workers[0].targetID).commandBehaviors.Single());
        Assert.Equal(new Vector3(5f, 0f, -3f), CameraManager.Instance.transform.position);
        Assert.Equal(1, TerrainManager.Instance.chunksPurchased);
    }

    [Fact]
    public void QuitWithUnsavedChangesSavesThenContinuesFromTheHomePanel()
    {
        GameManager gm = NewGame();
        TestWorld.Place(BuildingType.LumberMill, 4, 0);
        Run("wait 5", "key Escape", "call BasicMenu.OnQuitToMainPressed");
        // the running game has changed since it was saved: the save prompt, and its save goes on to quit
        Assert.Equal(MenuFunction.SavePrompt, Menu.Instance.basicMenu.displayedFunction);
        // Saving from the quit prompt goes on to finish the quit, which is why the game ends up in
        // the launch menus.
        Run("call BasicMenu.OnSavePressed", "set FileMenu.fileNameInput town", "call FileMenu.OnSavePressed");
        Assert.Equal(GameState.LaunchMenus, gm.gameState);
        Assert.True(Menu.Instance.homePanel.IsVisible());
        Assert.True(Menu.Instance.homePanel.continueButton.activeSelf);
        string saved = SaveText("town");

        Menu.Instance.homePanel.OnContinuePressed();
        Assert.True(JToken.DeepEquals(Comparable(saved), Comparable(GameSaveFileJson.GameStateAsString(false))));
        Assert.Equal(GameState.InGame, gm.gameState);
        Assert.Equal("town", gm.currentFileName);

        // an autosave keeps the player's file name, and Continue goes back to it
        TimeManager.autosaveIntervalSeconds = 0.5f;
        Run("wait 40");
        TimeManager.autosaveIntervalSeconds = 0f;
        Assert.True(File.Exists(FileManager.FullPathForSaveFile(Data.AutosaveName, FileSource.ApplicationPersistentData)));
        Assert.Equal("town", gm.currentFileName);
        Assert.Equal(Data.AutosaveName, PlayerPrefs.GetString(Preferences.LastSavedGame));
        // Quitting without saving leaves the autosave as the last saved game, so Continue loads it
        // while the file name stays town.
        Run("key Escape", "call BasicMenu.OnQuitToMainPressed", "call BasicMenu.OnQuitWithoutSavingPressed", "call HomePanel.OnContinuePressed");
        Assert.Equal(GameState.InGame, gm.gameState);
        Assert.True(gm.isRestoredFromAutosave);
        Assert.Equal("town", gm.currentFileName);
        Assert.Equal(1, BuildingManager.Instance.NumBuildingsOfType(BuildingType.LumberMill));
    }

    [Fact]
    public void ExitWithoutSavingEndsTheStart()
    {
        NewGame();
        TestWorld.Place(BuildingType.LumberMill, 4, 0);
        // Escape and the exit button leave the program running and return true; quitting without
        // saving from the exit prompt makes Program.Run return false.
        Assert.True(Program.Run("key Escape"));
        Assert.True(Program.Run("call BasicMenu.OnExitPressed"));
        Assert.Equal(MenuFunction.SavePrompt, Menu.Instance.basicMenu.displayedFunction);
        Assert.False(Program.Run("call BasicMenu.OnQuitWithoutSavingPressed"));
    }

    [Fact]
    public void DeletedSaveLeavesTheListAndContinue()
    {
        NewGame();
        Assert.True(FileManager.SaveAs("town", false));
        Menu.Instance.basicMenu.OnQuitWithoutSavingPressed();
        Run("call HomePanel.OnLoadPressed", "set FileMenu.fileNameInput town", "call FileMenu.OnDeletePressed");
        Assert.False(File.Exists(FileManager.FullPathForSaveFile("town", FileSource.ApplicationPersistentData)));
        Assert.Empty(Menu.Instance.fileMenu.fileListGrid.GetComponentsInChildren<ListButton>());
        Run("call FileMenu.OnBackPressed");
        Assert.True(Menu.Instance.homePanel.IsVisible());
        Assert.False(Menu.Instance.homePanel.continueButton.activeSelf);
    }

    // The list holds the JSON saves and old XML ones, in the order the player chose; saving a
    // game loaded from an old XML save writes a JSON one and moves the old file to the backups.
    [Fact]
    public void ListOrderAndOldXmlSaves()
    {
        NewGame();
        Assert.True(FileManager.SaveAs("b town", false));
        // The XML save goes to the legacy folder and is back-dated by a day, so with the sort
        // preference deleted it lists after the newer b town.
        using (FileStream file = File.Create(FileManager.FullPathForSaveFile("a old", FileSource.LegacyTowerFolder)))
            new XmlSerializer(typeof(GameSaveFileXml)).Serialize(file, SaveTests.SampleXmlSave());
        File.SetLastWriteTimeUtc(FileManager.FullPathForSaveFile("a old", FileSource.LegacyTowerFolder), DateTime.UtcNow.AddDays(-1));
        PlayerPrefs.DeleteKey(Preferences.PrefMiscFileSortMethod);
        Run("key Escape", "call BasicMenu.OnLoadPressed");
        FileMenu fileMenu = Menu.Instance.fileMenu;
        string Listed() => string.Join("|", fileMenu.fileListGrid.GetComponentsInChildren<ListButton>().Select(b => b.buttonText.text));
        Assert.Equal("b town|a old", Listed());
        // Sorting switches the list to alphabetical order, and the frame lets the list rebuild
        // before it is read.
        fileMenu.OnSortPressed();
        EngineLoop.RunFrame();
        Assert.Equal("a old|b town", Listed());

        fileMenu.fileNameInput.text = "a old";
        fileMenu.OnLoadPressed();
        // Seven wood in the one lumber mill shows that the sample XML save was the one loaded.
        Assert.Equal(7, BuildingManager.Instance.buildings.GetList(BuildingType.LumberMill).Single().inventory.Count(ItemType.Wood));
        Assert.Equal(FileSource.LegacyTowerFolder, GameManager.Instance.currentFileSource);
        Assert.True(FileManager.SaveAs("a old", false));
        // Stripping the save extension leaves exactly the two names, so a save listed twice or
        // with another extension would fail here.
        Assert.Equal(new[] { "a old", "b town" }, FileManager.FileNames(FileSortMethod.AlphabeticalAscending).Select(f => f.name + f.extension.Replace(FileManager.SaveFileExtension, "")));
        Assert.True(File.Exists(Path.Combine(FileManager.BackupDirectory(), "a old (backup).xml")));
    }
}
