// Stands in for the engine (UnityEngine): Screen, Application, SystemInfo, QualitySettings and Cursor
// as plain values; PlayerPrefs kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Screen, Application, SystemInfo, QualitySettings and Cursor return fixed or stored values,
    /// and PlayerPrefs loads its XML file on first use into one typed dictionary that Save writes
    /// back.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => current;
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, current.refreshRate);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // Only records the request, so nothing is resized, and a refresh rate of 0 becomes 60.
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate == 0 ? 60 : preferredRefreshRate };
            fullScreen = fullscreen;
        }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        static string dataDir;

        public static string persistentDataPath
        {
            get
            {
                if (dataDir == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    dataDir = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                    Directory.CreateDirectory(dataDir);
                }
                return dataDir;
            }
        }
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string version => "1.0";
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static bool quitRequested { get; private set; }

        /// <summary>
        /// Only sets quitRequested, so unlike in Unity the process keeps running.
        /// </summary>
        public static void Quit() => quitRequested = true;
        /// <summary>
        /// Logs the address here instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "unknown";
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Fixed at 0 here rather than the processor's real speed.
        /// </summary>
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Fixed strings here, not the graphics device Unity reports.
        /// </summary>
        public static string graphicsDeviceName => "none";
        public static string graphicsDeviceVendor => "none";
        public static string graphicsDeviceVersion => "none";
        public static bool supportsComputeShaders => false;
        public static bool supportsInstancing => false;
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public static class QualitySettings
    {
        public static float lodBias { get; set; } = 1f;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Does nothing here, whereas Unity changes the cursor image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Save(); // the engine writes them on quit
                if (File.Exists(FilePath))
                    foreach (XElement e in XDocument.Load(FilePath).Root.Elements("pref"))
                    {
                        string key = (string)e.Attribute("key"), type = (string)e.Attribute("type"), text = e.Value;
                        values[key] = type == "int" ? int.Parse(text, CultureInfo.InvariantCulture)
                            : type == "float" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
                    }
                return values;
            }
        }

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void Save()
        {
            var root = new XElement("prefs", Values.Select(p => new XElement("pref",
                new XAttribute("key", p.Key),
                new XAttribute("type", p.Value is int ? "int" : p.Value is float ? "float" : "string"),
                Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
            new XDocument(root).Save(FilePath);
        }
    }
}
