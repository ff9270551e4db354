// Stands in for outside code named only in using lines: TMPro, Vexe, Unity.Collections.LowLevel.Unsafe,
// UnityEngine.Profiling, UnityEngine.Assertions, UnityEngine.SceneManagement. A namespace is only
// visible with a type in it, hence the markers.
namespace TMPro { static class NamespaceMarker { } }
namespace Vexe.Runtime.Extensions { static class NamespaceMarker { } }
namespace Unity.Collections.LowLevel.Unsafe { static class NamespaceMarker { } }
namespace UnityEngine.Profiling { static class NamespaceMarker { } }
namespace UnityEngine.Assertions { static class NamespaceMarker { } }
namespace UnityEngine.SceneManagement { static class NamespaceMarker { } }
