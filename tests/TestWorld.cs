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

// A test whose game must log no exception to standard error while it runs.
public abstract class LoggedTest : IDisposable
{
    readonly TextWriter stderr = Console.Error;
    readonly StringWriter log = new StringWriter();

    protected LoggedTest() => Console.SetError(log);

    public virtual void Dispose()
    {
        Console.SetError(stderr);
        Assert.DoesNotContain("Exception", log.ToString());
    }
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
        CloseMessages();
        EngineLoop.RunFrame();
        return GameManager.Instance;
    }

    // The player reads and closes the messages shown.
    public static void CloseMessages()
    {
        while (Menu.Instance.notificationPanel.IsVisible())
            Menu.Instance.notificationPanel.OnClosePressed();
    }

    // The same through the start's command, a frame each; what the game logged meanwhile.
    public static string CloseNotifications()
    {
        string errors = "";
        while (Menu.Instance.notificationPanel.IsVisible())
            errors += Run("call NotificationPanel.OnClosePressed");
        return errors;
    }

    // What the game logged to standard error while it ran.
    public static string Errors(Action run)
    {
        TextWriter stderr = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try { run(); }
        finally { Console.SetError(stderr); }
        return log.ToString();
    }

    // Runs the start's commands on the live scene; what the game logged to standard error.
    public static string Run(params string[] commands) => Errors(() =>
    {
        foreach (string line in commands)
            Program.Run(line);
    });

    // A building placed by the player next to the base.
    public static Building Place(BuildingType type, int dx, int dz)
    {
        GridPos origin = BlockManager.Instance.baseOrigin;
        GridPos ground = BlockManager.Instance.GetTerrainPos(origin.x + dx, origin.z + dz);
        return BlockManager.Instance.CreateBuildingFromCursor(type, ground, 0);
    }

    public static void Give(Building b, ItemType t, int n)
    {
        b.inventory.AddItem(t, n);
        b.OnInventoryChanged(InventoryChangeMode.Add);
    }

    // Goods added to the player's shared stock.
    public static void Give(ItemType type, int count)
    {
        var items = new ItemList();
        items.AddItem(type, count);
        GameManager.Instance.AddToShared(items);
        Program.Run("wait 1");
    }

    // Game time passing, as TimeManager hands it to the buildings each frame.
    public static void Simulate(float seconds, float step = 0.5f)
    {
        TimeManager.deltaGameTime = step;
        for (float t = 0f; t < seconds; t += step)
            TimeManager.Instance.UpdateSimulation();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            EngineLoop.RunFrame();
    }

    // The mouse moved to where the point shows, and a frame in which the cursor picks what its ray
    // hits there, as the start's `point` does.
    public static void Hover(Vector3 point)
    {
        UnityEngine.EventSystems.EventSystem.pointerTarget = null;
        Vector3 screen = Camera.main.WorldToScreenPoint(point);
        Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
        EngineLoop.RunFrame();
    }

    // The top of the target's box, or of its column for what has none (a tree).
    public static void Hover(Component target)
    {
        Vector3 p = target.transform.position;
        if (null == target.GetComponent<BoxCollider>())
            HoverGround(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z));
        else
            Hover(p + Vector3.up * GridPos.blockHeight);
    }

    // The pointer leaves the world for the action bar: the cursor takes again a target that it
    // ignores after an action until the pointer leaves it.
    public static void LeaveWorld()
    {
        UnityEngine.EventSystems.EventSystem.pointerTarget = Menu.Instance.buildActionPanel.gameObject;
        EngineLoop.RunFrame();
    }

    // The cursor over the top of column (x, z), found as the start's `point` finds it.
    public static void HoverGround(int x, int z)
    {
        Physics.Raycast(new Vector3(x, 1000f, z), Vector3.down, out RaycastHit hit, float.PositiveInfinity, CustomCursor.Instance.currentSelectionMask);
        Hover(hit.point);
    }

    // The cursor's button pressed and released where it points.
    public static void Click(CursorAction action)
    {
        CustomCursor.Instance.OnActionDown(action);
        CustomCursor.Instance.OnActionRelease(action);
        // the frame after a click, in which the cursor ignores what it points at
        EngineLoop.RunFrame();
    }

    // The pointer pressed and released on a menu element.
    public static void Press(InteractiveMenuElement e)
    {
        e.OnCursorPress();
        e.OnCursorRelease();
    }
}
