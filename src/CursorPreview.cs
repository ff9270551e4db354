/*
 * Builds and colours the cursor's placement previews and draws its targeting lines and logic-link
 * arcs. UpdatePreview is the entry point: when isBuildPreviewStale or isHighlightStale is set, it
 * reloads the primary preview through the cursor's targeting action, recolours it, rebuilds the
 * additional-structure previews and redraws the pooled arcs, then asks TileHighlightManager to
 * refresh; the agent lines in UpdateDynamicTargetLines are redrawn on every call. Preview prefabs
 * are converted once per StructureType and kept as hidden templates under an inactive parent.
 * Materials built in Awake are shared by every preview through sharedMaterial and destroyed in
 * OnDestroy, so Awake must run before any other method here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class CursorPreview : MonoBehaviour
{
    /// <summary>
    /// Replaced in Start by a fresh instance of PrefabManager's move preview. Only
    /// PositionMovePreview shows it and only HidePreview hides it.
    /// </summary>
    public GameObject movePreview;
    /// <summary>
    /// The one primary preview instance, or null. Every loader goes through ClearBuildPreview
    /// first, so at most one primary preview exists at a time.
    /// </summary>
    public GameObject buildPreview;
    /// <summary>
    /// Awake replaces any inspector value with an empty list. UpdateAdditionalPreviewPrefabs
    /// destroys and refills it, so anything added here lives only until the next rebuild.
    /// </summary>
    public List<GameObject> additionalBuildPreviews;

    public GameObject blockCubePrefab;
    public GameObject blockOutlineHalfPrefab;
    public GameObject lineRendererPrefab;
    public GameObject connectorPrefab;

    public Material previewMaterialPrefab;
    public Texture previewTextureOneWay;
    public Texture previewTextureSwitch;
    public Texture previewTextureLogicGate;
    public Texture previewTextureWaterSensor;
    public Texture previewTexturePlayerToggleSensor;

    /// <summary>
    /// This class only reads it: ShowPreviewPath() draws it only when it holds at least two points,
    /// since a line needs two ends.
    /// </summary>
    public List<GridPos> previewPath;

    public LineRenderer currentTargetLine;
    public LineRenderer itemTargetLine;
    public LineRenderer previewLine;
    public LineRenderer arcLine;

    /// <summary>
    /// Arcs from CreatePooledArc come from here; UpdateStaticTargetLines calls Reset before drawing
    /// a new set.
    /// </summary>
    public DynamicPool<CustomLineRenderer> lineRendererPool;

    Material blockOutlineMaterial;
    /// <summary>
    /// Lazily filled by GetCachedStructurePrefab. The values are templates kept under the inactive
    /// cursorPreviewPrefabParent; callers always Instantiate a copy rather than show the template.
    /// </summary>
    Dictionary<StructureType, GameObject> structurePreviewPrefabs;
    /// <summary>
    /// Filled in Awake with one material per state. Lookups in SetToPreviewMaterial silently do
    /// nothing for a type missing here.
    /// </summary>
    Dictionary<PreviewMaterialType, Material> previewMaterials;

    // Display Material types. Preview materials are also located in TileHighlightManager, and are consistent with the naming
    Material previewLineNormal;
    Material previewLineOverlay;

    // Preview Properties (Scale, etc..)
    const float BuildPreviewScale = 1.0f;
    /// <summary>
    /// Kept inactive so the cached templates parented to it never render.
    /// </summary>
    GameObject cursorPreviewPrefabParent;

    /// <summary>
    /// Set from outside; UpdatePreview reloads the primary preview and clears the flag. Setting it
    /// also forces the highlight rebuild.
    /// </summary>
    public bool isBuildPreviewStale;
    public bool isHighlightStale;

    // intersecting Construct placements will create a second outline
    cakeslice.Outline additionalOutline;

    /// <summary>
    /// Creates the containers and materials that every later method relies on. ValidOverlay and
    /// previewLineOverlay get ZTest Always plus the cursor render queue, so they draw through scene
    /// geometry; the other state materials keep the prefab's depth test.
    /// </summary>
    void Awake()
    {
        cursorPreviewPrefabParent = new GameObject();
        cursorPreviewPrefabParent.name = "Preview Prefabs";
        // Deactivating the parent hides every template later reparented under it, because children
        // of an inactive object are inactive in the hierarchy.
        cursorPreviewPrefabParent.SetActive(false);

        structurePreviewPrefabs = new Dictionary<StructureType, GameObject>(new StructureEqualityComparer());
        lineRendererPool = new DynamicPool<CustomLineRenderer>(lineRendererPrefab, 5, null);
        previewPath = new List<GridPos>();
        additionalBuildPreviews = new List<GameObject>();

        // Start colours only; previewLine and itemTargetLine are recoloured by ShowPreviewPath
        // whenever it draws them.
        currentTargetLine.startColor = Color.white;
        currentTargetLine.endColor = Color.white;

        itemTargetLine.startColor = Color.cyan;
        itemTargetLine.endColor = Color.cyan;

        previewLine.startColor = Color.green;
        previewLine.endColor = Color.green;

        arcLine.startColor = Color.white;
        arcLine.endColor = Color.white;

        previewMaterials = new Dictionary<PreviewMaterialType, Material>(new PreviewTypeComparer());
        Material validMaterial = new Material(previewMaterialPrefab);
        validMaterial.color = ColorManager.previewTransparentGreen;
        previewMaterials[PreviewMaterialType.Valid] = validMaterial;

        Material invalidMaterial = new Material(previewMaterialPrefab);
        invalidMaterial.color = ColorManager.previewTransparentRed;
        previewMaterials[PreviewMaterialType.Invalid] = invalidMaterial;

        Material neutralMaterial = new Material(previewMaterialPrefab);
        neutralMaterial.color = ColorManager.previewTransparentWhite;
        previewMaterials[PreviewMaterialType.Neutral] = neutralMaterial;

        Material wateredMaterial = new Material(previewMaterialPrefab);
        wateredMaterial.color = ColorManager.waterColor;
        previewMaterials[PreviewMaterialType.Watered] = wateredMaterial;

        Material validOverlay = new Material(previewMaterialPrefab);
        validOverlay.color = ColorManager.previewTransparentGreen;
        validOverlay.renderQueue = MaterialManager.RenderQueueCursorPreview;
        validOverlay.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        previewMaterials[PreviewMaterialType.ValidOverlay] = validOverlay;

        // Both line materials are copies of previewLine's original shared material, so swapping
        // previewLine.sharedMaterial in ShowStructureDragLine never edits the asset it started
        // with. Queue 3000 is Unity's Transparent queue.
        previewLineNormal = new Material(previewLine.sharedMaterial);
        previewLineNormal.name = "Preview Line Normal";
        previewLineNormal.SetOverrideTag("RenderType", "Transparent");
        previewLineNormal.renderQueue = 3000;

        previewLineOverlay = new Material(previewLine.sharedMaterial);
        previewLineOverlay.renderQueue = MaterialManager.RenderQueueCursorPreview;
        previewLineOverlay.name = "Preview Line Overlay";
        previewLineOverlay.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
    }
    /// <summary>
    /// Runs after all Awake calls in the scene, so PrefabManager.Instance is already available when
    /// the move preview is instantiated.
    /// </summary>
    void Start()
    {
        blockOutlineMaterial = new Material(previewMaterialPrefab);
        blockOutlineMaterial.color = ColorManager.previewTransparentWhite;

        movePreview = GameObject.Instantiate<GameObject>(PrefabManager.Instance.movePreviewPrefab);
        movePreview.SetActive(false);
        movePreview.name = "Move Preview";
    }

    /// <summary>
    /// The order matters: the primary preview is loaded before UpdatePreviewPrefabDisplay, which
    /// positions and colours it. Both flags are cleared only after the rebuild, so a stale preview
    /// is never coloured for a state it was not built for.
    /// </summary>
    public void UpdatePreview()
    {
        if (isHighlightStale || isBuildPreviewStale)
        {
            if (isBuildPreviewStale)
            {
                LoadCurrentPreviewPrefab();
                isBuildPreviewStale = false;
            }

            UpdatePreviewPrefabDisplay();
            UpdateAdditionalPreviewPrefabs();

            UpdateStaticTargetLines();
            TileHighlightManager.Instance.UpdateCursorHighlights();

            isHighlightStale = false;
        }

        // Runs every call because agent paths and arcs follow the cursor even when nothing is
        // marked stale.
        UpdateDynamicTargetLines();
    }

    CustomCursor cursor { get { return CustomCursor.Instance; } }

    /// <summary>
    /// For the three connector types, a position whose y is below GridPos.minOverlayLayer gets the
    /// plain connectorPrefab, which is instantiated unconverted. At or above that layer, and for
    /// every other type, it gets the converted, cached structure template.
    /// </summary>
    public GameObject PrefabForAdditionalStructure(AdditionalStructure s)
    {
        switch (s.structureType)
        {
            case StructureType.ManaConsumer:
            case StructureType.SteamConnector:
            case StructureType.OmniConnector:
                if (GridPos.minOverlayLayer <= s.position.y)
                {
                    return GetCachedStructurePrefab(s.structureType);
                }
                else
                {
                    return connectorPrefab;
                }
            default:
                return GetCachedStructurePrefab(s.structureType);
        }
    }
    
    /// <summary>
    /// Destroys every previous additional preview, then clones one per additional structure of the
    /// primary action. Each clone is configured by its AdditionalStructure and coloured: valid ones
    /// get ValidOverlay in overlay state and Valid otherwise, and invalid ones get Invalid. Socket
    /// previews for pipe tools are appended to the same list, so the next rebuild destroys them
    /// too.
    /// </summary>
    public void UpdateAdditionalPreviewPrefabs()
    {
        for (int i = 0; i < additionalBuildPreviews.Count; i++)
        {
            // Destroy is deferred to the end of the frame, so the old objects still exist until
            // then, but the list is cleared right away.
            Destroy(additionalBuildPreviews[i]);
        }

        additionalBuildPreviews.Clear();

        for (int i = 0; i < cursor.primaryAction.additionalStructures.Count; i++)
        {
            var addStructure = cursor.primaryAction.additionalStructures[i];
            GameObject sourcePrefab = PrefabForAdditionalStructure(addStructure);
            GameObject addPreview = GameObject.Instantiate<GameObject>(sourcePrefab);
            addStructure.ConfigurePreview(addPreview);
            addPreview.name = "Additional Preview Render " + i + ":" + addStructure.structureType;
            additionalBuildPreviews.Add(addPreview);

            if (addStructure.isValid)
            {
                if (Menu.Instance.IsInOverlayState())
                {
                    SetToPreviewMaterial(addPreview, PreviewMaterialType.ValidOverlay);
                }
                else
                {
                    SetToPreviewMaterial(addPreview, PreviewMaterialType.Valid);
                }
            }
            else
            {
                SetToPreviewMaterial(addPreview, PreviewMaterialType.Invalid);
            }
        }

        // A pipe tool and its connector tool both preview the connector sockets. The three checks
        // are separate ifs, but each tool type matches at most one of them.
        if (cursor.cursorStructureType == StructureType.OmniPipe || cursor.cursorStructureType == StructureType.OmniConnector)
        {
            PreviewOverlayConnections(StructureType.OmniConnector);
        }
        if (cursor.cursorStructureType == StructureType.ManaPipe || cursor.cursorStructureType == StructureType.ManaConsumer)
        {
            PreviewOverlayConnections(StructureType.ManaConsumer);
        }
        if (cursor.cursorStructureType == StructureType.SteamPipe || cursor.cursorStructureType == StructureType.SteamConnector)
        {
            PreviewOverlayConnections(StructureType.SteamConnector);
        }
    }

    /// <summary>
    /// For each registered structure of the given type that sits on the overlay layer, shows a
    /// connector preview at the terrain block in the same x/z column. That column is skipped when
    /// its terrain block already holds an overlay structure of the same type. A null set means no
    /// structures of that type are registered, and nothing is shown.
    /// </summary>
    void PreviewOverlayConnections(StructureType type)
    {
        HashSet<Structure> sockets = BuildingManager.Instance.structures.GetList(type);
        if (sockets != null)
        {
            foreach (Structure structure in sockets)
            {
                if (structure.block.isOverlay)
                {
                    GridPos terrainPos = BlockManager.Instance.GetTerrainPos(structure.block.Position.x, structure.block.Position.z);
                    Block terrainBlock = BlockManager.Instance.GetBlock(terrainPos);

                    if (null != terrainBlock && null != terrainBlock.overlayStructure && terrainBlock.overlayStructure.type == type)
                    {
                        continue;
                    }

                    GameObject neighborConnectorPrefab = Instantiate<GameObject>(GetCachedStructurePrefab(type));
                    neighborConnectorPrefab.name = "Additional Preview Render " + type;
                    neighborConnectorPrefab.transform.position = terrainPos.WorldVector;
                    neighborConnectorPrefab.transform.rotation = Quaternion.identity;
                    additionalBuildPreviews.Add(neighborConnectorPrefab);
                    SetToPreviewMaterial(neighborConnectorPrefab, PreviewMaterialType.Valid);
                }
            }
        }
    }

    /// <summary>
    /// On the first request for a type, converts Structure.PreviewPrefab through
    /// ConvertedPreviewPrefab, parks the result under the hidden parent and caches it. Every later
    /// request returns that same template object.
    /// </summary>
    GameObject GetCachedStructurePrefab(StructureType type)
    {
        GameObject preloadedPrefab;
        if (structurePreviewPrefabs.TryGetValue(type, out preloadedPrefab))
        {
            return preloadedPrefab;
        }
        GameObject prefab = Structure.PreviewPrefab(type);
        preloadedPrefab = ConvertedPreviewPrefab(prefab);
        preloadedPrefab.transform.SetParent(cursorPreviewPrefabParent.transform);
        structurePreviewPrefabs[type] = preloadedPrefab;

        return preloadedPrefab;
    }

    /// <summary>
    /// Nulling the field matters because Destroy is deferred; without it, code in the same frame
    /// could still position the dying object.
    /// </summary>
    void ClearBuildPreview()
    {
        if (null != buildPreview)
        {
            Destroy(buildPreview);
            buildPreview = null;
        }
    }

    void LoadCurrentPreviewPrefab()
    {
        ClearBuildPreview();
        // The targeting action loads its own preview after the old one is gone, so it starts with
        // buildPreview null.
        cursor.TargetingAction().LoadPreview();
    }

    // called when dragging manual paths
    public void LoadManualPathPrefab(StructureType structureType, AutoPathType pathType, int pathDir)
    {
        LoadPrimaryPreview(PrefabManager.SubPathPrefab(structureType, pathType));
        // ConvertedPreviewPrefab returns null for a null prefab, leaving no preview to rotate.
        if (null != buildPreview)
        {
            // so the 0 dir is consistent after splitting the prefab across 3 axes
            buildPreview.transform.rotation = GridData.RotationForDir(cursor.derivedPlacementDir);
        }
    }

    /// <summary>
    /// Returns null for direction-agnostic types, which makes LoadPrimaryStructurePreview hide the
    /// icon. Any type not listed falls back to the one-way texture.
    /// </summary>
    Texture PreviewTextureForOverlay(StructureType t)
    {
        if (Structure.IsDirectionAgnostic(t))
        {
            return null;
        }

        switch (t)
        {
            case StructureType.LogicGate:
                return previewTextureLogicGate;
            case StructureType.AgentTrigger:
                return previewTextureSwitch;
            case StructureType.PlayerToggleSensor:
                return previewTexturePlayerToggleSensor;
            case StructureType.WaterSensor:
                return previewTextureWaterSensor;
            default:
                return previewTextureOneWay;
        }
    }

    // LoadXPreview() methods..
    public void LoadBuildingPreview(BuildingType buildingType)
    {
        // A footprintOverride of 0 is treated as 2. The facing tile sits at local z = footprint +
        // 0.25, for example 3 gives 3.25 and the default gives 2.25, and at y 0.5. Parenting it to
        // buildPreview makes it rotate with the preview and be destroyed along with it.
        LoadPrimaryPreview(Building.PrefabForBuilding(buildingType));

        int footprintOverride = Data.GetBuildingDef(buildingType).footprintOverride;
        if (footprintOverride == 0)
        {
            footprintOverride = 2;
        }

        float forwardOffset = footprintOverride + 0.25f; // not sure why it seems to need spacing here, but not when teh preview is a cube
        PreviewTile tile = TileHighlightManager.Instance.GetPreviewTileUnpooled();
        tile.transform.SetParent(buildPreview.transform);
        tile.transform.localPosition = new Vector3(0, 0.5f, forwardOffset);
        tile.LoadFacingDirection();
    }

    /// <summary>
    /// Types that use the block cursor get a half block outline whose icon shows the overlay
    /// texture. All other types get a copy of the cached converted structure template.
    /// </summary>
    public void LoadPrimaryStructurePreview(StructureType structureType)
    {
        ClearBuildPreview();

        if (Structure.UseBlockCursorForPreview(structureType))
        {
            buildPreview = Instantiate(blockOutlineHalfPrefab, Vector3.zero, Quaternion.identity);
            BlockOutline outline = buildPreview.GetComponent<BlockOutline>();

            if (null != outline)
            {
                Texture t = PreviewTextureForOverlay(structureType);
                if (null != t)
                {
                    outline.iconRenderer.enabled = true;
                    // Reading renderer.material makes a per-renderer material copy, so the texture
                    // change does not touch other outlines. SetToPreviewMaterial skips this
                    // renderer, so the icon keeps its texture when the preview is recoloured.
                    outline.iconRenderer.material.mainTexture = t;
                }
                else
                {
                    outline.iconRenderer.enabled = false;
                }
            }
        }
        else
        {
            buildPreview = Instantiate(GetCachedStructurePrefab(structureType));
        }
    }

    // because you can exceeed buttons, we need a way to set the preview prefab not only by Type
    public void LoadPrimaryPreview(GameObject prefab)
    {
        // Takes any prefab, converted but not cached, for cases where a StructureType alone does
        // not identify the preview.
        ClearBuildPreview();
        buildPreview = ConvertedPreviewPrefab(prefab);
    }

    /// <summary>
    /// Clones only the subtree rooted at the first RenderRoot found, placed at the origin with no
    /// rotation. Prefabs without a RenderRoot are cloned whole, and a null prefab yields null.
    /// </summary>
    GameObject ConvertedPreviewPrefab(GameObject sourcePrefab)
    {
        if (null == sourcePrefab)
        {
            return null;
        }

        RenderRoot renderRoot = sourcePrefab.GetComponentInChildren<RenderRoot>();

        if (null != renderRoot)
        {
            GameObject previewInstance = GameObject.Instantiate<GameObject>(renderRoot.gameObject, Vector3.zero, Quaternion.identity);

            // With excludeSelf, the RenderRoot object's children are moved under a new empty
            // object at the same position, and the copied root is destroyed. The returned object
            // therefore carries none of the root's own components.
            if (renderRoot.excludeSelf)
            {
                // create a parent node for the new instance
                GameObject newParent = new GameObject();
                newParent.transform.position = previewInstance.transform.position;

                // put all its children in its new parent
                List<Transform> children = new List<Transform>();
                foreach (Transform child in previewInstance.transform)
                {
                    children.Add(child);
                }
                foreach (Transform child in children)
                {
                    child.SetParent(newParent.transform);
                }

                // destroy the previewInstance we made
                GameObject.Destroy(previewInstance);

                // and return it's parent
                return newParent;
            }

            return previewInstance;
        }
        return GameObject.Instantiate<GameObject>(sourcePrefab, Vector3.zero, Quaternion.identity);
    }


    /// <summary>
    /// Sets every MeshRenderer under root to the state's shared material. It skips the BlockOutline
    /// icon renderer, which is looked up only on root itself, and any renderer on a PreviewTile
    /// object, so those keep their own looks.
    /// </summary>
    void SetToPreviewMaterial(GameObject root, PreviewMaterialType type)
    {
        Material material;
        if (previewMaterials.TryGetValue(type, out material))
        {
            BlockOutline outline = root.GetComponent<BlockOutline>();

            MeshRenderer[] renderers = root.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer r in renderers)
            {
                if (null != outline && null != outline.iconRenderer && r == outline.iconRenderer)
                {
                    continue;
                }
                if (null != r.gameObject.GetComponent<PreviewTile>())
                {
                    continue;
                }
                r.sharedMaterial = material;
            }
        }
    }


    /// <summary>
    /// Called at the start of every display update. Nothing stays visible unless the targeting
    /// action positions it again.
    /// </summary>
    void HidePreview()
    {
        if (null != buildPreview)
        {
            buildPreview.SetActive(false);
        }

        movePreview.SetActive(false);
    }

    public void PositionMovePreview()
    {
        movePreview.SetActive(true);
        movePreview.transform.position = BlockManager.CreateVectorForPos(cursor.highlightedActionPos, OffsetType.None);
        movePreview.transform.rotation = GridData.RotationForDir(cursor.derivedPlacementDir);
    }

    /// <summary>
    /// Activates the preview and places it on the highlighted action position with the given
    /// offset, turned to the cursor's placement direction.
    /// </summary>
    public void PositionBuildPreview(OffsetType offsetType)
    {
        if (null != buildPreview)
        {
            buildPreview.SetActive(true);
            buildPreview.transform.position = BlockManager.CreateVectorForPos(cursor.highlightedActionPos, offsetType);
            buildPreview.transform.rotation = GridData.RotationForDir(cursor.derivedPlacementDir);
        }
    }

    /// <summary>
    /// The preview is hidden first, so both early returns leave it hidden. While the structure is
    /// being dragged to pick a direction (any drag state other than None or Origin), only the drag
    /// line shows.
    /// </summary>
    void UpdatePreviewPrefabDisplay()
    {
        HidePreview();
        var action = cursor.TargetingAction();
        if (SelectionResult.Invalid == cursor.primarySelectionResult)
        {
            return; // primary invalid
        }

        if (StructureDragDirection.None != cursor.structureDragDirection && StructureDragDirection.Origin != cursor.structureDragDirection)
        {
            return; // dragging structure to define placement direction
        }

        action.UpdatePreviewDisplay();
        UpdatePreviewColorFromValidity();
        
        return;
    }

    /// <summary>
    /// Checks run in priority order: overlay state, then water adjacency, then Build or Move tool
    /// (both Valid), then Neutral for other tools. For example, a valid placement next to water
    /// while an overlay is open still gets ValidOverlay, and any non-valid result gets Invalid.
    /// </summary>
    void UpdatePreviewColorFromValidity()
    {
        if (null == buildPreview)
        {
            return;
        }

        if (cursor.primarySelectionResult == SelectionResult.Valid)
        {
            if (Menu.Instance.IsInOverlayState())
            {
                SetToPreviewMaterial(buildPreview, PreviewMaterialType.ValidOverlay);
            }
             else if (cursor.isBuildPlacementWaterAdjacent)
            {
                SetToPreviewMaterial(buildPreview, PreviewMaterialType.Watered);
            }
            else if (CursorTool.Build == cursor.cursorTool)
            {
                SetToPreviewMaterial(buildPreview, PreviewMaterialType.Valid);
            }
            else if (CursorTool.Move == cursor.cursorTool)
            {
                SetToPreviewMaterial(buildPreview, PreviewMaterialType.Valid);
            }
            else
            {
                SetToPreviewMaterial(buildPreview, PreviewMaterialType.Neutral);
            }
        }
        else
        {
            SetToPreviewMaterial(buildPreview, PreviewMaterialType.Invalid);
        }
    }

    /// <summary>
    /// Draws previewPath green when the primary selection is valid and red otherwise. In any
    /// overlay it uses the always-on-top line material.
    /// </summary>
    void ShowStructureDragLine()
    {
        previewLine.enabled = true;

        if (SelectionResult.Valid == cursor.primarySelectionResult)
        {
            ShowPreviewPath(previewLine, Color.green);
        }
        else
        {
            ShowPreviewPath(previewLine, Color.red);
        }

        if (Menu.Instance.OverlayState() != StructureOverlayLayer.None)
        {
            previewLine.sharedMaterial = previewLineOverlay;
        }
        else
        {
            previewLine.sharedMaterial = previewLineNormal;
        }
    }

    /// <summary>
    /// Starts by hiding the drag line and resetting the arc pool, so the arcs from the last rebuild
    /// do not pile up. During any structure drag it draws only the drag line and returns before any
    /// logic arcs are drawn.
    /// </summary>
    void UpdateStaticTargetLines()
    {
        previewLine.enabled = false;
        lineRendererPool.Reset();

        LogicStructure highlightedLogic = cursor.highlightedTarget.GetLogicStructure();

        if (StructureDragDirection.None != cursor.structureDragDirection)
        {
            ShowStructureDragLine();
            return;
        }
        else if (cursor.displayedPreviewType == PreviewType.SelectSensorOffset)
        {
            foreach (WorldEntity entity in cursor.selectedWorldEntities.worldEntities)
            {
                if (entity is LogicStructure)
                {
                    CreatePooledArc(entity.transform.position, cursor.highlightedTarget.WorldVector(), ColorManager.sensorOffsetColor, ColorManager.sensorOffsetColor);
                }
            }
        }
        else if (cursor.displayedPreviewType == PreviewType.AddLogicLink)
        {
            // Link arcs are previewed only when the action accepts the target and the highlighted
            // target really is a logic structure.
            if (SelectionResult.Valid == cursor.TargetingAction().selectionResult && null != highlightedLogic)
            {
                foreach (WorldEntity entity in cursor.selectedWorldEntities.worldEntities)
                {
                    if (entity is LogicStructure)
                    {
                        CreatePooledArc(entity.ArrowTargetPosition(), cursor.highlightedTarget.ArrowTargetPosition(), ColorManager.logicCreateColor, ColorManager.logicCreateColor);
                    }
                }
            }
        }
        else if (cursor.displayedPreviewType == PreviewType.RemoveLogicLink && SelectionResult.Valid == cursor.TargetingAction().selectionResult && null != highlightedLogic)
        {
            foreach (WorldEntity entity in cursor.selectedWorldEntities.worldEntities)
            {
                if (entity is LogicStructure)
                {
                    CreatePooledArc(entity.ArrowTargetPosition(), cursor.highlightedTarget.ArrowTargetPosition(), ColorManager.logicDestroyColor, ColorManager.logicDestroyColor);
                }
            }
        }

        // Existing links are drawn for every selected logic structure and for the highlighted one.
        // Because ShowLogicLinksExceptSelected skips links whose other end is selected, a link
        // between two selected structures is not drawn, and a link from a selected structure to
        // the highlighted one is drawn once, from the selected side.
        foreach (WorldEntity entity in cursor.selectedWorldEntities.worldEntities)
        {
            if (entity is LogicStructure)
            {
                ShowLogicLinksExceptSelected((LogicStructure)entity);
            }
        }
        if (null != highlightedLogic)
        {
            ShowLogicLinksExceptSelected(highlightedLogic);
        }
    }

    /// <summary>
    /// The three lines are switched off every call and itemTargetLine goes back to cyan, so only
    /// what the current agent drag state and preview type ask for is shown this frame.
    /// </summary>
    void UpdateDynamicTargetLines()
    {
        itemTargetLine.enabled = false;
        currentTargetLine.enabled = false;
        arcLine.enabled = false;
        itemTargetLine.startColor = Color.cyan;
        itemTargetLine.endColor = Color.cyan;

        if (cursor.IsAgentSelected())
        {
            if (TargetDragDirection.TargetingOther == cursor.targetDragDirection)
            {
                ShowPreviewPath();
                // The arc runs from the selected entities' average arrow position to the behaviour
                // start target.
                SetLineArc(arcLine, cursor.selectedWorldEntities.AverageEntityArrowPosition(), cursor.behaviorStartTarget.ArrowTargetPosition());
            }
            else if (TargetDragDirection.TargetingOrigin == cursor.targetDragDirection)
            {
                SetLineArc(arcLine, cursor.selectedWorldEntities.AverageEntityArrowPosition(), cursor.behaviorStartTarget.ArrowTargetPosition());
            }
            else
            {
                if (PreviewType.ItemPickup == cursor.displayedPreviewType || PreviewType.Move == cursor.displayedPreviewType || PreviewType.Harvest == cursor.displayedPreviewType)
                {
                    ShowPreviewPath();
                }
                else if (PreviewType.ItemDropoff == cursor.displayedPreviewType)
                {
                    ShowPreviewPath();
                    SetLineArc(arcLine, cursor.selectedWorldEntities.AverageEntityArrowPosition(), cursor.highlightedTarget.ArrowTargetPosition());
                }
                else if (PreviewType.Supply == cursor.displayedPreviewType)
                {
                    if (previewPath.Count >= 2)
                    {
                        ShowPreviewPath(itemTargetLine, Color.white);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Arcs always run from parent to child, coloured from logicStartColor to logicEndColor. A
    /// sensor with a non-zero offset also gets an arc to its block position plus that offset. That
    /// arc is at half strength while an offset is being chosen; scaling a Color by 0.5 also halves
    /// its alpha.
    /// </summary>
    void ShowLogicLinksExceptSelected(LogicStructure structure)
    {
        // dont forget to set the array bools on isSelect for any new types we draw here
        if (null != structure.linkedStructures)
        {
            for (int i = 0; i < structure.linkedStructures.Count; i++)
            {
                LogicStructure linkedStructure = structure.linkedStructures[i];
                if (!linkedStructure.isSelected)
                {
                    CreatePooledArc(structure.ArrowTargetPosition(), linkedStructure.ArrowTargetPosition(), ColorManager.logicStartColor, ColorManager.logicEndColor);
                }
            }
        }
        if (null != structure.parentLinks)
        {
            for (int i = 0; i < structure.parentLinks.Count; i++)
            {
                LogicStructure parent = structure.parentLinks[i];
                if (!parent.isSelected)
                {
                    CreatePooledArc(parent.ArrowTargetPosition(), structure.ArrowTargetPosition(), ColorManager.logicStartColor, ColorManager.logicEndColor);
                }
            }
        }
        if (structure is SensorStructure)
        {
            SensorStructure sensor = (SensorStructure)structure;
            if (!sensor.sensorOffset.Matches(GridPos.Zero))
            {
                Color sensorOffsetColor;
                if (cursor.displayedPreviewType == PreviewType.SelectSensorOffset)
                {
                    sensorOffsetColor = ColorManager.sensorOffsetColor * 0.5f;
                }
                else
                {
                    sensorOffsetColor = ColorManager.sensorOffsetColor;
                }
                Vector3 start = sensor.ArrowTargetPosition();
                GridPos sensorEndGrid = sensor.block.Position;
                sensorEndGrid = sensorEndGrid.Offset(sensor.sensorOffset);
                CreatePooledArc(start, sensorEndGrid.WorldVector, sensorOffsetColor, sensorOffsetColor);
            }
        }
    }

    /// <summary>
    /// Null nodes are skipped, so the drawn line can have fewer points than the list.
    /// </summary>
    void ShowPreviewPath(LineRenderer line, List<NavData> nodes, Color c)
    {
        List<GridPos> positions = new List<GridPos>();
        for (int i = 0; i < nodes.Count; i++)
        {
            if (null != nodes[i])
            {
                positions.Add(nodes[i].position);
            }
        }

        ShowPreviewPath(line, positions, c);
    }

    void ShowPreviewPath(LineRenderer line, Color c)
    {
        ShowPreviewPath(line, previewPath, c);
    }

    /// <summary>
    /// Each point is lifted 0.5 above its grid position's world vector. An empty list still enables
    /// the line, with zero points.
    /// </summary>
    void ShowPreviewPath(LineRenderer line, List<GridPos> positions, Color c)
    {
        line.enabled = true;
        line.positionCount = positions.Count;
        line.startWidth = 0.6f;
        line.endWidth = 0.6f;
        line.startColor = c;
        line.endColor = c;
        Vector3 yOffset = new Vector3(0, 0.5f, 0);

        for (int i = 0; i < positions.Count; i++)
        {
            line.SetPosition(i, positions[i].WorldVector + yOffset);
        }
    }

    /// <summary>
    /// The arc goes from the highlighted target to the suggested target, fading from cyan to white,
    /// and is hidden when no target is assigned.
    /// </summary>
    void ShowSupplyPreview()
    {
        if (!TargetData.IsAssigned(cursor.suggestedTarget))
        {
            itemTargetLine.enabled = false;
        }
        else
        {
            SetLineArc(itemTargetLine, cursor.highlightedTarget.ArrowTargetPosition(), cursor.suggestedTarget.GetWorldVector());
            itemTargetLine.startColor = Color.cyan;
            itemTargetLine.endColor = Color.white;
        }
    }

    void ShowPreviewPath()
    {
        if (previewPath.Count >= 2)
        {
            ShowPreviewPath(itemTargetLine, Color.white);
        }
    }

    void SetLineArc(LineRenderer r, Structure start, Structure end)
    {
        SetLineArc(r, start.ArrowTargetPosition(), end.ArrowTargetPosition());
    }

    /// <summary>
    /// Samples 20 points with t from 0 to 1 inclusive (t = i / 19) along the straight line and
    /// raises each by sin(pi t) * 3. The ends get no lift, and the highest samples, at t = 9/19 and
    /// 10/19, reach about 2.99. The width tapers from 0.5 to 0.1, so the thin end marks the target.
    /// </summary>
    public void CreatePooledArc(Vector3 start, Vector3 end, Color startColor, Color endColor)
    {
        CustomLineRenderer pooledLine = lineRendererPool.PooledObject();
        
        int numSegments = 20;
        pooledLine.lineRenderer.positionCount = numSegments;
        pooledLine.lineRenderer.startColor = startColor;
        pooledLine.lineRenderer.endColor = endColor;
        pooledLine.lineRenderer.startWidth = 0.5f;
        pooledLine.lineRenderer.endWidth = 0.1f;
        pooledLine.lineRenderer.numCapVertices = 5;

        for (int i = 0; i < numSegments; i++)
        {
            float t = (float)i / (numSegments - 1f);
            Vector3 pos = Vector3.Lerp(start, end, t);
            float arcHeight = Mathf.Sin(t * Mathf.PI) * 3f;
            pooledLine.lineRenderer.SetPosition(i, pos + new Vector3(0, arcHeight, 0));
        }
    }
    /// <summary>
    /// Same arc with 25 points, so i = 12 gives t = 0.5 and an exact peak of 3. It sets no colours,
    /// leaving the line's current ones.
    /// </summary>
    void SetLineArc(LineRenderer r, Vector3 start, Vector3 end)
    {
        r.enabled = true;
        int numSegments = 25;
        r.positionCount = numSegments;

        for (int i = 0; i < numSegments; i++)
        {
            float t = (float)i / (numSegments - 1f);
            Vector3 pos = Vector3.Lerp(start, end, t);
            float arcHeight = Mathf.Sin(t * Mathf.PI) * 3f;
            r.SetPosition(i, pos + new Vector3(0, arcHeight, 0));
        }
    }

    public string LabelForPreviewType()
    {
        return CustomCursor.Instance.displayedPreviewType.ToString();
    }


    /// <summary>
    /// Materials made with new Material are not freed with this component, so the state materials
    /// and both line materials are destroyed here.
    /// </summary>
    void OnDestroy()
    {
        foreach (KeyValuePair<PreviewMaterialType, Material> kvp in previewMaterials) {
            Destroy(kvp.Value);
        }

        Destroy(previewLineNormal);
        Destroy(previewLineOverlay);
    }
}
