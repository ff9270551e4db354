// Stands in for outside code named only in using lines (and the few engine members called through
// them): TMPro, Vexe, Unity.Collections.LowLevel.Unsafe, UnityEngine.Profiling, UnityEngine.Assertions,
// UnityEngine.SceneManagement.
// A namespace is only visible with a type in it.
namespace TMPro { static class NamespaceMarker { } }
namespace Vexe.Runtime.Extensions { static class NamespaceMarker { } }
namespace Unity.Collections.LowLevel.Unsafe { static class NamespaceMarker { } }

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed: " + message); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => "Main";
        public int buildIndex => 0;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
