using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The start's own setup: the scene loads, StartupManager goes through its phases to the home panel,
// and a new game from there runs.
[Collection("Game")]
public class StartTests : IDisposable
{
    // Other tests boot their own scene.
    public void Dispose() => EngineLoop.ClearScene();

    // Boots a fresh scene and runs the commands; what the game logged to standard error.
    static string Run(params string[] commands) => TestWorld.Errors(() =>
    {
        EngineLoop.ClearScene();
        Program.Boot();
        foreach (string line in commands)
            Program.Run(line);
    });

    [Fact]
    public void BootsToTheHomePanel()
    {
        string errors = Run("wait 10");
        Assert.DoesNotContain("Exception", errors);
        Assert.False(UnityEngine.Object.FindObjectOfType<StartupManager>().enabled);
        Assert.Equal(GameState.LaunchMenus, GameManager.Instance.gameState);
        Assert.Same(Menu.Instance.homePanel, Menu.Instance.TopModalPanel());
        Assert.True(Menu.Instance.homePanel.IsVisible());
        // the menu made during start-up is labelled from the localization rows
        Assert.Equal("Build", Menu.Instance.GetComponentsInChildren<ActionCategoryButton>(true)[1].defaultHoverText);
    }

    [Fact]
    public void NewGameFromTheHomePanelRuns()
    {
        string errors = Run("call HomePanel.OnNewGamePressed", "wait 5", "call CreateGameMenu.OnCreatePressed",
            "call NotificationPanel.OnClosePressed", "wait 300");
        Assert.DoesNotContain("Exception", errors);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        Assert.False(TimeManager.isPaused);
        Assert.Single(BuildingManager.Instance.buildings.GetList(BuildingType.Base));
        Assert.NotEmpty(AgentManager.Instance.agents);
    }

    // start/build.txt, the README's session with the pointer, through the start's commands: what the
    // screen shows on the way, and the save holds what was placed (one path tile removed again).
    [Fact]
    public void BuildSessionWithThePointerIsSavedAsPlaced()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "start", "build.txt")))
            dir = Path.GetDirectoryName(dir);
        TextWriter stdout = Console.Out;
        var screen = new StringWriter();
        Console.SetOut(screen);
        string errors;
        try { errors = Run(File.ReadAllLines(Path.Combine(dir, "start", "build.txt"))); }
        finally { Console.SetOut(stdout); }
        Assert.DoesNotContain("Exception", errors);
        Assert.Contains("[SelectionPanel]\n  Lodge", screen.ToString().Replace("\r", ""));
        Assert.Contains(TextDisplay.LabelForInvalidReason(InvalidReason.BuildingBlocked), screen.ToString());

        JObject save = JObject.Parse(File.ReadAllText(FileManager.FullPathForSaveFile("town", FileSource.ApplicationPersistentData)));
        string Cell(JToken b) => string.Join(",", ((string)b["pos"]).Split(',').Where((_, i) => i != 1));
        Assert.Equal(new[] { "-3,3 Crate", "0,0 Base", "2,-3 Lodge", "2,3 path", "4,3 path", "5,3 path" },
            save["blocks"].Where(b => b["b"] != null || b["p"] != null).Select(b => Cell(b) + " " + ((string)b["b"]?["type"] ?? "path")).OrderBy(x => x, StringComparer.Ordinal));
    }

    // The song keys step through the scene's songs, both ways; the song for advanced towns plays only
    // from their base level.
    [Fact]
    public void SongKeysStepThroughTheSongsSkippingTheAdvancedTownOne()
    {
        Run("call HomePanel.OnNewGamePressed", "wait 5", "call CreateGameMenu.OnCreatePressed", "call NotificationPanel.OnClosePressed");
        string Played(string key)
        {
            Program.Run("key " + key);
            return MusicPlayer.Instance.audioSource.clip.name;
        }
        Assert.Equal(new[] { "Song 1", "Song 2", "Song 4", "Song 2" }, new[] { "RightBracket", "RightBracket", "RightBracket", "LeftBracket" }.Select(Played));
        GameManager.Instance.baseLevel = MusicPlayer.Instance.advancedTownBaseLevel;
        Assert.Equal("Song 3", Played("RightBracket"));
    }
}
