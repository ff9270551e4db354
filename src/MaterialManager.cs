/*
 * Builds runtime copies of prefab materials for pipes, junctions, belts, sprites, preview tiles,
 * logic planes, debug colours and area-of-effect rings, and hands them out through a static
 * instance so that many renderers share one material per look. Awake must run before any static
 * AssignTo or MaterialFor call, because those read the copies through the static instance. Each
 * frame, Update pushes the menu's overlay fade values into the overlay materials and scrolls pipe
 * emission and belt textures, so every renderer holding a shared copy animates in step. OnDisable
 * destroys the copies made in Awake and LoadPhysicalItemMaterials.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialManager : MonoBehaviour
{
    /// <summary>
    /// Source assets in this and the other prefab fields are never edited directly; Awake clones
    /// them with new Material(prefab) and only the clones get tinted, offset or re-queued.
    /// </summary>
    public Material terrainMaterialPrefab;

    [Header("Pipes")]
    public Material omniPipeMaterialPrefab;
    public Material omniJunctionMaterialPrefab;
    public Material manaPipeMaterialPrefab;
    public Material manaJunctionMaterialPrefab;
    public Material steamPipeMaterialPrefab;
    public Material steamJunctionMaterialPrefab;
    public Material manaHighlightMaterial;
    public Material spriteMaterialPrefab;
    public Material poweredRailMaterial;

    [Header("Belts")]
    public Material beltMaterialPrefab;
    public Material beltClothMaterialPrefab;
    public Material beltMagicMaterialPrefab;

    [Header("Utility")]
    public Material debugMaterialPrefab;
    public Material logicPlaneMaterialPrefab;
    public Material areaOfEffectMaterialPrefab;

    /// <summary>
    /// Belt clones: each belt kind has a normal and an inverted copy, both fed the same texture
    /// offset by Update.
    /// </summary>
    private Material beltMaterialInstance;
    private Material beltMaterialInstanceInverted;
    private Material beltClothMaterialInstance;
    private Material beltClothMaterialInstanceInverted;
    private Material beltMagicMaterialInstance;
    private Material beltMagicMaterialInstanceInverted;
    /// <summary>
    /// Single clone of logicPlaneMaterialPrefab; its alpha is driven by
    /// SetGridPlaneMaterialAnimation and shared by every renderer given it by
    /// AssignGridPlaneMaterial.
    /// </summary>
    private Material gridPlaneMaterialInstance;

    public Material logicTransparentPrefab;
    public Material logicTransparentOverlayPrefab;
    public Material instancedMaterialPrefab;
    public Material instancedDirectionalMaterialPrefab;
    public Material instancedResourceMaterialPrefab;
    public Material instancedDetailMaterialPrefab;

    /// <summary>
    /// Fields marked NonSerialized are not set in the inspector; Awake builds them from the
    /// serialized prefabs and they are public so other code can read them.
    /// </summary>
    [System.NonSerialized]
    public Material logicTransparentOn;

    [System.NonSerialized]
    public Material logicTransparentOff;

    [System.NonSerialized]
    public Material logicTransparentManaOverlayOn;

    [System.NonSerialized]
    public Material logicTransparentManaOverlayOff;

    [System.NonSerialized]
    public Material logicTransparentOmniOverlayOn;

    [System.NonSerialized]
    public Material logicTransparentOmniOverlayOff;

    public Material accessIn;
    public Material accessOut;
    public Material accessInOut;
    public Material logicOn;
    public Material logicOff;
    public Material logicStateOn;
    public Material logicStateOff;
    public Material logicOR;
    public Material logicAND;
    public Material logicNOT;
    public Material logicNOR;
    public Material logicNAND;
    public Material logicXOR;
    public Material signalGateOpen;
    public Material signalGateClosed;
    public Material previewTileValid;
    public Material previewTileSolid;

    [System.NonSerialized]
    public Material previewTileGlowing;

    [System.NonSerialized]
    public Material previewTileHydrated;
    public Material farmFurrowsDry;
    public Material farmFurrowsWatered;
    public Material farmTilePlain;
    public Material farmTileFertilized;

    /// <summary>
    /// Name of the tint property Awake writes on the glowing and hydrated preview tile clones.
    /// </summary>
    public static float BaseBeltSpeed = 1.05f;
    public static string PreviewTileColorProperty = "_Color";

    /// <summary>
    /// Render queues at 4000 and above fall in Unity's overlay range and draw after transparent
    /// geometry (3000); within it, higher numbers draw later and land on top, so cursor previews
    /// (4030) cover logistic icons (4025), which cover pipe overlays (4020), then items (4010),
    /// structures, paths, highlights and background.
    /// </summary>
    public static int RenderQueueOverlayBackground = 4000;
	public static int RenderQueueOverlayHighlights = 4001;
    public static int RenderQueuePipePath = 4002;
	public static int RenderQueuePipeStructures = 4003;
	public static int RenderQueuePipeItems = 4010;
    public static int RenderQueuePipeOverlays = 4020;
    public static int RenderQueueLogisticIconOverlays = 4025;
    public static int RenderQueueCursorPreview = 4030;

    /// <summary>
    /// Set partway through Awake, so Instance returns null before this component has awakened.
    /// </summary>
    private static MaterialManager instance;
    /// <summary>
    /// Per-network pipe and junction clones: plain versions sit in the world with depth testing,
    /// Overlay versions draw over everything with a fade driven by Update.
    /// </summary>
    private Material steamPipe;
    private Material steamPipeOverlay;
    private Material steamJunction;
    private Material steamJunctionOverlay;
    private Material manaJunction;
    private Material manaJunctionOverlay;
    private Material manaPipe;
    private Material manaPipeOverlay;
    private Material omniJunction;
    private Material omniJunctionOverlay;
    private Material omniPipe;
    private Material omniPipeOverlay;
    private Material defaultSpriteMaterial;
    private Material manaOverlaySpriteMaterial;
    private Material omniOverlaySpriteMaterial;
    private Material manaLogisticSpriteMaterial;
    private Material omniLogisticSpriteMaterial;
    private Material overlayHighlightMaterial;
    /// <summary>
    /// Animation phases: each is kept in the 0 to 1 range by wrap-around in Update so it can be fed
    /// straight to a texture or emission offset.
    /// </summary>
    private float manaHighlightAnimation = 0;
    private float beltOffset = 0;
    private float beltOffsetCloth = 0;
    private float beltOffsetMagic = 0;
    private float manaPipeAnimation = 0;
    private float omniPipeAnimation = 0;

    public Material physicalItemMaterialPrefab; // Used for physical items
    /// <summary>
    /// Filled by LoadPhysicalItemMaterials, keyed by item type through ItemEqualityComparer; stays
    /// null until that method runs.
    /// </summary>
    public Dictionary<ItemType, Material> physicalItemMaterials;

    /// <summary>
    /// When true, the pipe and junction AssignTo methods return at once and leave the renderer's
    /// material as it is.
    /// </summary>
    public static bool useCameras = false;

    /// <summary>
    /// Multiplier for belt texture scrolling in Update; 1 means one full texture repeat per unit of
    /// game time at the slow preference setting.
    /// </summary>
    public float beltSpeed = 1;
    [System.NonSerialized]
    public Material debugWhite;
    [System.NonSerialized]
    public Material debugGrey;
    [System.NonSerialized]
    public Material debugYellow;
    [System.NonSerialized]
    public Material debugCyan;
    [System.NonSerialized]
    public Material debugMagenta;
    [System.NonSerialized]
    public Material debugBlue;
    [System.NonSerialized]
    public Material debugRed;
    [System.NonSerialized]
    public Material debugGreen;

    [System.NonSerialized]
    public Material areaOfEffectInactive;
    [System.NonSerialized]
    public Material areaOfEffectActive;
    [System.NonSerialized]
    public Material fadedTerrainMaterial;

    public static MaterialManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Clones and configures every runtime material; the static Assign methods read these clones,
    /// so nothing may call them before this has run.
    /// </summary>
    private void Awake()
    {
        Debug.Log("Material Manager Awake");

        // The junction pair shows the pattern used for each network: an opaque world copy and a
        // faded overlay copy whose queue is set after SetFadedOverlay, since that helper leaves
        // renderQueue unchanged.
        manaJunction = new Material(manaJunctionMaterialPrefab);
        manaJunction.name = "Mana Static";
        SetOpaque(manaJunction);

        manaJunctionOverlay = new Material(manaJunctionMaterialPrefab);
        manaJunctionOverlay.name = "Mana Static Overlay";
        SetFadedOverlay(manaJunctionOverlay);
        manaJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        manaJunctionOverlay.SetColor("_EmissionColor", new Color(0f, 1f, 1f, 0.75f));

        manaPipe = new Material(manaPipeMaterialPrefab);
        manaPipe.name = "Mana Animated";
        // The animated world pipe uses premultiplied transparency so its scrolling emission can
        // blend with what is behind it while still respecting depth.
        SetTransparent(manaPipe);

        manaPipeOverlay = new Material(manaPipeMaterialPrefab);
        manaPipeOverlay.name = "Mana Animated Overlay";
        SetFadedOverlay(manaPipeOverlay);
        manaPipeOverlay.renderQueue = RenderQueuePipePath;
        // Halving the base colour alpha lets the pipe path under the overlay show through; Update
        // later scales the overall fade through _Alpha.
        manaPipeOverlay.SetColor("_Color", new Color(1,1,1,0.5f));
        manaPipeOverlay.SetColor("_EmissionColor", new Color(0.0f, 0.75f, 1f, 0.85f));

        omniJunction = new Material(omniJunctionMaterialPrefab);
        omniJunction.name = "Omni Static";
        SetOpaque(omniJunction);

        omniJunctionOverlay = new Material(omniJunctionMaterialPrefab);
        omniJunctionOverlay.name = "Omni Static Overlay";
        SetFadedOverlay(omniJunctionOverlay);
        omniJunctionOverlay.renderQueue = RenderQueuePipeStructures;
        omniJunctionOverlay.SetColor("_EmissionColor", new Color(0.35f, 0f, 0.9f, 0.9f));

        omniPipe = new Material(omniPipeMaterialPrefab);
        omniPipe.name = "Omni Animated";
        SetTransparent(omniPipe);

        omniPipeOverlay = new Material(omniPipeMaterialPrefab);
        omniPipeOverlay.name = "Omni Animated Overlay";
        SetFadedOverlay(omniPipeOverlay);
        omniPipeOverlay.renderQueue = RenderQueuePipePath;
        omniPipeOverlay.SetColor("_Color", new Color(1, 1, 1, 0.5f));
        omniPipeOverlay.SetColor("_EmissionColor", new Color(0.8f, 0, 1, 0.75f));

        steamJunction = new Material(steamJunctionMaterialPrefab);
        steamJunction.name = "Steam Junction";
        SetOpaque(steamJunction);

        steamJunctionOverlay = new Material(steamJunctionMaterialPrefab);
        steamJunctionOverlay.name = "Steam Junction Overlay";
        SetFadedOverlay(steamJunctionOverlay);
        // Steam overlays get no emission tint, only the fade blend mode and the structures queue.
        steamJunctionOverlay.renderQueue = RenderQueuePipeStructures;

        steamPipe = new Material(steamPipeMaterialPrefab);
        steamPipe.name = "Steam Pipe Terrain";
        SetOpaque(steamPipe);

        steamPipeOverlay = new Material(steamPipeMaterialPrefab);
        steamPipeOverlay.name = "Steam Pipe Overlay";
        SetFadedOverlay(steamPipeOverlay);
        steamPipeOverlay.renderQueue = RenderQueuePipeStructures;

        // The default sprite behaves like opaque geometry: queue 2000, depth write on and
        // LessEqual test, so world objects can hide it.
        defaultSpriteMaterial = new Material(spriteMaterialPrefab);
        defaultSpriteMaterial.name = "Default Sprite";
        defaultSpriteMaterial.renderQueue = 2000;
        defaultSpriteMaterial.SetInt("_ZWrite", 1);
        defaultSpriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);

        // Overlay sprites skip depth write and use ZTest Always, so they draw over terrain in
        // queue order regardless of distance; Update fades their colour alpha with the matching
        // menu plane value.
        manaOverlaySpriteMaterial = new Material(spriteMaterialPrefab);
        manaOverlaySpriteMaterial.name = "Mana Overlay Sprite";
        manaOverlaySpriteMaterial.renderQueue = RenderQueuePipeItems;
        manaOverlaySpriteMaterial.SetInt("_ZWrite", 0);
        manaOverlaySpriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        omniOverlaySpriteMaterial = new Material(spriteMaterialPrefab);
        omniOverlaySpriteMaterial.name = "Omni Overlay Sprite";
        omniOverlaySpriteMaterial.renderQueue = RenderQueuePipeItems;
        omniOverlaySpriteMaterial.SetInt("_ZWrite", 0);
        omniOverlaySpriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        // Logistic icon sprites use the same depth settings but the higher logistic queue, so they
        // draw above pipe items.
        manaLogisticSpriteMaterial = new Material(spriteMaterialPrefab);
        manaLogisticSpriteMaterial.name = "Mana Overlay Sprite";
        manaLogisticSpriteMaterial.renderQueue = RenderQueueLogisticIconOverlays;
        manaLogisticSpriteMaterial.SetInt("_ZWrite", 0);
        manaLogisticSpriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        omniLogisticSpriteMaterial = new Material(spriteMaterialPrefab);
        omniLogisticSpriteMaterial.name = "Omni Overlay Sprite";
        omniLogisticSpriteMaterial.renderQueue = RenderQueueLogisticIconOverlays;
        omniLogisticSpriteMaterial.SetInt("_ZWrite", 0);
        omniLogisticSpriteMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);

        // Highlight copy forced to white colour and emission, then faded alongside the mana
        // overlay by Update.
        overlayHighlightMaterial = new Material(manaHighlightMaterial);
        overlayHighlightMaterial.name = "Overlay Highlight";
        overlayHighlightMaterial.SetColor("_Color", Color.white);
        overlayHighlightMaterial.SetColor("_EmissionColor", Color.white);
        SetFadedOverlay(overlayHighlightMaterial);
        overlayHighlightMaterial.renderQueue = RenderQueueOverlayHighlights;

        // Preview tile variants differ from previewTileValid only in their tint, with alpha around
        // 0.6 so the tile beneath stays visible.
        previewTileGlowing = new Material(previewTileValid);
        previewTileGlowing.SetColor(PreviewTileColorProperty, new Color(1, 0.95f, 0, 0.62f));

        previewTileHydrated = new Material(previewTileValid);
        previewTileHydrated.SetColor(PreviewTileColorProperty, new Color(0, 0.34f, 1, 0.64f));

        beltMaterialInstance = new Material(beltMaterialPrefab);
        beltMaterialInstance.name = "Metal Belt";
        beltMaterialInstanceInverted = new Material(beltMaterialPrefab);
        beltMaterialInstanceInverted.name = "Metal Belt Inverted";
        // A V scale of -1 flips the texture vertically, so the same offset applied by Update makes
        // the inverted belt scroll in the opposite visible direction.
        beltMaterialInstanceInverted.mainTextureScale = new Vector2(1, -1);

        beltClothMaterialInstance = new Material(beltClothMaterialPrefab);
        beltClothMaterialInstance.name = "Cloth Belt";
        beltClothMaterialInstanceInverted = new Material(beltClothMaterialPrefab);
        beltClothMaterialInstanceInverted.name = "Cloth Belt Inverted";
        beltClothMaterialInstanceInverted.mainTextureScale = new Vector2(1, -1);

        beltMagicMaterialInstance = new Material(beltMagicMaterialPrefab);
        beltMagicMaterialInstance.name = "Magic Belt";
        beltMagicMaterialInstanceInverted = new Material(beltMagicMaterialPrefab);
        beltMagicMaterialInstanceInverted.name = "Magic Belt Inverted";
        beltMagicMaterialInstanceInverted.mainTextureScale = new Vector2(1, -1);

        instance = this;

        gridPlaneMaterialInstance = new Material(logicPlaneMaterialPrefab);

        // Eight debug copies differ only in base colour; each renderer sharing one gets that flat
        // colour.
        debugBlue = new Material(debugMaterialPrefab);
        debugBlue.color = Color.blue;
        debugCyan = new Material(debugMaterialPrefab);
        debugCyan.color = Color.cyan;
        debugGrey = new Material(debugMaterialPrefab);
        debugGrey.color = Color.gray;
        debugMagenta = new Material(debugMaterialPrefab);
        debugMagenta.color = Color.magenta;
        debugWhite = new Material(debugMaterialPrefab);
        debugWhite.color = Color.white;
        debugYellow = new Material(debugMaterialPrefab);
        debugYellow.color = Color.yellow;
        debugRed = new Material(debugMaterialPrefab);
        debugRed.color = Color.red;
        debugGreen = new Material(debugMaterialPrefab);
        debugGreen.color = Color.green;

        // Logic on/off copies take their colours from ColorManager; the off copy also sets
        // _Metallic to 1.
        logicTransparentOn = new Material(logicTransparentPrefab);
        logicTransparentOn.color = ColorManager.logicTransparentOn;
        logicTransparentOn.name = "Logic On";
        logicTransparentOff = new Material(logicTransparentPrefab);
        logicTransparentOff.color = ColorManager.logicTransparentOff;
        logicTransparentOff.SetFloat("_Metallic", 1);
        logicTransparentOff.name = "Logic Off";

        // Overlay variants of the logic materials sit in the pipe overlay queue; Update overwrites
        // their colours with a faded blend whenever the matching menu value changes.
        logicTransparentManaOverlayOn = new Material(logicTransparentOverlayPrefab);
        logicTransparentManaOverlayOn.color = ColorManager.logicTransparentOn;
        logicTransparentManaOverlayOn.name = "Logic Mana Overlay On";
        logicTransparentManaOverlayOn.renderQueue = RenderQueuePipeOverlays;
        logicTransparentManaOverlayOff = new Material(logicTransparentOverlayPrefab);
        logicTransparentManaOverlayOff.color = ColorManager.logicTransparentOff;
        logicTransparentManaOverlayOff.name = "Logic Mana Overlay Off";
        logicTransparentManaOverlayOff.renderQueue = RenderQueuePipeOverlays;

        logicTransparentOmniOverlayOn = new Material(logicTransparentOverlayPrefab);
        logicTransparentOmniOverlayOn.color = ColorManager.logicTransparentOn;
        logicTransparentOmniOverlayOn.name = "Logic Omni Overlay On";
        logicTransparentOmniOverlayOn.renderQueue = RenderQueuePipeOverlays;
        logicTransparentOmniOverlayOff = new Material(logicTransparentOverlayPrefab);
        logicTransparentOmniOverlayOff.color = ColorManager.logicTransparentOff;
        logicTransparentOmniOverlayOff.name = "Logic Omni Overlay Off";
        logicTransparentOmniOverlayOff.renderQueue = RenderQueuePipeOverlays;

        // Two area-of-effect looks: inactive has a paler, half-transparent glow and a fade length
        // of 4, active a full-alpha green glow and a fade length of 10.
        areaOfEffectInactive = new Material(areaOfEffectMaterialPrefab);
        areaOfEffectInactive.SetColor("_GlowColor", new Color(0.95f, 1f, 0.6f, 0.6f));
        areaOfEffectInactive.SetFloat("_FadeLength", 4f);
        areaOfEffectActive = new Material(areaOfEffectMaterialPrefab);
        areaOfEffectActive.SetColor("_GlowColor", new Color(0.39f, 1f, 0.39f, 1f));
        areaOfEffectActive.SetFloat("_FadeLength", 10f);

        // Terrain copy with _Fade set to 0.45, exposed as fadedTerrainMaterial.
        fadedTerrainMaterial = new Material(terrainMaterialPrefab);
        fadedTerrainMaterial.SetFloat("_Fade", 0.45f);
    }

    /// <summary>
    /// Chooses the shared belt clone by belt kind and direction; any other StructureType leaves the
    /// renderer unchanged. Assigning sharedMaterial, not material, keeps one instance for all belts
    /// so Update's offset scrolls them together.
    /// </summary>
    public static void AssignToBelt(StructureType type, MeshRenderer r, bool inverted)
    {
        if(type == StructureType.ConveyorBelt)
        {
            r.sharedMaterial = inverted ? instance.beltMaterialInstanceInverted : instance.beltMaterialInstance;
        }
        else if(type == StructureType.ConveyorBeltCloth)
        {
            r.sharedMaterial = inverted ? instance.beltClothMaterialInstanceInverted : instance.beltClothMaterialInstance;
        }
        else if(type == StructureType.ConveyorBeltMagic)
        {
            r.sharedMaterial = inverted ? instance.beltMagicMaterialInstanceInverted : instance.beltMagicMaterialInstance;
        }
    }

    /// <summary>
    /// Selects the overlay or world junction clone; skipped when useCameras is set.
    /// </summary>
    public static void AssignToManaJunction(MeshRenderer r, bool useOverlay)
    {
        if (useCameras) return;

        if (useOverlay)
        {
            r.sharedMaterial = instance.manaJunctionOverlay;
        }
        else
        {
            r.sharedMaterial = instance.manaJunction;
        }
    }

    /// <summary>
    /// Selects the overlay or world animated pipe clone, both scrolled by Update through
    /// _EmissionOffset.
    /// </summary>
    public static void AssignToManaPipe(MeshRenderer r, bool useOverlay)
    {
        if (useCameras) return;

        if (useOverlay)
        {
            r.sharedMaterial = instance.manaPipeOverlay;
        }
        else
        {
            r.sharedMaterial = instance.manaPipe;
        }
    }

    public static void AssignToManaIcon(MeshRenderer r, ItemType elementType)
    {
    }

    /// <summary>
    /// Every highlighted renderer shares one material, so its fade follows the mana plane value set
    /// in Update.
    /// </summary>
    public static void AssignToOverlayHighlight(MeshRenderer r)
    {
        r.sharedMaterial = instance.overlayHighlightMaterial;
    }

    public static void AssignToOmniJunction(MeshRenderer r, bool useOverlay)
    {
        if (useCameras) return;

        if (useOverlay)
        {
            r.sharedMaterial = instance.omniJunctionOverlay;
        }
        else
        {
            r.sharedMaterial = instance.omniJunction;
        }
    }

    public static void AssignToOmniPipe(MeshRenderer r, bool useOverlay)
    {
        if (useCameras) return;

        if (useOverlay)
        {
            r.sharedMaterial = instance.omniPipeOverlay;
        }
        else
        {
            r.sharedMaterial = instance.omniPipe;
        }
    }

    public static void AssignToManaInactive(MeshRenderer r, bool overlay)
    {
    }

    /// <summary>
    /// The sprite helpers below each point a SpriteRenderer at one shared clone, so a colour change
    /// in Update reaches every sprite using it.
    /// </summary>
    public static void AssignToDefaultSprite(SpriteRenderer r)
    {
        r.sharedMaterial = instance.defaultSpriteMaterial;
    }

    public static void AssignToManaOverlaySprite(SpriteRenderer r)
    {
        r.sharedMaterial = instance.manaOverlaySpriteMaterial;
    }

    public static void AssignToOmniOverlaySprite(SpriteRenderer r)
    {
        r.sharedMaterial = instance.omniOverlaySpriteMaterial;
    }

    public static void AssignToManaLogisticSprite(SpriteRenderer r)
    {
        r.sharedMaterial = instance.manaLogisticSpriteMaterial;
    }

    public static void AssignToOmniLogisticSprite(SpriteRenderer r)
    {
        r.sharedMaterial = instance.omniLogisticSpriteMaterial;
    }

    /// <summary>
    /// Unlike the mana and omni helpers, a null renderer is skipped here without error.
    /// </summary>
    public static void AssignToSteamJunction(MeshRenderer r, bool useOverlay)
    {
        if (useCameras) return;

        if (null != r)
        {
            if (useOverlay)
            {
                r.sharedMaterial = instance.steamJunctionOverlay;
            }
            else
            {
                r.sharedMaterial = instance.steamJunction;
            }
        }
    }

    /// <summary>
    /// Same selection as the steam junction helper, for pipe segments, including the null check.
    /// </summary>
    public static void AssignToSteamPipe(MeshRenderer r, bool useOverlay)
    {
        if (useCameras) return;

        if (null != r)
        {
            if (useOverlay)
            {
                r.sharedMaterial = instance.steamPipeOverlay;
            }
            else
            {
                r.sharedMaterial = instance.steamPipe;
            }
        }
    }

    /// <summary>
    /// Maps a highlight kind to a preview material; Input and Output reuse the access materials,
    /// and any kind not listed falls back to previewTileValid.
    /// </summary>
    public static Material MaterialForHighlightType(HighlightType type)
    {
        switch (type)
        {
            case HighlightType.Glowing:
                return instance.previewTileGlowing;
            case HighlightType.Hydrated:
                return instance.previewTileHydrated;
            case HighlightType.Solid:
                return instance.previewTileSolid;
            case HighlightType.Input:
                return instance.accessIn;
            case HighlightType.Output:
                return instance.accessOut;
            default:
                return instance.previewTileValid;
        }
    }

    /// <summary>
    /// In and Out get their own materials; every other AccessType value, In/Out combined or not,
    /// gets accessInOut.
    /// </summary>
    public static Material MaterialForAccess(AccessType type)
    {
        switch (type)
        {
            case AccessType.In:
                return instance.accessIn;
            case AccessType.Out:
                return instance.accessOut;
            default:
                return instance.accessInOut;
        }

    }

    /// <summary>
    /// Builds a fresh dictionary with one material per physical item type, textured from
    /// IconManager; needs Data.Instance and IconManager ready. If the list repeats an item type,
    /// the later material replaces the earlier entry.
    /// </summary>
    public void LoadPhysicalItemMaterials()
    {
        physicalItemMaterials = new Dictionary<ItemType, Material>(new ItemEqualityComparer());

        foreach(ItemType itemType in Data.Instance.physicalItemTypes)
        {
            Material material = new Material(physicalItemMaterialPrefab);
            material.mainTexture = IconManager.TextureForItem(itemType);
            physicalItemMaterials[itemType] = material;
        }
    }

    /// <summary>
    /// Runs every frame: first the overlay fade updates driven by the menu, then, only while the
    /// game is not paused, the pipe and belt scrolling.
    /// </summary>
    private void Update()
    {
        // Menu time keeps advancing while paused; subtracting 1 wraps the phase, e.g. 0.98 plus
        // 0.05 gives 1.03, then 0.03.
        manaHighlightAnimation += TimeManager.deltaMenuTime;
        if(manaHighlightAnimation > 1)
        {
            manaHighlightAnimation -= 1;
        }

        // Sine of the phase times two pi swings from -1 to 1 once per unit of menu time, e.g.
        // phase 0.25 gives 1.
        float t = Mathf.Sin(manaHighlightAnimation * 2.0f * Mathf.PI);

        // Material properties are written only when the menu value differs from the cached one, so
        // an unchanged fade costs nothing; the caches start at -1 so the first frame applies the
        // menu value unless it is itself -1.
        if(Menu.Instance.manaPlaneAnimation != lastLogicAnimationValue)
        {
            lastLogicAnimationValue = Menu.Instance.manaPlaneAnimation;
            
            Color planeColor = new Color(1, 1, 1, lastLogicAnimationValue);
            manaPipeOverlay.SetFloat("_Alpha", lastLogicAnimationValue);
            manaJunctionOverlay.SetFloat("_Alpha", lastLogicAnimationValue);
			// Lerping from clear scales every channel, alpha included, e.g. at 0.5 a colour (0, 1,
			// 0, 0.8) becomes (0, 0.5, 0, 0.4).
			logicTransparentManaOverlayOn.color = Color.Lerp(Color.clear, ColorManager.logicTransparentOn, lastLogicAnimationValue);
			logicTransparentManaOverlayOff.color = Color.Lerp(Color.clear, ColorManager.logicTransparentOff, lastLogicAnimationValue);
            // Sprite and highlight colours keep white RGB and take the fade as alpha.
            manaOverlaySpriteMaterial.color = planeColor;
            manaLogisticSpriteMaterial.color = planeColor;
            overlayHighlightMaterial.color = planeColor;
        }

        if (Menu.Instance.omniPlaneAnimation != lastOmniAnimationValue)
        {
            lastOmniAnimationValue = Menu.Instance.omniPlaneAnimation;

            omniJunctionOverlay.SetFloat("_Alpha", lastOmniAnimationValue);
            omniPipeOverlay.SetFloat("_Alpha", lastOmniAnimationValue);
            Color planeColor = new Color(1, 1, 1, lastOmniAnimationValue);

			logicTransparentOmniOverlayOn.color = Color.Lerp(Color.clear, ColorManager.logicTransparentOn, lastOmniAnimationValue);
			logicTransparentOmniOverlayOff.color = Color.Lerp(Color.clear, ColorManager.logicTransparentOff, lastOmniAnimationValue);
            omniOverlaySpriteMaterial.color = planeColor;
            omniLogisticSpriteMaterial.color = planeColor;
        }

        // Steam has no logic or sprite overlays here, so only its two overlay materials get the
        // new alpha.
        if (Menu.Instance.steamPlaneAnimation != lastSteamAnimationValue)
        {
            lastSteamAnimationValue = Menu.Instance.steamPlaneAnimation;

            steamJunctionOverlay.SetFloat("_Alpha", lastSteamAnimationValue);
            steamPipeOverlay.SetFloat("_Alpha", lastSteamAnimationValue);
        }

        // Pipe and belt motion follows game time, so it stops while paused.
        if (!TimeManager.isPaused)
        {
            // The modulo keeps the phase in 0 to 1; pipes scroll at twice the AutoMover speed,
            // e.g. speed 0.5 with a 0.1 step adds 0.1.
            manaPipeAnimation = (manaPipeAnimation + (TimeManager.deltaGameTime * AutoMover.ManaPipeSpeed * 2.0f)) % 1.0f;
            omniPipeAnimation = (omniPipeAnimation + (TimeManager.deltaGameTime * AutoMover.OmniPipeSpeed * 2.0f)) % 1.0f;

            manaPipe.SetFloat("_EmissionOffset", manaPipeAnimation);
            manaPipeOverlay.SetFloat("_EmissionOffset", manaPipeAnimation);
            omniPipeOverlay.SetFloat("_EmissionOffset", omniPipeAnimation);
            omniPipe.SetFloat("_EmissionOffset", omniPipeAnimation);

            // A preference of 0 or less freezes the belts at their current offsets; 1 scrolls all
            // three kinds at the same rate, any other positive value gives metal 2x, cloth 1x and
            // magic 4x.
            if (Preferences.BeltAnimationSpeed > 0)
            {
                if (Preferences.BeltAnimationSpeed == 1)
                {
                    // With beltSpeed 1 and a 0.02 step each offset grows by 0.02; at the other
                    // setting metal grows by 0.04, cloth by 0.02 and magic by 0.08.
                    beltOffset = (beltOffset + (TimeManager.deltaGameTime * beltSpeed)) % 1.0f;
                    beltOffsetCloth = (beltOffsetCloth + (TimeManager.deltaGameTime * beltSpeed)) % 1.0f;
                    beltOffsetMagic = (beltOffsetMagic + (TimeManager.deltaGameTime * beltSpeed)) % 1.0f;
                }
                else
                {
                    beltOffset = (beltOffset + (TimeManager.deltaGameTime * beltSpeed * 2.0f)) % 1.0f;
                    beltOffsetCloth = (beltOffsetCloth + (TimeManager.deltaGameTime * beltSpeed * 1.0f)) % 1.0f;
                    beltOffsetMagic = (beltOffsetMagic + (TimeManager.deltaGameTime * beltSpeed * 4.0f)) % 1.0f;
                }

                // Normal and inverted copies get the same offset; the inverted copy's negative V
                // scale turns it into opposite motion on screen.
                beltMaterialInstance.SetTextureOffset("_MainTex", new Vector2(0, beltOffset));
                beltMaterialInstanceInverted.SetTextureOffset("_MainTex", new Vector2(0, beltOffset));

                beltClothMaterialInstance.SetTextureOffset("_MainTex", new Vector2(0, beltOffsetCloth));
                beltClothMaterialInstanceInverted.SetTextureOffset("_MainTex", new Vector2(0, beltOffsetCloth));

                beltMagicMaterialInstance.SetTextureOffset("_MainTex", new Vector2(0, beltOffsetMagic));
                beltMagicMaterialInstanceInverted.SetTextureOffset("_MainTex", new Vector2(0, beltOffsetMagic));
            }
        }
    }

    public void AssignGridPlaneMaterial(MeshRenderer r)
    {
        r.sharedMaterial = gridPlaneMaterialInstance;
    }

    /// <summary>
    /// Sets the grid plane clone's _MainAlpha, so every renderer assigned through
    /// AssignGridPlaneMaterial fades at once.
    /// </summary>
    public void SetGridPlaneMaterialAnimation(float p)
    {
        gridPlaneMaterialInstance.SetFloat("_MainAlpha", p);
    }

    /// <summary>
    /// Standard-shader style opaque setup: source replaces destination, depth write on, all alpha
    /// keywords off, queue 2000.
    /// </summary>
    void SetOpaque(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        materialInstance.SetInt("_ZWrite", 1);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.DisableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.renderQueue = 2000;
    }

    /// <summary>
    /// Classic alpha blending with no depth write and ZTest Always, so the object draws over
    /// everything regardless of depth; the queue is left to the caller.
    /// </summary>
    void SetFadedOverlay(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.EnableKeyword("_ALPHABLEND_ON");
        materialInstance.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.EnableKeyword("USE_ALPHA");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
    }

    /// <summary>
    /// Premultiplied transparency: source added as is, destination scaled by one minus source
    /// alpha, depth tested but not written, queue 3000 so it draws after opaque geometry.
    /// </summary>
    void SetTransparent(Material materialInstance)
    {
        materialInstance.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        materialInstance.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        materialInstance.SetInt("_ZWrite", 0);
        materialInstance.DisableKeyword("_ALPHATEST_ON");
        materialInstance.DisableKeyword("_ALPHABLEND_ON");
        materialInstance.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        materialInstance.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
        materialInstance.SetOverrideTag("RenderType", "Transparent");
        materialInstance.renderQueue = 3000;
    }

    /// <summary>
    /// Destroys the materials created in Awake and LoadPhysicalItemMaterials; the prefab assets are
    /// not touched.
    /// </summary>
    void OnDisable()
    {
        foreach(var pair in physicalItemMaterials)
        {
            Destroy(pair.Value);
        }

        Destroy(manaJunction);
        Destroy(manaJunctionOverlay);
        Destroy(manaPipe);
        Destroy(manaPipeOverlay);

        Destroy(omniJunction);
        Destroy(omniJunctionOverlay);
        Destroy(omniPipe);
        Destroy(omniPipeOverlay);

        Destroy(manaOverlaySpriteMaterial);
        Destroy(omniOverlaySpriteMaterial);
        Destroy(manaLogisticSpriteMaterial);
        Destroy(omniLogisticSpriteMaterial);
        Destroy(overlayHighlightMaterial);

        Destroy(steamJunction);
        Destroy(steamJunctionOverlay);
        Destroy(steamPipe);
        Destroy(steamPipeOverlay);

        Destroy(previewTileGlowing);
        Destroy(previewTileHydrated);

        Destroy(gridPlaneMaterialInstance);

        Destroy(debugBlue);
        Destroy(debugCyan);
        Destroy(debugGreen);
        Destroy(debugGrey);
        Destroy(debugMagenta);
        Destroy(debugRed);
        Destroy(debugWhite);
        Destroy(debugYellow);

        Destroy(beltMaterialInstance);
        Destroy(beltMaterialInstanceInverted);
        Destroy(beltClothMaterialInstance);
        Destroy(beltClothMaterialInstanceInverted);
        Destroy(beltMagicMaterialInstance);
        Destroy(beltMagicMaterialInstanceInverted);

        Destroy(logicTransparentOn);
        Destroy(logicTransparentOff);
        Destroy(logicTransparentManaOverlayOn);
        Destroy(logicTransparentManaOverlayOff);
        Destroy(logicTransparentOmniOverlayOn);
        Destroy(logicTransparentOmniOverlayOff);
        Destroy(areaOfEffectInactive);
        Destroy(areaOfEffectActive);

        Destroy(fadedTerrainMaterial);
    }

    /// <summary>
    /// Last fade values written to the overlay materials; -1 marks "nothing applied yet" for the
    /// change checks in Update.
    /// </summary>
    private float lastLogicAnimationValue = -1;
    private float lastSteamAnimationValue = -1;
    private float lastOmniAnimationValue = -1;
}
