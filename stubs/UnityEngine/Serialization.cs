// Stands in for the engine (UnityEngine): what its serializer does for Instantiate (Cloner) and what
// the scenes and prefabs would have filled in (Wiring).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Fields picks and caches per type the fields that count; Cloner uses them to copy a
    /// GameObject tree by first building every object and component and then copying fields, with
    /// references into the source remapped to their copies; and Wiring uses them to fill null
    /// serialized fields with child objects, prefabs shared by name or blank assets.
    /// </summary>
    static class Fields
    {
        static readonly Dictionary<(Type, bool), FieldInfo[]> cache = new Dictionary<(Type, bool), FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static bool IsEngineType(Type t) => t.Assembly == engine;

        // The fields the engine's serializer keeps: public or [SerializeField], of a type it can write.
        // For a copy, also every field the engine stand-in itself declares (its state), but [NonSerialized] ones.
        internal static FieldInfo[] Of(Type type, bool forCopy)
        {
            if (cache.TryGetValue((type, forCopy), out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (forCopy && IsEngineType(t) ? !f.IsDefined(typeof(NonSerializedAttribute), false) : Serialized(f)) list.Add(f);
            found = list.ToArray();
            cache[(type, forCopy)] = found;
            return found;
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && CanWrite(f.FieldType, true);

        internal static bool CanWrite(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && CanWrite(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && CanWrite(t.GetGenericArguments()[0], false);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            // Any value type outside System namespaces passes here, even without [Serializable],
            // which Unity's serializer requires of a custom struct.
            if (t.IsValueType) return true;
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        internal static bool IsPlainSerializable(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
            && !t.IsArray && (t.Namespace == null || !t.Namespace.StartsWith("System")) && !typeof(Delegate).IsAssignableFrom(t)
            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
    }

    static class Cloner
    {
        internal static GameObject CloneGameObject(GameObject source, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = Build(source, map, pairs);
            copy.name = source.name + "(Clone)";
            copy.asset = true;
            foreach (var (from, to) in pairs) CopyFields(from, to, map, 0);
            Transform t = copy.transform, s = source.transform;
            t.localPosition = s.position;
            t.localRotation = s.rotation;
            t.localScale = s.lossyScale;
            if (parent != null)
            {
                if (worldPositionStays) t.SetParent(parent, true);
                else
                {
                    t.parentRef = parent;
                    parent.children.Add(t);
                    t.localPosition = s.localPosition;
                    t.localRotation = s.localRotation;
                    t.localScale = s.localScale;
                }
            }
            copy.asset = false;
            if (copy.activeInHierarchy) EngineLoop.ActivationChanged(copy, true);
            return copy;
        }

        static GameObject Build(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(source.name, true) { layer = source.layer, tag = source.tag, hideFlags = source.hideFlags };
            g.SetActiveRaw(source.activeSelf);
            map[source] = g;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component n = EngineLoop.NewComponent(c.GetType());
                n.gameObjectRef = g;
                n.hideFlags = c.hideFlags;
                g.components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
                if (n is Behaviour b) b.SetEnabledSilently(((Behaviour)c).enabled);
                if (n is MonoBehaviour m) EngineLoop.Track(m);
                if (c is Transform ct)
                {
                    var nt = (Transform)n;
                    nt.localPosition = ct.localPosition;
                    nt.localRotation = ct.localRotation;
                    nt.localScale = ct.localScale;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cg = Build(child.gameObject, map, pairs);
                cg.transform.parentRef = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        internal static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields.Of(from.GetType(), true))
                f.SetValue(to, CopyValue(f.GetValue(from), map, Fields.IsEngineType(f.DeclaringType), depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool all, int depth)
        {
            switch (v)
            {
                // A null field of a plain serializable class stays null in the copy here, whereas
                // Unity's serializer gives such a field a new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                {
                    Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, all, depth + 1), i);
                    return n;
                }
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) n.Add(CopyValue(x, map, all, depth + 1));
                return n;
            }
            if (all && t.Namespace == "System.Collections.Generic") return Activator.CreateInstance(t, v);
            if (depth < 10 && Fields.IsPlainSerializable(t))
            {
                object n = Activator.CreateInstance(t, true);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }

    static class Wiring
    {
        // How many objects deep a scene object or prefab is filled below itself. Past that, and for a
        // component type already on the way down, a field takes an object of its type already made
        // below the same root, or stays null.
        const int MaxDepth = 5;

        // Prefabs are shared, as assets are: one per name.
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static void ClearPrefabs() => prefabs.Clear();

        sealed class Pass
        {
            public readonly HashSet<object> visited = new HashSet<object>();
            public readonly Dictionary<Type, Component> made = new Dictionary<Type, Component>();
        }

        internal static void Wire(Component c) => Fill(c, c.gameObject, new List<Type> { c.GetType() }, new Pass());

        // Fills the null serialized fields of target, whose scene objects go below owner.
        static void Fill(object target, GameObject owner, List<Type> path, Pass pass)
        {
            if (!pass.visited.Add(target)) return;
            if (target is Component self) pass.made.TryAdd(self.GetType(), self);
            foreach (FieldInfo f in Fields.Of(target.GetType(), false))
            {
                if (f.GetValue(target) != null) continue;
                object value = Make(f, target.GetType(), owner, path, pass);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object Make(FieldInfo f, Type targetType, GameObject owner, List<Type> path, Pass pass)
        {
            Type type = f.FieldType;
            string fieldName = f.Name;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            bool prefab = fieldName.EndsWith("prefab", StringComparison.OrdinalIgnoreCase) && fieldName.Length > 6;
            bool named = false;
            Type given = null;
            for (Type t = targetType; t != null && !named; t = t.BaseType)
                named = EngineLoop.FieldComponents.TryGetValue((t, fieldName), out given);
            if (named && given == null) return null;
            if (!prefab && EngineLoop.RuntimeTypes.Any(t => t.IsAssignableFrom(type))) return null;
            if (type == typeof(GameObject))
            {
                // A GameObject field given a component, or named xyzPrefab, holds a prefab.
                if (!prefab && !named) return path.Count <= MaxDepth ? NewObject(fieldName, owner, false) : null;
                if (!named)
                {
                    string typeName = char.ToUpperInvariant(fieldName[0]) + fieldName.Substring(1, fieldName.Length - 7);
                    given = FindComponentType(typeName);
                    if (given == null) return Prefab(typeName, null);
                }
                return Prefab(given.Name, given);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                type = Concrete(given ?? type);
                if (type == null) return null;
                if (prefab) return Prefab(type.Name, type).GetComponent(type);
                if (path.Count > MaxDepth || path.Contains(type)) return pass.made.TryGetValue(type, out Component existing) ? existing : null;
                GameObject g = NewObject(fieldName, owner, false);
                if (EngineLoop.InactiveTypes.Any(t => t.IsAssignableFrom(type))) g.SetActiveRaw(false);
                Component c = g.GetComponent(type) ?? g.AddComponent(type);
                Fill(c, g, With(path, type), pass);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return null; // data assets are not made up
            if (typeof(Object).IsAssignableFrom(type))
            {
                // Missing art (sprites, materials, meshes, clips): a blank placeholder named after the field.
                if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = fieldName;
                return o;
            }
            if (Fields.IsPlainSerializable(type) && !path.Contains(type) && path.Count < 12)
            {
                object o = Activator.CreateInstance(type, true);
                Fill(o, owner, With(path, type), pass);
                return o;
            }
            return null;
        }

        // An inactive prefab (outside the scene) carrying the component, made once per name.
        static GameObject Prefab(string name, Type componentType)
        {
            if (prefabs.TryGetValue(name, out GameObject p)) return p;
            prefabs[name] = p = NewObject(name, null, true);
            if (componentType != null) Fill(p.AddComponent(componentType), p, new List<Type> { componentType }, new Pass());
            return p;
        }

        // An engine type that is abstract (a LayoutGroup, a Graphic) stands for its first concrete kind.
        static Type Concrete(Type type)
        {
            if (!type.IsAbstract) return type;
            if (!Fields.IsEngineType(type)) return null;
            return type.Assembly.GetTypes().Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic)
                .OrderBy(t => t.Name, StringComparer.Ordinal).FirstOrDefault();
        }

        static List<Type> With(List<Type> path, Type t) => new List<Type>(path) { t };

        // A scene object below owner, or a prefab (outside the scene) when prefab is set.
        static GameObject NewObject(string name, GameObject owner, bool prefab)
        {
            var g = new GameObject(name);
            if (prefab) g.asset = true;
            else if (owner != null)
            {
                g.transform.parentRef = owner.transform;
                owner.transform.children.Add(g.transform);
            }
            return g;
        }

        static Dictionary<string, Type> componentTypes;
        static Type FindComponentType(string name)
        {
            if (componentTypes == null)
            {
                componentTypes = new Dictionary<string, Type>();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (Type t in types)
                        if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && !componentTypes.ContainsKey(t.Name))
                            componentTypes[t.Name] = t;
                }
            }
            return componentTypes.TryGetValue(name, out Type found) ? found : null;
        }
    }
}
