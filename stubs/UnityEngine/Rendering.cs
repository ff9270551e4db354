// Stands in for the engine (UnityEngine): renderers, lights, text meshes, LOD groups and the
// UnityEngine.Rendering enums. They keep what is set on them and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 14;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
    }

    public class Renderer : Component
    {
        Material[] materials_ = new Material[0];

        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial { get => materials_.Length > 0 ? materials_[0] : null; set => materials_ = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materials_.Clone(); set => materials_ = (Material[])value.Clone(); }
        // Reading material gives this renderer its own copy of the shared one, as the engine does.
        public Material material
        {
            get
            {
                if (materials_.Length == 0 || materials_[0] == null) return null;
                if (!owned.Contains(materials_[0])) { materials_[0] = new Material(materials_[0]) { name = materials_[0].name + " (Instance)" }; owned.Add(materials_[0]); }
                return materials_[0];
            }
            set { sharedMaterial = value; owned.Add(value); }
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < materials_.Length; i++)
                    if (materials_[i] != null && !owned.Contains(materials_[i])) { materials_[i] = new Material(materials_[i]) { name = materials_[i].name + " (Instance)" }; owned.Add(materials_[i]); }
                return (Material[])materials_.Clone();
            }
            set { materials_ = (Material[])value.Clone(); owned.UnionWith(value); }
        }
        readonly HashSet<Material> owned = new HashSet<Material>();

        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
        public void GetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public class MaterialPropertyBlock
    {
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
        public void Clear() { }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool own;

        public Mesh sharedMesh { get => shared; set { shared = value; own = false; } }
        // Reading mesh gives this filter its own copy of the shared one, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); own = true; }
                if (!own) { shared = Instantiate(shared); own = true; }
                return shared;
            }
            set { shared = value; own = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] values) { positions = (Vector3[])values.Clone(); }
        public int GetPositions(Vector3[] values) { System.Array.Copy(positions, values, System.Math.Min(values.Length, positions.Length)); return positions.Length; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public Font font { get; set; }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public bool enabled { get; set; } = true;
        public int lodCount => lods.Length;
        public LOD[] GetLODs() => (LOD[])lods.Clone();
        public void SetLODs(LOD[] value) => lods = (LOD[])value.Clone();
        public void RecalculateBounds() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
}
