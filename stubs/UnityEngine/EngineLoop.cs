// Stands in for the engine (UnityEngine): the frame loop, message dispatch, coroutines, Invoke and
// destruction. The start drives it: CreateSceneObject for the scene, RunFrame once per frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameStep = 1f / 60f;

        // Raised at the start of every frame, before any Update (input stand-ins update from Input here).
        public static event Action BeforeUpdate;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> toDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
        }

        // What the scene and its prefabs hold that the wiring's name rule can't tell; the start fills
        // these before it creates the scene. A field's object carries this component (null: the field
        // stays empty; a GameObject field given a component holds a prefab), keyed by the type that
        // holds the field (or a base of it) and the field's name.
        public static readonly Dictionary<(Type, string), Type> FieldComponents = new Dictionary<(Type, string), Type>();
        // Scene fields of these types (or types derived from them) stay empty: things made at run time.
        public static readonly HashSet<Type> RuntimeTypes = new HashSet<Type>();
        // A blank scene object carrying one of these (or a type derived from it) starts inactive.
        public static readonly HashSet<Type> InactiveTypes = new HashSet<Type>();

        // Creates an active scene object carrying T, its fields filled as the scene would have them.
        public static T CreateSceneObject<T>(string name) where T : Component => (T)CreateSceneObject(typeof(T), name);
        public static Component CreateSceneObject(Type type, string name)
        {
            var go = new GameObject(name) { asset = true };
            Component c = go.AddComponent(type);
            Wiring.Wire(c);
            go.asset = false;
            ActivationChanged(go, true);
            return c;
        }

        // Unloads the scene, as loading another one does: its objects are destroyed, static state stays.
        public static void ClearScene()
        {
            foreach (GameObject g in AllGameObjects().Where(g => g.transform.parent == null)) DestroyNow(g);
            gameObjects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            toDestroy.Clear();
            Wiring.ClearPrefabs();
        }

        // Fills the serialized fields of a component as the scene would (see Wiring).
        public static void Wire(Component c) => Wiring.Wire(c);

        // Runs one frame.
        public static void RunFrame()
        {
            Time.Advance(FrameStep);
            BeforeUpdate?.Invoke();
            RunStarts();
            foreach (MonoBehaviour m in behaviours.ToArray())
                if (m.started && Live(m)) Send(m, "Update");
            StepCoroutines(false);
            RunInvokes();
            foreach (MonoBehaviour m in behaviours.ToArray())
                if (m.started && Live(m)) Send(m, "LateUpdate");
            StepCoroutines(true);
            RunDestroys();
            Input.EndFrame();
            behaviours.RemoveAll(m => m.destroyed);
            gameObjects.RemoveAll(g => g.destroyed);
        }

        static bool Live(MonoBehaviour m) => !m.destroyed && m.enabled && m.gameObject.activeInHierarchy;

        static void RunStarts()
        {
            for (int round = 0; round < 100 && pendingStart.Count > 0; round++)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                bool any = false;
                foreach (MonoBehaviour m in batch)
                {
                    if (m.destroyed) { pendingStart.Remove(m); continue; }
                    if (m.started || !Live(m)) continue;
                    m.started = true;
                    any = true;
                    pendingStart.Remove(m);
                    Send(m, "Start");
                }
                if (!any) break;
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.Ready(endOfFrame) && (endOfFrame || c.stepFrame < Time.frameCount)) c.Step();
            coroutines.RemoveAll(c => c.done || c.stopped);
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (!invokes.Contains(e)) continue;
                if (!e.owner) { invokes.Remove(e); continue; }
                if (e.time > Time.time) continue;
                invokes.Remove(e);
                Send(e.owner, e.method);
            }
        }

        static void RunDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                var due = toDestroy.Where(d => d.time <= Time.time).ToList();
                if (due.Count == 0) break;
                toDestroy.RemoveAll(d => d.time <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void Register(GameObject g) => gameObjects.Add(g);
        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed && !g.asset).ToArray();

        internal static Component NewComponent(Type type) => (Component)Activator.CreateInstance(type, true);

        internal static void Track(MonoBehaviour m) => behaviours.Add(m);

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour m)) return;
            Track(m);
            if (c.gameObject.activeInHierarchy) Awaken(m);
        }

        static void Awaken(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                pendingStart.Add(m);
                Send(m, "Awake");
            }
            if (m.enabled && !m.destroyed && m.gameObject.activeInHierarchy) Send(m, "OnEnable");
        }

        // root turned active or inactive in the hierarchy: Awake/OnEnable or OnDisable below it.
        internal static void ActivationChanged(GameObject root, bool nowActive)
        {
            foreach (GameObject g in ActiveBranch(root).ToArray())
            {
                if (g.activeInHierarchy != nowActive) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour m) || m.destroyed) continue;
                    if (nowActive) Awaken(m);
                    else if (m.enabled && m.awoken)
                    {
                        StopRoutines(m, x => true);
                        Send(m, "OnDisable");
                    }
                }
            }
        }

        // root and the objects below it reached through children that are active themselves.
        static IEnumerable<GameObject> ActiveBranch(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    foreach (GameObject g in ActiveBranch(child.gameObject)) yield return g;
        }

        internal static void EnabledChanged(MonoBehaviour m, bool enabled)
        {
            if (enabled) Awaken(m);
            else Send(m, "OnDisable");
        }

        // Puts a Transform of another kind (a RectTransform) in place of the plain one.
        internal static Transform ReplaceTransform(GameObject g, Type type)
        {
            var t = (Transform)NewComponent(type);
            t.gameObjectRef = g;
            t.TakeOver(g.transform);
            g.components[0] = t;
            return t;
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            messages[(type, name)] = found;
            return found;
        }

        static void Send(MonoBehaviour m, string name)
        {
            MethodInfo method = FindMessage(m.GetType(), name);
            if (method == null) return;
            object result = Call(m, method, method.GetParameters().Length == 0 ? null : new object[] { null });
            if (result is IEnumerator routine && m.gameObject.activeInHierarchy) m.StartCoroutine(routine);
        }

        internal static object Call(object target, MethodInfo method, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay) =>
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay });

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        internal static void StopRoutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, owner) && which(c)) c.stopped = true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj) toDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject g:
                    bool wasActive = g.activeInHierarchy;
                    g.destroyed = true; // inactive from here on
                    if (wasActive) ActivationChanged(g, false);
                    g.transform.parentRef?.children.Remove(g.transform);
                    g.transform.parentRef = null;
                    foreach (GameObject x in g.Walk(true).ToArray())
                        foreach (Component c in x.components.ToArray()) DestroyComponent(c, false);
                    foreach (GameObject x in g.Walk(true).ToArray()) x.OnDestroyInternal();
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.OnDestroyInternal();
                    break;
            }
        }

        static void DestroyComponent(Component c, bool alone)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour m)
            {
                if (alone && m.enabled && m.gameObject.activeInHierarchy) { StopRoutines(m, x => true); Send(m, "OnDisable"); }
                if (m.awoken) Send(m, "OnDestroy");
                StopRoutines(m, x => true);
            }
            c.OnDestroyInternal();
        }
    }
}
