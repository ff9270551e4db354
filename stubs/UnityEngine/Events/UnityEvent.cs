// Stands in for the engine's UnityEngine.Events: UnityAction and UnityEvent, lists of listeners called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added from code are not serialized, so a copy of an object starts without them, as in Unity.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners;
        List<UnityAction> Listeners => listeners ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);
        public void RemoveAllListeners() => Listeners.Clear();
        public void Invoke() { foreach (UnityAction a in Listeners.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> listeners;
        List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public void RemoveAllListeners() => Listeners.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners.ToArray()) a(arg0); }
    }
}
