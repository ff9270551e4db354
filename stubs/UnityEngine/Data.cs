// Stands in for the engine (UnityEngine): Resources (reads the repo's Resources/ folder), TextAsset
// and JsonUtility (Newtonsoft.Json with the engine's field rules).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }

    public static class Resources
    {
        static string root;

        // The Resources folder: GAME_RESOURCES_DIR, or the one beside Game.sln above the program or the current directory.
        static string Root
        {
            get
            {
                if (root != null) return root;
                string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                if (!string.IsNullOrEmpty(env)) return root = env;
                foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && File.Exists(Path.Combine(d.FullName, "Game.sln")))
                            return root = Path.Combine(d.FullName, "Resources");
                return root = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
            }
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            return file == null ? null : Asset(file, type);
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal).Select(f => Asset(f, type)).Where(o => o != null).ToArray();
        }

        // A text file is a TextAsset; any other asset asked for is a blank placeholder named after its file.
        static Object Asset(string file, Type type)
        {
            Object o;
            if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file));
            else if (type == typeof(GameObject)) { var g = new GameObject(Path.GetFileNameWithoutExtension(file)) { asset = true }; o = g; }
            else if (!type.IsAbstract && typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)) o = (Object)Activator.CreateInstance(type, true);
            else return null;
            o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }

        /// <summary>
        /// Does nothing in this stub, while Unity releases the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public static class JsonUtility
    {
        // Public fields and [SerializeField] private ones of writable types; no properties.
        sealed class FieldResolver : DefaultContractResolver
        {
            /// <summary>
            /// Fields holding engine objects are left out of the JSON in this stub, while Unity's
            /// JsonUtility writes such references as instance IDs.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Fields.Of(objectType, false).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) =>
            string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }
}
