// Stands in for the engine (UnityEngine): GameObject, a named holder of components in the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool asset; // a prefab or an object still being built: never active in the scene
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            EngineLoop.Register(this);
            Transform t = types.FirstOrDefault(x => typeof(Transform).IsAssignableFrom(x)) is Type tt
                ? (Transform)EngineLoop.NewComponent(tt) : new Transform();
            t.gameObjectRef = this;
            components.Add(t);
            foreach (Type type in types)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        internal GameObject(string name, bool bare)
        {
            this.name = name;
            EngineLoop.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag, and CompareTag only compares strings; Unity instead
        /// reports an error when a tag is set or compared that is not defined in the project's tag
        /// list.
        /// </summary>
        public string tag { get => tagName; set => tagName = value; }
        public bool CompareTag(string tag) => tagName == tag;

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void SetActiveRaw(bool value) => active = value;

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) EngineLoop.ActivationChanged(this, !before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            // Only m_Type0 of each RequireComponent is added here; Unity's attribute can name up
            // to three required types and adds each one that is missing.
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                return EngineLoop.ReplaceTransform(this, type);
            }
            Component c = EngineLoop.NewComponent(type);
            c.gameObjectRef = this;
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject g in Walk(includeInactive))
            {
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Walk(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        /// <summary>
        /// includeInactive is ignored, and GetComponentInParent(Type) climbs through inactive
        /// parents too; in Unity, a false includeInactive (the default) skips components on
        /// inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        /// <summary>
        /// includeInactive is ignored here as well, so inactive parents are always searched, unlike
        /// Unity when it is false.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        // This object and its descendants, depth first; inactive ones only when asked.
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();
                yield return g;
                List<Transform> children = g.transform.children;
                for (int i = children.Count - 1; i >= 0; i--)
                    if (includeInactive || children[i].gameObject.activeSelf) stack.Push(children[i].gameObject);
            }
        }
    }
}
