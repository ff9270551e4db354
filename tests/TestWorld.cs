using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// Engine state is static: tests that touch it run one at a time in this collection.
[CollectionDefinition("Game")]
public class GameCollection
{
}

static class TestWorld
{
    // Files the game writes (player prefs, saves) go to a fresh folder for this run.
    [ModuleInitializer]
    internal static void UseTempDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
    }

    // The game data tables, as GameManager makes them at start.
    public static void EnsureData()
    {
        if (Data.Instance == null)
            new Data();
    }

    static GameManager started;
    static bool hasMap;

    // The game started as the start program starts it, up to its home menu; started again when
    // another test has cleared the scene.
    public static void Start()
    {
        if (started != null && started == GameManager.Instance)
            return;
        EngineLoop.ClearScene();
        Program.Boot();
        for (int i = 0; i < 10; i++)
            EngineLoop.RunFrame();
        started = GameManager.Instance;
        hasMap = false;
    }

    // A new game on the smallest map (the same one each time), with its base, as the create-game
    // menu starts one.
    public static GameManager NewGame()
    {
        Start();
        if (hasMap)
            GameManager.ClearMap();
        hasMap = true;
        BlockManager bm = BlockManager.Instance;
        bm.generateMapWithBaseRegion = true;
        bm.flattenOrigin = true;
        GameManager.Instance.rng = new System.Random(7);
        bm.GenerateRandomMap(new Biome(bm.GetStackPlainsAndRivers()), null, MapSizeType.ExtremeSmall);
        bm.maxChunkRadius = BlockManager.MaxChunkRadiusForMapSizeType(MapSizeType.ExtremeSmall);
        GameManager.Instance.FinalizeCreatedMapAndBeginGame();
        // the player reads and closes the welcome messages
        while (Menu.Instance.notificationPanel.IsVisible())
            Menu.Instance.notificationPanel.OnClosePressed();
        EngineLoop.RunFrame();
        return GameManager.Instance;
    }

    // A building placed by the player next to the base.
    public static Building Place(BuildingType type, int dx, int dz)
    {
        GridPos origin = BlockManager.Instance.baseOrigin;
        GridPos ground = BlockManager.Instance.GetTerrainPos(origin.x + dx, origin.z + dz);
        return BlockManager.Instance.CreateBuildingFromCursor(type, ground, 0);
    }

    // Game time passing, as TimeManager hands it to the buildings each frame.
    public static void Simulate(float seconds, float step = 0.5f)
    {
        TimeManager.deltaGameTime = step;
        for (float t = 0f; t < seconds; t += step)
            TimeManager.Instance.UpdateSimulation();
    }
}
