// Stands in for the engine (UnityEngine): Debug writes to the console (errors to standard error).
using System;

namespace UnityEngine
{
    public static class Debug
    {

        public static void Log(object message) => Console.Out.WriteLine(message);
        /// <summary>
        /// The context is ignored here; Unity uses it to select that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }
        /// <summary>
        /// Prints a line where Unity would pause the editor.
        /// </summary>
        public static void Break() => Console.Error.WriteLine("Debug.Break");
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }
}
