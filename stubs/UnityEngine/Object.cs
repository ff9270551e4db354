// Stands in for the engine (UnityEngine): the object model's root.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objName;
        internal bool destroyed;

        public virtual string name { get => objName ?? ""; set => objName = value; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        static bool Alive(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            if (!aa || !ba) return aa == ba;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static void Destroy(Object obj) => EngineLoop.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => EngineLoop.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// The body is empty here, so nothing changes; in Unity it keeps a root GameObject, or the
        /// GameObject of a given component, from being destroyed when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        // Called when the object is destroyed (after OnDestroy for behaviours).
        internal virtual void OnDestroyInternal() { destroyed = true; }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Place((T)Clone(original, null, false), position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Place((T)Clone(original, parent, false), position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Place(Clone(original, null, false), position, rotation);

        static T Place<T>(T o, Vector3 position, Quaternion rotation) where T : Object
        {
            Transform t = o is GameObject g ? g.transform : (o as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return Cloner.CloneGameObject(go, parent, worldPositionStays);
            if (original is Component c)
            {
                GameObject copy = Cloner.CloneGameObject(c.gameObject, parent, worldPositionStays);
                int index = c.gameObject.components.IndexOf(c);
                return copy.components[index];
            }
            return Cloner.CloneAsset(original);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject g in EngineLoop.AllGameObjects())
            {
                if (!g.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { result.Add(g); continue; }
                foreach (Component c in g.components)
                    if (type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }
    }
}
