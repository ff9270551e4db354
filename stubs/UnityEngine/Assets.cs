// Stands in for the engine (UnityEngine): textures, sprites, shaders, materials and meshes. They keep
// what is set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            base.width = width;
            base.height = height;
            this.format = format;
            pixels = new Color[width * height];
        }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }

        public TextureFormat format { get; }
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); return t; } }
        public static Texture2D blackTexture => new Texture2D(4, 4);

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border, name = texture?.name };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        public int renderQueue { get; set; } = 2000;
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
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
        public int renderQueue { get; set; } = 2000;
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); keywords.UnionWith(value); } }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string key, T fallback) => properties.TryGetValue(key, out object v) && v is T t ? t : fallback;
        static string Key(int id) => "#" + id;

        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetColor(int id, Color value) => properties[Key(id)] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int id) => Get(Key(id), Color.white);
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetFloat(int id, float value) => properties[Key(id)] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int id) => Get(Key(id), 0f);
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public void SetInt(int id, int value) => properties[Key(id)] = (float)value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetVector(int id, Vector4 value) => properties[Key(id)] = value;
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetTexture(int id, Texture value) => properties[Key(id)] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => tags.TryGetValue(tag, out string v) ? v : defaultValue;
        public void CopyPropertiesFromMaterial(Material m) { foreach (var p in m.properties) properties[p.Key] = p.Value; }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[][] subTriangles = { new int[0] };

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        public int vertexCount => verts.Length;
        public int[] triangles { get => subTriangles.SelectMany(t => t).ToArray(); set { subTriangles = new[] { value == null ? new int[0] : (int[])value.Clone() }; } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }
        public int subMeshCount
        {
            get => subTriangles.Length;
            set { Array.Resize(ref subTriangles, Math.Max(1, value)); for (int i = 0; i < subTriangles.Length; i++) subTriangles[i] ??= new int[0]; }
        }
        public bool isReadable => true;

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0];
            subTriangles = new[] { new int[0] };
            normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; uv2 = new Vector2[0];
            colors = new Color[0]; colors32 = new Color32[0]; bounds = default;
        }
        public void MarkDynamic() { }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        public void SetColors(List<Color> c) => colors = c.ToArray();
        public void SetColors(List<Color32> c) => colors32 = c.ToArray();
        public void SetTriangles(List<int> t, int submesh) => SetTriangles(t.ToArray(), submesh);
        public void SetTriangles(int[] t, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subTriangles[submesh] = (int[])t.Clone();
        }
        public int[] GetTriangles(int submesh) => (int[])subTriangles[submesh].Clone();
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(verts); }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (int[] tris in subTriangles)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 face = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                    n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        public void RecalculateTangents() { }
        public void Optimize() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }
}
