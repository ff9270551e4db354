// Stands in for the engine (UnityEngine): ScriptableObject, a data object outside the scene.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Makes instances by reflection, then sends Awake and OnEnable; the overload taking a class
    /// name returns null, whereas Unity creates the named class.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className) => null;
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Send("Awake");
            so.Send("OnEnable");
            return so;
        }

        void Send(string message)
        {
            var m = EngineLoop.FindMessage(GetType(), message);
            if (m != null) EngineLoop.Call(this, m, null);
        }

        public void SetDirty() { }
    }
}
