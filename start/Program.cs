// The start: the engine's part and no more. It creates the scene objects, runs the frame loop and
// reads one command a line from standard input between frames (see README).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    // The objects the scene holds, in the order they wake: the menu that StartupManager makes uses the
    // cursor, and the objects after StartupManager use the managers it makes. The game creates the
    // rest through StartupManager's prefabs.
    public static readonly Type[] SceneTypes =
    {
        typeof(EventSystem),
        typeof(CameraManager),
        typeof(CustomCursor),
        typeof(StartupManager),
        typeof(GameManager),
        typeof(BlockManager),
        typeof(NavManager),
        typeof(AgentManager),
        typeof(TargetManager),
        typeof(WaterManager),
        typeof(RenderManager),
    };

    // What the scene and its prefabs hold where a field's name does not tell (see EngineLoop).
    static readonly (Type, string, Type)[] FieldComponents =
    {
        (typeof(Menu), "entitySelectionPanelPrefab", typeof(EntityHighlightPanel)),
        (typeof(BuildActionPanel), "playerActionButtonPrefab", typeof(ActionCategoryButton)),
        (typeof(ControlsMenu), "listItemPrefab", typeof(ControlsListItem)),
        (typeof(ContextTipMenu), "listItemPrefab", typeof(ContextMenuItem)),
        (typeof(RecipeSelectPanel), "listItemPrefab", typeof(RecipeSelectItem)),
        (typeof(RecipeSelectPanel), "checkboxItemPrefab", typeof(CheckboxListItem)),
        (typeof(RecipeSelectPanel), "dividerPrefab", typeof(SpacerLabel)),
        (typeof(TerrainGenMenu), "listItemPrefab", typeof(TerrainGenUIParameter)),
        (typeof(TerrainGenMenu), "categoryItemPrefab", typeof(TerrainGenUIFunction)),
        (typeof(CreateGameMenu), "categoryItemPrefab", typeof(CreateGameCategoryItem)),
        (typeof(VideoPreferencesMenu), "categoryItemPrefab", typeof(PreferenceCategoryItem)),
        (typeof(WorkerOverviewPanel), "listItemPrefab", typeof(WorkerOverviewItem)),
        (typeof(SelectionPanel), "labelGridItemPrefab", typeof(GridItem)),
        (typeof(SelectionPanel), "statusGroupGridPrefab", typeof(StatusGroup)),
        (typeof(ChargeProgressItem), "segmentPrefab", typeof(CursorIcon)),
        (typeof(ResearchPanel), "completedResearchIconPrefab", typeof(ResearchItemIcon)),
        (typeof(WorkerOverviewItem), "taskIconPrefab", typeof(DynamicItemIcon)),
        (typeof(CursorDisplay), "iconPrefab", typeof(CursorIcon)),
        (typeof(CursorPreview), "lineRendererPrefab", typeof(CustomLineRenderer)),
        (typeof(ItemTooltipPanel), "headerPrefab", typeof(ItemTooltipListItem)),
        (typeof(ItemTooltipPanel), "listItemPrefab", typeof(ItemTooltipListItem)),
        (typeof(ItemSlotDetailPanel), "listItemPrefab", typeof(ItemSlotDetailItem)),
        (typeof(PrefabManager), "railCart", typeof(RailCart)),
        (typeof(PrefabManager), "physicalItemMover", typeof(PhysicalItemMover)),
        (typeof(PrefabManager), "manaPipeItem", typeof(ManaPipeItem)),
        (typeof(PrefabManager), "agentDebug", typeof(AgentDebug)),
        (typeof(PrefabManager), "buildTerrainPreview", typeof(PreviewTile)),
        (typeof(PrefabManager), "pipePlanePrefab", typeof(LogicPlane)),
        (typeof(PrefabManager), "areaOfEffectCubePrefab", typeof(AreaOfEffect)),
    };

    // Scene fields that are empty: the code sets them as it runs.
    static readonly (Type, string[])[] EmptyFields =
    {
        (typeof(CustomCursor), new[] { "cursorHitObject", "cursorHitMenuObject", "highlightedMenuObject", "cursorHitMenuElement",
            "highlightedMenuElement", "highlightedMenuPanel", "draggedMenuElement", "pipePlane", "_selectedEntity" }),
        (typeof(Menu), new[] { "entityHighlightPanel", "entitySelectionPanel", "entityTargetingPanel", "buildingInventoryTargetPanel",
            "terrainPurchasePanel", "currentDropTarget" }),
        (typeof(CursorPreview), new[] { "movePreview", "buildPreview" }),
        (typeof(InteractiveMenuElement), new[] { "clickResponder" }),
        (typeof(CostGrid), new[] { "clickResponder" }),
        (typeof(WorldspaceAlert), new[] { "followTransform" }),
        (typeof(GameManager), new[] { "powerNetworkManager" }),
        (typeof(LogicPlane), new[] { "attachedCollider" }),
    };

    // Scene fields of these types are empty: world objects, their parts and the cursor's targets, which
    // the game makes as it runs.
    static readonly Type[] RuntimeTypes =
    {
        typeof(WorldEntity), typeof(NavData), typeof(TerrainContainer), typeof(PhysicalItemRender), typeof(AgentDebug),
        typeof(CursorTarget), typeof(CursorTargetGroup),
    };

    // The music player's songs, art that is not here: blank clips of a set length, each named and marked
    // whether it plays only in advanced towns.
    static readonly (string, bool)[] Songs = { ("Song 1", false), ("Song 2", false), ("Song 3", true), ("Song 4", false) };
    const float SongSeconds = 5f;

    public static void Main()
    {
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Run(line.Trim())) return;
        }
    }

    // Loads the scene: the engine's part of starting the game. StartupManager goes on from there.
    public static void Boot()
    {
        foreach ((Type owner, string field, Type component) in FieldComponents)
        {
            EngineLoop.FieldComponents[(owner, field)] = component;
        }
        foreach ((Type owner, string[] fields) in EmptyFields)
        {
            foreach (string field in fields) EngineLoop.FieldComponents[(owner, field)] = null;
        }
        EngineLoop.RuntimeTypes.UnionWith(RuntimeTypes);
        // Menu panels start hidden; code shows them.
        EngineLoop.InactiveTypes.Add(typeof(MenuPanel));
        foreach (Type type in SceneTypes)
        {
            EngineLoop.CreateSceneObject(type, type.Name);
        }
        MusicPlayer.Instance.titleSong = BlankSong("Title", false);
        foreach ((string name, bool advanced) in Songs) MusicPlayer.Instance.songs.Add(BlankSong(name, advanced));
        EngineLoop.RunFrame();
    }

    // Runs one command and the frames it asks for; false on quit, or once the game has asked to quit.
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Frames(int.Parse(words[1]));
                break;
            case "key":
                KeyCode key = Enum.Parse<KeyCode>(words[1]);
                Input.SetKey(key, true);
                Frames(1);
                Input.SetKey(key, false);
                Frames(1);
                break;
            case "scroll":
                Input.SetScroll(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                Frames(1);
                break;
            case "call":
                (Component target, string method) = Find(words[1]);
                if (target == null) break;
                target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes).Invoke(target, null);
                Frames(1);
                break;
            case "set":
                (Component owner, string field) = Find(words[1]);
                if (owner == null) break;
                object ui = owner.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
                string text = words.Length > 2 ? words[2] : "";
                if (ui is InputField input) { input.text = text; input.onEndEdit.Invoke(text); }
                else if (ui is Slider slider) slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                else if (ui is Toggle toggle) toggle.isOn = bool.Parse(text);
                Frames(1);
                break;
            case "point":
                Point(words);
                Frames(1);
                break;
            case "press":
            case "release":
                Input.SetKey(Enum.Parse<KeyCode>(words[1]), words[0] == "press");
                Frames(1);
                break;
            case "screen":
                PrintScreen();
                break;
            default:
                Debug.LogWarning("Unknown command: " + line);
                break;
        }
        return !Application.quitRequested;
    }

    static Song BlankSong(string name, bool advanced)
    {
        Song song = ScriptableObject.CreateInstance<Song>();
        song.name = name;
        song.clip = new AudioClip { name = name, length = SongSeconds };
        song.onlyPlayOnAdvancedTowns = advanced;
        return song;
    }

    static (Component, string) Find(string path)
    {
        int dot = path.LastIndexOf('.');
        var target = (Component)UnityEngine.Object.FindObjectOfType(typeof(StartupManager).Assembly.GetType(path.Substring(0, dot)));
        // A hidden panel's buttons can't be clicked.
        if (target == null) Debug.LogWarning("No live " + path.Substring(0, dot));
        return (target, path.Substring(dot + 1));
    }

    // The mouse over the world where the top of grid column (x, z) shows to the cursor; or the pointer
    // over the shown UI element of that very type, the first whose texts include one that begins with the text
    // (or, for a target panel's item icon, the label of the item it shows).
    static void Point(string[] words)
    {
        if (words.Length > 2 && int.TryParse(words[1], out int x) && int.TryParse(words[2], out int z))
        {
            // Off a panel, the cursor first takes the world again, and with it the mask of its tool.
            if (EventSystem.pointerTarget)
            {
                EventSystem.pointerTarget = null;
                Frames(1);
            }
            if (Physics.Raycast(new Vector3(x, 1000f, z), Vector3.down, out RaycastHit hit, float.PositiveInfinity, CustomCursor.Instance.currentSelectionMask))
            {
                Vector3 screen = Camera.main.WorldToScreenPoint(hit.point);
                if (screen.z > 0f && screen.x >= 0f && screen.x <= Screen.width && screen.y >= 0f && screen.y <= Screen.height)
                    Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
                else Debug.LogWarning("Column " + x + " " + z + " is not on the screen");
            }
            else Debug.LogWarning("Nothing to point at in column " + x + " " + z);
            return;
        }
        Type type = typeof(StartupManager).Assembly.GetType(words[1]) ?? typeof(Text).Assembly.GetType("UnityEngine.UI." + words[1]);
        string text = words.Length > 2 ? words[2] : "";
        // Elements of the top modal panel show above the others.
        MenuPanel top = Menu.Instance.TopModalPanel();
        foreach (Component c in UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().Where(c => c.GetType() == type).OrderBy(c => c.GetComponentsInParent<MenuPanel>().Contains(top) ? 0 : 1))
        {
            if (text == "" || c.GetComponentsInChildren<Text>().Any(t => t.enabled && (t.text ?? "").StartsWith(text, StringComparison.Ordinal))
                || c is TargetItemIcon icon && TextDisplay.GetLabel(icon.itemType).StartsWith(text, StringComparison.Ordinal))
            {
                EventSystem.pointerTarget = c.gameObject;
                return;
            }
        }
        Debug.LogWarning("No shown " + words[1] + " " + text);
    }

    static bool IsPanel(MonoBehaviour m) => m is MenuPanel || m.GetType().Name.EndsWith("Panel") && m.GetType().Assembly == typeof(MenuPanel).Assembly;

    // The screen as text: each shown panel by type, then the texts shown in it (not in a panel inside it).
    static void PrintScreen()
    {
        foreach (MonoBehaviour panel in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(IsPanel))
        {
            Console.WriteLine("[" + panel.GetType().Name + "]");
            foreach (Text t in panel.GetComponentsInChildren<Text>())
            {
                if (t.enabled && !string.IsNullOrEmpty(t.text) && t.GetComponentsInParent<MonoBehaviour>().First(IsPanel) == panel)
                    Console.WriteLine("  " + t.text);
            }
        }
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineLoop.RunFrame();
    }
}
