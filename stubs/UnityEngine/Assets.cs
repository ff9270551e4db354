// Stands in for the engine (UnityEngine): textures, sprites, shaders, materials and meshes. They keep
// what is set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// Does nothing in this stub, whereas Unity uploads the changed pixels to the GPU here.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        /// <summary>
        /// The pivot is stored as given, whereas in Unity Create takes it relative to the rect and
        /// Sprite.pivot reports it in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, whereas Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
            foreach (var t in source.tags) tags[t.Key] = t.Value;
        }

        public Shader shader { get; set; }
        /// <summary>
        /// Starts at a fixed 2000 whatever the shader, whereas Unity uses the shader's queue unless
        /// one is set.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => properties["_MainTex"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_scale", Vector2.one); set => properties["_MainTex_scale"] = value; }

        T Get<T>(string key, T fallback) => properties.TryGetValue(key, out object v) && v is T t ? t : fallback;

        /// <summary>
        /// True only for properties set on this material, whereas Unity asks whether the shader
        /// declares it.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_offset"] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;

        public void Clear()
        {
            vertices = new Vector3[0]; triangles = new int[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0];
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }
}
