/*
 * Boots the game. Awake logs system information, creates the manager prefabs and a
 * BuildingManager, then picks and initialises a platform, switching to the standalone platform in
 * offline mode if init fails. Update then walks startupPhase forward: it waits for the platform to
 * report ready and for a camera manager to exist, loads the biome cache, applies preferences, and
 * finally disables itself and opens the main menu or a debug load. Several phases can advance in
 * one frame, because each check reads the phase the previous check has just set.
 */
using System.IO;

using UnityEngine;

public class StartupManager : MonoBehaviour
{
    public GameObject menuPrefab;
    public GameObject timeManagerPrefab;
    public GameObject prefabManagerPrefab;
    public GameObject iconManagerPrefab;
    public GameObject materialManagerPrefab;
    public GameObject terrainManagerPrefab;
    public GameObject soundManagerPrefab;
    public GameObject tileHighlightManagerPrefab;
    public GameObject platformSteamPrefab;
    public GameObject platformStandalonePrefab;
    public GameObject musicPlayerPrefab;
    public GameObject localizationManagerPrefab;

    /// <summary>
    /// Only moves forward, and its value decides which step Update runs next.
    /// </summary>
    StartupPhase startupPhase;
    GameUtility gameUtility;

    private void Awake()
    {
        gameUtility = new GameUtility();
        startupPhase = StartupPhase.LoadManagers;

        Debug.Log("Startup Manager Awake v" + ChangeNotes.VersionString);
        Debug.Log("Last version launched: " + PlayerPrefs.GetFloat("LastLaunchedVersion"));
        // The presence of the key from any earlier launch is enough to mark the welcome message as
        // already shown.
        if (PlayerPrefs.HasKey("LastLaunchedVersion"))
        {
            PlayerPrefs.SetInt("HasShownWelcomeMessage", 1);
        }
        Debug.Log("-- System Info:");
        Debug.Log("operatingSystem: " + SystemInfo.operatingSystem);
        Debug.Log("graphicsDeviceName: " + SystemInfo.graphicsDeviceName);
        Debug.Log("graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor);
        Debug.Log("graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion);
        Debug.Log("supports instancing: " + SystemInfo.supportsInstancing);
        Debug.Log("supports compute shaders: " + SystemInfo.supportsComputeShaders);
        Debug.Log("processorType: " + SystemInfo.processorType);
        Debug.Log("processorCount: " + SystemInfo.processorCount);
        Debug.Log("processorFrequency: " + SystemInfo.processorFrequency);
        Debug.Log("systemMemorySize:" + SystemInfo.systemMemorySize);
        Debug.Log("-- End System Info:");
        // Lacking either instancing or compute shader support switches mesh instancing off before
        // any manager is created.
        if (SystemInfo.supportsInstancing == false || SystemInfo.supportsComputeShaders == false)
        {
            Debug.Log("-----DISABLING MESH INSTANCING");
            Preferences.DisableMeshInstancing = true;
        }

        // Runs before any manager prefab is instantiated.
        FileManager.MigrateOldFiles();

        // Unity runs a prefab's Awake during Instantiate, so managers created later find the
        // earlier ones already awake; keep this order when adding prefabs.
        Instantiate(localizationManagerPrefab);
        Instantiate(materialManagerPrefab);
        Instantiate(iconManagerPrefab);
        Instantiate(prefabManagerPrefab);
        // The menu is spawned 1000 units above the origin rather than at it.
        Instantiate(menuPrefab, new Vector3(0, 1000, 0), Quaternion.identity);
        Instantiate(tileHighlightManagerPrefab);
        Instantiate(soundManagerPrefab);
        Instantiate(musicPlayerPrefab);
        Instantiate(timeManagerPrefab);
        Instantiate(terrainManagerPrefab);

        GameObject buildingManagerObject = new GameObject();
        buildingManagerObject.AddComponent<BuildingManager>();
        buildingManagerObject.name = "Building Manager";

        startupPhase = StartupPhase.LoadPlatform;

        GameObject platformInstance;
        // The Steam prefab is used only when steam_appid.txt exists in the current working
        // directory; otherwise the standalone prefab is used.
        bool isWin32 = File.Exists((Path.Combine(Path.GetFullPath("."), "steam_appid.txt")));
        if (isWin32)
        {
            platformInstance = Instantiate(platformSteamPrefab);
        }
        else
        {
            platformInstance = Instantiate(platformStandalonePrefab);
        }

        // Platform.Instance is expected to come from the prefab just instantiated; a false result
        // triggers the fallback below.
        bool result = Platform.Instance.Init();
        Debug.Log("Platform init result: " + result);
        if (result == false)
        {
            Debug.LogWarning("PLATFORM INIT FAILED!!");
            Debug.LogWarning("Editor is falling back to standalone platform");
            // The failed platform object is destroyed, and its replacement runs in offline mode.
            Destroy(platformInstance);
            platformInstance = Instantiate(platformStandalonePrefab);
            Platform.Instance.Init();
            Platform.isOfflineMode = true;
        }

        Debug.Log("Startup Manager Awake Complete");
        ShowDebugAlerts();
    }

    void ShowDebugAlerts()
    {
    }

    void PrintDebugOutput()
    {
        // just to see how formatting will look
        Debug.Log(TextDisplay.CompressedNumber(154));
        Debug.Log(TextDisplay.CompressedNumber(1543));
        Debug.Log(TextDisplay.CompressedNumber(15430));
        Debug.Log(TextDisplay.CompressedNumber(154300));
        Debug.Log(TextDisplay.CompressedNumber(1543000));
        Debug.Log(TextDisplay.CompressedNumber(15430000));
        Debug.Log(TextDisplay.CompressedNumber(154300000));
        Debug.Log(TextDisplay.CompressedNumber(1543000000));
    }

    void Update()
    {
        // Until the platform exists and reports IsReady, each later phase check falls through and
        // Update retries next frame.
        if (startupPhase == StartupPhase.LoadPlatform && Platform.Instance != null && Platform.Instance.IsReady)
        {
            startupPhase = StartupPhase.LoadCamera;
        }
        // Waits frame by frame for a CameraManager instance to appear.
        if (startupPhase == StartupPhase.LoadCamera && CameraManager.Instance != null)
        {
            startupPhase = StartupPhase.LoadBiomes;
        }
        // Advancing the phase within the same frame means the biome cache is loaded only once.
        if (startupPhase == StartupPhase.LoadBiomes)
        {
            BlockManager.Instance.LoadBiomeCache();
            startupPhase = StartupPhase.LoadPreferencesAndLanguage;
        }
        if (startupPhase == StartupPhase.LoadPreferencesAndLanguage)
        {
            // kind of hacky - exiting startup requires preferences having been applied.
            // but localization files are loaded in localization manager startup and that depends on getting a Preferences.languageIsoCode
            Preferences.ApplyAll();
            // Preferences are applied first, and startup then completes in this same frame.
            CompleteStartupAndLaunchMainMenu();
        }
    }

    void CompleteStartupAndLaunchMainMenu()
    {
        // Disabling the component stops Update, so the completion steps cannot run a second time.
        startupPhase = StartupPhase.Complete;
        this.enabled = false;
        Debug.Log("Startup complete, show welcome menu!");
        RenderManager.Instance.Init();
        // Music starts only when both master and music volume are above zero.
        if (Preferences.masterVolume > 0 && Preferences.musicVolume > 0)
        {
            MusicPlayer.Instance.BeginForGameLaunch();
        }

        // Debug flags choose the first screen: a default load, a named save for trailer capture,
        // or else the welcome menu; loadImmediately wins when both flags are set.
        if (DebugCommands.loadImmediately)
        { 
            GameManager.Instance.LoadDefault();
        }
        else if (DebugCommands.isCapturingAutoTrailer)
        {
            FileManager.TryLoad("_Trailer Main Local 2", FileSource.ApplicationPersistentData);
        }
        else
        {
            Menu.Instance.ShowWelcome();
        }
    }
}
