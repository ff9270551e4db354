// Stands in for the engine (UnityEngine): renderers, lights, text meshes, LOD groups and the
// UnityEngine.Rendering enums. They keep what is set on them and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Renderer and MeshFilter keep a shared asset and a flag telling whether they own it; reading
    /// material or mesh clones the shared one once, and setting the shared one gives up ownership
    /// again.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    public class Renderer : Component
    {
        [SerializeField] Material shared; // a blank placeholder where the scene or prefab sets one
        [System.NonSerialized] bool own;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material sharedMaterial { get => shared; set { shared = value; own = false; } }
        // Reading material gives this renderer its own copy of the shared one, as the engine does.
        public Material material
        {
            get
            {
                if (shared != null && !own) { shared = new Material(shared) { name = shared.name + " (Instance)" }; own = true; }
                return shared;
            }
            set { shared = value; own = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh shared;
        [System.NonSerialized] bool own;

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
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
    }


    public class Light : Behaviour
    {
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
        public void SetLODs(LOD[] value) => lods = (LOD[])value.Clone();
        /// <summary>
        /// Empty here; Unity recomputes the group's bounds from its renderers.
        /// </summary>
        public void RecalculateBounds() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
}
