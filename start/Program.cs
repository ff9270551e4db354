// The start: the engine's part and no more. It creates the scene objects, runs the frame loop and
// reads one command a line from standard input between frames (see README).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    // The objects the scene holds; the game creates the rest through StartupManager's prefabs.
    public static readonly Type[] SceneTypes =
    {
        typeof(GameManager),
        typeof(BlockManager),
        typeof(NavManager),
        typeof(AgentManager),
        typeof(TargetManager),
        typeof(WaterManager),
        typeof(RenderManager),
        typeof(CameraManager),
        typeof(CustomCursor),
        typeof(StartupManager),
    };

    public static void Main()
    {
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Run(line.Trim())) return;
        }
    }

    public static void Boot()
    {
        foreach (Type type in SceneTypes)
        {
            EngineLoop.CreateSceneObject(type, type.Name);
        }
        EngineLoop.RunFrame();
    }

    // Runs one command and the frames it asks for; false on quit.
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
            case "call":
                (Component target, string method) = Find(words[1]);
                target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes).Invoke(target, null);
                Frames(1);
                break;
            case "set":
                (Component owner, string field) = Find(words[1]);
                object ui = owner.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
                string text = words.Length > 2 ? words[2] : "";
                if (ui is InputField input) { input.text = text; input.onEndEdit.Invoke(text); }
                else if (ui is Slider slider) slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                else if (ui is Toggle toggle) toggle.isOn = bool.Parse(text);
                Frames(1);
                break;
            default:
                Debug.LogWarning("Unknown command: " + line);
                break;
        }
        return true;
    }

    static (Component, string) Find(string path)
    {
        int dot = path.LastIndexOf('.');
        Type type = typeof(StartupManager).Assembly.GetType(path.Substring(0, dot));
        return ((Component)UnityEngine.Object.FindObjectOfType(type), path.Substring(dot + 1));
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineLoop.RunFrame();
    }
}
