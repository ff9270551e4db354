/*
 * Draws the short-lived visual feedback around the cursor: pooled preview tiles, area-of-effect
 * cubes and spheres, and outline highlights on world entities. Each call to UpdateCursorHighlights
 * first returns the per-frame pools and strips the outlines from the last frame. It then lets the
 * cursor's primary action call back into the Draw methods to fill them again. A static layer, held
 * in tilePoolStatic and areaOfEffectCubePoolStatic, is rebuilt only when areStaticHighlightsStale
 * is set: the action flags positions and buildings through the StaticFlag methods, and those are
 * then drawn. Overlay plane tiles are created outside any pool and are destroyed all at once
 * whenever the overlay layer is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileHighlightManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so Instance is null until then; if several instances wake, the last one
    /// is returned.
    /// </summary>
    static TileHighlightManager _instance;
    public static TileHighlightManager Instance { get { return _instance; } }

    /// <summary>
    /// Positions flagged by the static pass. They are drawn into tilePoolStatic and are also read
    /// by DrawPreviewTiles, which makes overlapping tiles glow or skips them.
    /// </summary>
    public HashSet<GridPos> staticFlaggedPositions;
    /// <summary>
    /// Kept apart from tilePool because ClearBuildPreviews resets only tilePool, so static tiles
    /// stay up until the next stale rebuild.
    /// </summary>
    public DynamicPool<PreviewTile> tilePoolStatic;
    public DynamicPool<PreviewTile> tilePool;
    public DynamicPool<PreviewLine> lineRendererPool;
    public DynamicPool<AreaOfEffect> areaOfEffectSpherePool;
    public DynamicPool<AreaOfEffect> areaOfEffectCubePool;
    public DynamicPool<AreaOfEffect> areaOfEffectCubePoolStatic;
    /// <summary>
    /// Tiles created by GetPreviewTileUnpooled. This list is the only handle used to destroy them
    /// later, in CreateOverlayPlaneHighlights.
    /// </summary>
    List<PreviewTile> manaPlaneHighlights;
    /// <summary>
    /// Entities whose secondaryHighlightType has been set since the last clear; ClearBuildPreviews
    /// walks this set to reset each one to None.
    /// </summary>
    public HashSet<WorldEntity> secondaryHighlights;
    /// <summary>
    /// Nothing in this class adds to it; HighlightValidDropoffTargets only reads it.
    /// </summary>
    public HashSet<GridPos> validDropoffTargets;
    /// <summary>
    /// Scratch set, cleared before each use, that merges overlapping market influence networks so
    /// each position is drawn once.
    /// </summary>
    HashSet<GridPos> tempPosSet;
    HashSet<GridPos> tempPosSet2;
    /// <summary>
    /// Buildings flagged by the static pass; DrawStaticAreaOfEffectForFlaggedBuildings draws their
    /// areas and water links.
    /// </summary>
    HashSet<Building> staticFlaggedBuildings;
    /// <summary>
    /// When true, the next UpdateCursorHighlights rebuilds the static layer, then sets this back to
    /// false.
    /// </summary>
    public bool areStaticHighlightsStale;

    /// <summary>
    /// Looked up on every access rather than cached, so it follows whatever CustomCursor.Instance
    /// currently holds.
    /// </summary>
    private CustomCursor cursor { get { return CustomCursor.Instance; } }
    private GameManager gm { get { return GameManager.Instance; } }

    /// <summary>
    /// Creates every pool and collection the other methods use, so it has to run before any of
    /// them; PrefabManager.Instance must already be set. Every pool parents its objects under this
    /// transform.
    /// </summary>
    void Awake()
    {
        _instance = this;
        staticFlaggedPositions = new HashSet<GridPos>();
        tilePool = new DynamicPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 20, transform);
        tilePoolStatic = new DynamicPool<PreviewTile>(PrefabManager.Instance.buildTerrainPreview, 20, transform);
        lineRendererPool = new DynamicPool<PreviewLine>(PrefabManager.Instance.previewLinePrefab, 1, transform);
        areaOfEffectSpherePool = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectPrefab, 1, transform);
        areaOfEffectCubePool = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectCubePrefab, 1, transform);
        areaOfEffectCubePoolStatic = new DynamicPool<AreaOfEffect>(PrefabManager.Instance.areaOfEffectCubePrefab, 1, transform);
        manaPlaneHighlights = new List<PreviewTile>();
        secondaryHighlights = new HashSet<WorldEntity>();
        validDropoffTargets = new HashSet<GridPos>();
        tempPosSet = new HashSet<GridPos>();
        tempPosSet2 = new HashSet<GridPos>();
        staticFlaggedBuildings = new HashSet<Building>();
    }
    /// <summary>
    /// Per-frame entry point. The order matters: the static layer is rebuilt first and
    /// ClearBuildPreviews does not touch it. Next the per-frame pools are cleared, and only then do
    /// DisplayPreviewLinks and the action's DrawActionHighlights draw into them. Anything drawn
    /// into tilePool or the non-static effect pools before this call is discarded.
    /// </summary>
    public void UpdateCursorHighlights()
    {
        if (areStaticHighlightsStale)
        {
            // The static pools are reset only here, so static tiles persist across frames until
            // the next stale rebuild.
            tilePoolStatic.Reset();
            areaOfEffectCubePoolStatic.Reset();
            CalcStaticFlaggedPositions();
            DrawStaticAreaOfEffectForFlaggedBuildings();
            // Static tiles are raised 0.1 units so they sit apart from per-frame tiles, which use
            // other offsets.
            DrawStaticHighlightForFlaggedPositions(HighlightType.Default, 0.1f);
        }

        // Must come before any per-frame drawing below. It resets tilePool, the line pool and the
        // non-static effect pools, and strips every outline applied last frame.
        ClearBuildPreviews();
        if (cursor.primaryAction != null)
        {
            DisplayPreviewLinks();
        }

        // Action highlights need both an assigned target and an action. With no action, only
        // selected ranges and ancillary outlines are drawn.
        if (cursor.highlightedTarget.isAssigned && cursor.primaryAction != null)
        {
            cursor.primaryAction.DrawActionHighlights(this);
        }
        // The flag is cleared after DrawActionHighlights, so setting it to true during that call
        // has no effect on the next frame.
        areStaticHighlightsStale = false;

        // Display selected entities' ranges
        foreach(WorldEntity we in cursor.selectedWorldEntities.worldEntities)
        {
            // Only buildings with a positive area-of-effect radius show a range. They use the
            // active material and the non-static cube pool, so they disappear at the next
            // ClearBuildPreviews.
            if(we is Building)
            {
                Building building = (Building)we;
                if(Building.AreaOfEffectRadius(building.type) > 0)
                {
                    DrawAreaOfEffect(building.type, building.block.Position, true, false);
                }
            }
        }

        // This runs whether or not an action exists. When one does, DisplayPreviewLinks has
        // already applied the same type, and repeating it only overwrites the type on an entity
        // already in the set.
        foreach (WorldEntity ancillary in cursor.ancillaryHighlightedEntities)
        {
            ApplySecondaryHighlight(ancillary, SecondaryHighlightType.LinkPreview);
        }
    }
    /// <summary>
    /// Outlines existing buildings that the pending action's extra structures would link to. A
    /// dirTowardsLink of -1 means the structure has no link. Otherwise linkedPosition is looked up,
    /// and the structure is skipped when no building stands there.
    /// </summary>
    private void DisplayPreviewLinks()
    {
        foreach (AdditionalStructure astruct in cursor.primaryAction.additionalStructures)
        {
            if (astruct.dirTowardsLink!=-1)
            {
                Building b = BlockManager.Instance.TryGetBuilding(astruct.linkedPosition, false);
                if(null != b)
                {
                    ApplySecondaryHighlight(b, SecondaryHighlightType.LinkPreview);
                }
            }
        }
        foreach (WorldEntity ancillary in cursor.ancillaryHighlightedEntities)
        {
            ApplySecondaryHighlight(ancillary, SecondaryHighlightType.LinkPreview);
        }
    }
    /// <summary>
    /// Draws what the hovered target is connected to. Each non-null part of the target (building,
    /// item source, structure, overlay structure) is handled on its own, so one hover can show
    /// links for several of them. Markets and lodges get their market-to-house links outlined; any
    /// other building goes through HighlightConnectedToBuilding.
    /// </summary>
    public void DrawHighlightsForHoveredObject()
    {
        if(null != cursor.highlightedTarget.building)
        {
            Building b = cursor.highlightedTarget.building;
            b.HighlightAllEntityLinks();
            if (Building.IsMarket(b.type))
            {
                Market market = (Market)b;
                // The sphere's diameter is twice MarketMaxBlockRadius, so it reaches that radius
                // on each side. It uses the inactive material because this building already
                // exists.
                DrawCircularAreaOfEffect(b.block.Position, Data.MarketMaxBlockRadius * 2, false);
                
                foreach (House h in ((Market)b).linkedHouses)
                {
                    ApplySecondaryHighlight(h, SecondaryHighlightType.ExistingLinkIndicator);
                }
                
                // Each influence position gets a Solid tile raised 0.05 units.
                foreach (GridPos gp in market.cachedInfluenceNetwork)
                {
                    PreviewTile pt = tilePool.PooledObject();
                    pt.AdjustMeshAndMaterial(gp, HighlightType.Solid);
                    pt.transform.localPosition += new Vector3(0, 0.05f, 0); // Big offset between "planes" makes this wierd
                }
            }
            else if (b.type == BuildingType.Lodge)
            {
                // The cast needs a Lodge building to be a House instance; otherwise it throws
                // InvalidCastException.
                foreach (Market m in ((House)b).linkedMarkets)
                {
                    ApplySecondaryHighlight(m, SecondaryHighlightType.ExistingLinkIndicator);
                }
            }
            else
            {
                HighlightConnectedToBuilding(b);
            }
        }

        if (null != cursor.highlightedTarget.itemSource)
        {
            cursor.highlightedTarget.itemSource.HighlightAllEntityLinks();
        }

        if (null != cursor.highlightedTarget.structure)
        {
            cursor.highlightedTarget.structure.HighlightAllEntityLinks();
        }

        if (null != cursor.highlightedTarget.overlayStructure)
        {
            cursor.highlightedTarget.overlayStructure.HighlightAllEntityLinks();
        }
    }
    /// <summary>
    /// Draws a Default tile, raised 0.2 units, for each position in the resource tool's temp set
    /// that the tool accepts as a target; rejected positions are skipped.
    /// </summary>
    public void DrawPlaceResourceHighlightsForCursor()
    {
        foreach (GridPos gp in cursor.placeResourceTool.tempGridPosSet)
        {
            if (cursor.placeResourceTool.IsValidActionTarget(gp))
            {
                PreviewTile pt = tilePool.PooledObject();
                pt.AdjustMeshAndMaterial(gp, HighlightType.Default);
                pt.transform.localPosition += new Vector3(0, 0.2f, 0);
            }
        }
    }
    /// <summary>
    /// Turns a radius into a cube edge length that covers the center block plus the radius on each
    /// side: a radius of 3 gives 3*2+1 = 7.
    /// </summary>
    public void DrawAreaOfEffect(BuildingType buildingType, GridPos center, bool active, bool isStatic)
    {
        float aeSize = Building.AreaOfEffectRadius(buildingType) * 2f + 1f;
        DrawAreaOfEffect(center, aeSize, active, isStatic);
    }
    /// <summary>
    /// The cube's height is fixed at 100 and scale sets only its footprint. isStatic chooses the
    /// pool that owns the cube, and so which reset clears it; the static pool survives
    /// ClearBuildPreviews.
    /// </summary>
    public void DrawAreaOfEffect(GridPos p, float scale, bool active, bool isStatic)
    {
        float areaHeight = 100;
        AreaOfEffect aoe;
        if (isStatic)
        {
            aoe = areaOfEffectCubePoolStatic.PooledObject();
        }
        else
        {
            aoe = areaOfEffectCubePool.PooledObject();
        }

        aoe.transform.position = p.WorldVector;
        aoe.transform.localScale = new Vector3(scale, areaHeight, scale);
        if (active)
        {
            // Assigning sharedMaterial points the pooled renderer at the material asset without
            // creating a copy for each object.
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectActive;
        }
        else
        {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectInactive;
        }
    }
    /// <summary>
    /// The uniform scale makes a sphere whose diameter is scale. Spheres come only from
    /// areaOfEffectSpherePool, which ClearBuildPreviews resets.
    /// </summary>
    private void DrawCircularAreaOfEffect(GridPos p, float scale, bool active)
    {
        AreaOfEffect aoe = areaOfEffectSpherePool.PooledObject();
        aoe.transform.position = p.WorldVector;
        aoe.transform.localScale = new Vector3(scale, scale, scale);
        if (active)
        {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectActive;
        }
        else
        {
            aoe.attachedRenderer.sharedMaterial = MaterialManager.Instance.areaOfEffectInactive;
        }
    }
    /// <summary>
    /// Handles three placement cases. A lodge previews links to markets. A market previews links to
    /// houses and shows the reach of every market of the same type. Any other building shows water
    /// links, plus either its area of effect or a plain tile grid around its footprint.
    /// </summary>
    public void DrawHighlightsForPlaceBuilding(BuildingType buildingType)
    {
        // Give every market in the world a preview link animation to the new lodge
        if (buildingType == BuildingType.Lodge)
        {
            tempPosSet.Clear();// Adding the fill grid to a temporary set, avoids us drawing a million tiles
            // Scans every building of every type and keeps only the markets the cursor lists as
            // potential links.
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
            {
                foreach(Building building in kvp.Value)
                {
                    if(building is Market)
                    {
                        Market market = (Market)building;
                        if (cursor.potentialLinkedBuildings.Contains(market)) {
                            DrawCircularAreaOfEffect(market.block.Position, Data.MarketMaxBlockRadius * 2, true);
                            foreach (GridPos gp in market.cachedInfluenceNetwork) {
                                tempPosSet.Add(gp);
                            }

                            ApplySecondaryHighlight(market, SecondaryHighlightType.LinkPreview);
                        }
                    }
                }
            }
            // Overlapping networks were merged in the set, so each position gets one Glowing tile
            // at 0.15, above the 0.05 footprint tiles drawn next.
            foreach(GridPos gp in tempPosSet)
            {
                PreviewTile pt = tilePool.PooledObject();
                pt.AdjustMeshAndMaterial(gp, HighlightType.Glowing);
                pt.transform.localPosition += new Vector3(0, 0.15f, 0); // Big offset between "planes" makes this wierd
            }
            foreach (GridPos gp in cursor.highlightedPositions)
            {
                PreviewTile pt = tilePool.PooledObject();
                pt.AdjustMeshAndMaterial(gp, HighlightType.Default);
                pt.transform.localPosition += new Vector3(0, 0.05f, 0);
            }
        }

        // Draw preview links from this market to bunch of houses.
        // Also gives any houses linked to other houses an indicator
        else if (Building.IsMarket(buildingType))
        {
            // The sphere is centered on the action position and uses the active material to show
            // the new market's reach.
            DrawCircularAreaOfEffect(cursor.highlightedActionPos, Data.MarketMaxBlockRadius * 2, true);
            foreach (GridPos gp in cursor.highlightedPositions)
            {
                // Footprint tiles are Solid where the foundation is EmptyButSupported and Default
                // everywhere else, raised 0.25 units.
                HighlightType highlightType = HighlightType.Solid;
                if (SkipHighlightDueToUnevenFillState(gp)){
                    highlightType = HighlightType.Default;
                }
                PreviewTile pt = tilePool.PooledObject();
                pt.AdjustMeshAndMaterial(gp, highlightType);
                pt.transform.localPosition += new Vector3(0, 0.25f, 0); // Big offset between "planes" makes this wierd
            }
            // A possible new link takes precedence: a house in potentialLinkedBuildings gets
            // LinkPreview even if it already links to a market of this type.
            foreach (House h in BuildingManager.Houses())
            {
                if (cursor.potentialLinkedBuildings.Contains(h))
                {
                    ApplySecondaryHighlight(h, SecondaryHighlightType.LinkPreview);
                }
                else if (h.IsLinkedToMarketType(buildingType))
                {
                    ApplySecondaryHighlight(h, SecondaryHighlightType.ExistingLinkIndicator);
                }
            }
            // Give EVERY market of this type the area of effect highlight
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
            {
                foreach (Building b in kvp.Value)
                {
                    // Matches the exact type, so markets of other types get no sphere.
                    if(b.type == buildingType)
                    {
                        DrawCircularAreaOfEffect(b.block.Position, Data.MarketMaxBlockRadius * 2, false);
                    }
                }
            }
        }

        // Draw preview links from this building to a bunch of water hydration sites
        // and to anything with a defined area of effect, eg. forester houses, or any non-water link provider
        else{
            // Water sites the new building could hydrate from are drawn as flat Hydrated tiles,
            // whether or not the building has an area of effect.
            foreach (GridPos gp in cursor.potentialWaterLinks)
            {
                tilePool.PooledObject().DrawFlatTile(gp, HighlightType.Hydrated);
            }

            if (Building.DisplayAreaOfEffect(buildingType))
            {
                DrawAreaOfEffect(buildingType, cursor.highlightedActionPos, true, false);
                // A fishery draws terrain tiles out to LinkResourceRangeFishery instead of the
                // footprint and linked-position tiles.
                if (buildingType == BuildingType.Fishery)
                {
                    DrawTerrainTiles(Data.LinkResourceRangeFishery);
                }
                else
                {
                    foreach (GridPos gp in cursor.highlightedPositions)
                    {
                        // Uneven positions are skipped here, whereas the market branch only
                        // downgrades them to Default.
                        if (!SkipHighlightDueToUnevenFillState(gp))
                        {
                            PreviewTile pt = tilePool.PooledObject();
                            pt.AdjustMeshAndMaterial(gp, HighlightType.Default);
                        }
                    }
                    foreach (GridPos g in cursor.potentialLinkedPositions)
                    {
                        PreviewTile pt = tilePool.PooledObject();
                        pt.AdjustMeshAndMaterial(g, HighlightType.Glowing);
                    }
                }
            }
            else
            {
                // With no area of effect, the radius is the footprint diameter plus 3: a diameter
                // of 3 gives radius 6, a 13x13 square that DrawPreviewTiles then filters.
                DrawTerrainTiles(Building.BuildingFootprintDiameter(buildingType) + 3);
            }
        }
    }
    /// <summary>
    /// Static shortcut that goes through the singleton, so Awake must already have run.
    /// </summary>
    public static void HighlightExistingLink(WorldEntity e)
    {
        Instance.ApplySecondaryHighlight(e, SecondaryHighlightType.ExistingLinkIndicator);
    }
    /// <summary>
    /// Records the entity so that ClearBuildPreviews can undo the outline. A later call on the same
    /// entity overwrites the earlier type, and CalcOutlineDisplay applies the new type immediately.
    /// </summary>
    public void ApplySecondaryHighlight(WorldEntity e, SecondaryHighlightType highlightType)
    {
        if (!secondaryHighlights.Contains(e))
        {
            secondaryHighlights.Add(e);
        }
        e.secondaryHighlightType = highlightType;
        e.CalcOutlineDisplay();
    }
    /// <summary>
    /// For each drop-off position, outlines any building there and draws a one-block active cube
    /// over any path structure. A position with both gets both.
    /// </summary>
    public void HighlightValidDropoffTargets()
    {
        foreach(GridPos gp in validDropoffTargets)
        {
            Block b = BlockManager.Instance.GetBlock(gp);
            if (null != b.building)
            {
                ApplySecondaryHighlight(b.building, SecondaryHighlightType.ExistingLinkIndicator);
            }
            if(null!=b.pathStructure)
            {
                DrawAreaOfEffect(gp, 1f, true, false);
            }
        }
    }
    /// <summary>
    /// Shows an existing building's links. Water positions become Hydrated flat tiles. A building
    /// with an area of effect then gets that area, with its linked positions inside it glowing.
    /// Other buildings show each linked position as a building outline or as a raised tile.
    /// </summary>
    public void HighlightConnectedToBuilding(Building b)
    {
        if (null != b.linkedWaterPositions)
        {
            foreach (GridPos gp in b.linkedWaterPositions)
            {
                tilePool.PooledObject().DrawFlatTile(gp, HighlightType.Hydrated);
            }
        }

        if (Building.DisplayAreaOfEffect(b.type))
        {
            // Used for houses and foresters
            HashSet<GridPos> potentialArea = GameUtility.GetFreshGridPosSet();

            DrawAreaOfEffect(b.type, b.block.Position, true, false);
            // potentialArea holds every position this type could link to around its block. Only
            // positions that are also in linkedPositions glow, so a linked position outside that
            // area is not drawn.
            Building.LoadPotentialLinkedPositions(potentialArea, b.type, b.block.Position);
            foreach (GridPos gp in potentialArea)
            {
                if (b.linkedPositions.Contains(gp))
                {
                    tilePool.PooledObject().AdjustMeshAndMaterial(gp, HighlightType.Glowing);
                }
            }
        } else if (null != b.linkedPositions) // Eg. Water tower would do this
        {
            foreach(GridPos gp in b.linkedPositions)
            {
                Block block = BlockManager.Instance.GetBlock(gp);
                // A linked position holding a building gets an outline. An empty one gets a
                // Default tile raised 0.5 units, the largest offset used in this class.
                if (null != block && null != block.building)
                {
                    ApplySecondaryHighlight(block.building, SecondaryHighlightType.ExistingLinkIndicator);
                }
                else
                {
                    PreviewTile pt = tilePool.PooledObject();
                    pt.AdjustMeshAndMaterial(gp, HighlightType.Default);
                    pt.transform.localPosition += new Vector3(0, 0.5f, 0);
                }
            }
        }
    }
    /// <summary>
    /// Creates a tile outside every pool. The caller owns it and must destroy it, as
    /// CreateOverlayPlaneHighlights does through manaPlaneHighlights.
    /// </summary>
    public PreviewTile GetPreviewTileUnpooled()
    {
        return Instantiate(PrefabManager.Instance.buildTerrainPreview).GetComponent<PreviewTile>();
    }

    /// <summary>
    /// Empties both static sets, then lets the primary action fill them again through the
    /// StaticFlag methods. It dereferences cursor.primaryAction, so an action must be set.
    /// </summary>
    public void CalcStaticFlaggedPositions()
    {
        staticFlaggedBuildings.Clear();
        staticFlaggedPositions.Clear();
        cursor.primaryAction.CalcStaticAreasOfEffect(this);
    }
    /// <summary>
    /// Maps a building type to what its placement flags. Farms and foresters flag buildings of
    /// their own type plus their planting structures. Mines and earth shrines flag each other. A
    /// lodge flags all market influence, and exactly Market flags house footprints. Every other
    /// type flags nothing.
    /// </summary>
    public void CalcStaticAreasOfEffect(BuildingType buildingType)
    {
        if (buildingType == BuildingType.Lodge)
        {
            StaticFlagMarketInfluenceGrid();
        }
        else if (buildingType == BuildingType.Market)
        {
            StaticFlagHouseInfluenceGrid();
        }
        else if (buildingType == BuildingType.Farm)
        {
            StaticFlagBuildingsOfType(BuildingType.Farm);
            StaticFlagStructuresOfType(StructureType.FarmTile);
        }
        else if (buildingType == BuildingType.Forester)
        {
            StaticFlagBuildingsOfType(BuildingType.Forester);
            StaticFlagStructuresOfType(StructureType.TreePlanter);
        }
        else if (buildingType == BuildingType.Fishery)
        {
            StaticFlagBuildingsOfType(buildingType);
        }
        else if (buildingType == BuildingType.Mine || buildingType == BuildingType.EarthShrine)
        {

            StaticFlagBuildingsOfType(BuildingType.Mine);
            StaticFlagBuildingsOfType(BuildingType.EarthShrine);
        }
    }

    /// <summary>
    /// Flags by what the planted item can feed. An item matching several filters flags several
    /// groups. Mine outputs also flag the potential positions around each mine and earth shrine.
    /// ItemType.None flags nothing.
    /// </summary>
    public void StaticFlagPlantingTargets(ItemType plantedItem)
    {
        if (ItemType.None != plantedItem)
        {
            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterFarmOutput))
            {
                StaticFlagBuildingsOfType(BuildingType.Farm);
            }
            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterForesterOutput))
            {
                StaticFlagBuildingsOfType(BuildingType.Forester);
            }
            if (Item.MatchesFilterCache(plantedItem, ItemType.FilterMineOutput))
            {
                StaticFlagPositionsForBuildingType(BuildingType.Mine);
                StaticFlagPositionsForBuildingType(BuildingType.EarthShrine);
            }
        }
    }

    /// <summary>
    /// Draws one static tile per flagged position; the set has already removed duplicates.
    /// </summary>
    public void DrawStaticHighlightForFlaggedPositions(HighlightType highlightType, float yOffset)
    {
        foreach (GridPos gp in staticFlaggedPositions)
        {   
            PreviewTile pt = tilePoolStatic.PooledObject();
            pt.AdjustMeshAndMaterial(gp, highlightType);
            pt.transform.localPosition += new Vector3(0, yOffset, 0);
        }
    }

    /// <summary>
    /// Adds the cached influence network of every market type; where networks overlap, the set
    /// keeps a single copy of each position.
    /// </summary>
    public void StaticFlagMarketInfluenceGrid()
    {
        foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
        {
            if (Building.IsMarket(kvp.Key))
            {
                foreach (Building b in kvp.Value)
                {
                    foreach (GridPos gp in ((Market)b).cachedInfluenceNetwork)
                    {
                        staticFlaggedPositions.Add(gp);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Casts each entry from Houses() to House so it can read cachedNavFootprint.
    /// </summary>
    public void StaticFlagHouseInfluenceGrid()
    {
        foreach (Building b in BuildingManager.Houses())
        {
            foreach (GridPos gp in ((House)b).cachedNavFootprint)
            {
                staticFlaggedPositions.Add(gp);
            }
        }
    }
    /// <summary>
    /// Flags only each structure's own block position; a null result from GetList is skipped.
    /// </summary>
    public void StaticFlagStructuresOfType(StructureType type)
    {
        HashSet<Structure> structures = BuildingManager.Instance.structures.GetList(type);
        if (null != structures)
        {
            foreach(Structure structure in structures)
            {
                staticFlaggedPositions.Add(structure.block.Position);
            }
        }
    }
    /// <summary>
    /// Flags buildings only, not positions. Their areas and water links are drawn later by
    /// DrawStaticAreaOfEffectForFlaggedBuildings.
    /// </summary>
    public void StaticFlagBuildingsOfType(BuildingType type)
    {
        HashSet<Building> buildings = BuildingManager.Instance.buildings.GetList(type);
        if (null != buildings)
        {
            foreach (Building building in buildings)
            {
                staticFlaggedBuildings.Add(building);
            }
        }
    }
    /// <summary>
    /// Unlike StaticFlagBuildingsOfType, this also adds each building's potential linked positions
    /// to staticFlaggedPositions, so both the building's area and its tiles appear.
    /// </summary>
    public void StaticFlagPositionsForBuildingType(BuildingType type)
    {
        HashSet<Building> buildings = BuildingManager.Instance.buildings.GetList(type);
        if(null != buildings)
        {
            foreach(Building building in buildings)
            {
                Building.LoadPotentialLinkedPositions(staticFlaggedPositions, type, building.block.Position);
                staticFlaggedBuildings.Add(building);
            }
        }
    }
    /// <summary>
    /// Uses the static pools, so these highlights survive the per-frame clears until the next stale
    /// rebuild.
    /// </summary>
    public void DrawStaticAreaOfEffectForFlaggedBuildings()
    {
        foreach(Building building in staticFlaggedBuildings)
        {
            if (Building.DisplayAreaOfEffect(building.type))
            {
                DrawAreaOfEffect(building.type, building.block.Position, true, true);
            }
            if (null != building.linkedWaterPositions)
            {
                foreach (GridPos gp in building.linkedWaterPositions)
                {
                    PreviewTile pt = tilePoolStatic.PooledObject();
                    pt.AdjustMeshAndMaterial(gp, HighlightType.Hydrated);
                }
            }
        }
    }

    /// <summary>
    /// Puts a one-block overlay tile on each structure of the given type whose block is exactly at
    /// its column's minimum terrain height; all others are skipped.
    /// </summary>
    private void AddOverlayHighlightForGroundedStructures(StructureType structureType)
    {
        HashSet<Structure> streamConnectors = BuildingManager.Instance.structures.GetList(structureType);
        if(null != streamConnectors)
        {
            foreach (Structure connector in streamConnectors)
            {
                // they never appear aboveground anyway
                int terrainHeight = BlockManager.Instance.GetTerrainGlobalMinY(connector.block.Position.x, connector.block.Position.z);
                if (connector.block.Position.y == terrainHeight)
                {
                    AddOverlayHighlight(connector.transform.position, 1);
                }
            }
        }
    }
    /// <summary>
    /// The unpooled tile is tracked in manaPlaneHighlights, which is the only way it gets destroyed
    /// later.
    /// </summary>
    private void AddOverlayHighlight(Vector3 position, int diameter)
    {
        PreviewTile pt = GetPreviewTileUnpooled();
        pt.transform.position = position;
        pt.transform.localScale = new Vector3(diameter, 1, diameter);
        manaPlaneHighlights.Add(pt);
        MaterialManager.AssignToOverlayHighlight(pt.tileRenderer);
    }

    /// <summary>
    /// Adds a tile on each foundation position at terrain level. Only if at least one was added
    /// does it place a larger plane under the building: 1.2 wide for a footprintOverride of 1,
    /// otherwise 3. The plane uses the building's world y but its block's x and z.
    /// </summary>
    private void TryAddBuildingOverlayHighlights(Building b)
    {
        bool showsOverlay = false;
        foreach(GridPos gp in Building.FoundationPositions(b.type, b.block.Position, b.facingDir))
        {
            int terrainHeight = BlockManager.Instance.GetTerrainGlobalMinY(gp.x, gp.z);
            // Avoid displaying if height is yanked underground
            if (gp.y == terrainHeight)
            {
                showsOverlay = true;
                AddOverlayHighlight(gp.WorldVector, 1);
            }
        }

        if (showsOverlay)
        {
            // Large flat plane below structure
            PreviewTile pt = GetPreviewTileUnpooled();
            pt.transform.position = new Vector3(b.block.Position.x, b.transform.position.y, b.block.Position.z);
            if (Data.GetBuildingDef(b.type).footprintOverride == 1)
            {
                pt.transform.localScale = new Vector3(1.2f, 1f, 1.2f);
            }else
            {
                pt.transform.localScale = new Vector3(3f, 1, 3f);
            }
            manaPlaneHighlights.Add(pt);
            MaterialManager.AssignToOverlayHighlight(pt.tileRenderer);
        }
    }
    
    /// <summary>
    /// Destroys the previous layer's tiles first, so calling this again rebuilds the overlay
    /// instead of stacking a second one. Steam and Mana keep only buildings that pass
    /// CanLinkToSteam or CanLinkToMana; Omni takes every building. Each layer also marks grounded
    /// structures of its own type. Any other layer leaves no overlay.
    /// </summary>
    public void CreateOverlayPlaneHighlights(StructureOverlayLayer layer)
    {
        foreach(PreviewTile pt in manaPlaneHighlights)
        {
            // Destroy only takes effect at the end of the frame, but the list is cleared straight
            // away so the old tiles are never touched again.
            Destroy(pt.gameObject);
        }
        manaPlaneHighlights.Clear();
        if (layer == StructureOverlayLayer.Steam)
        {
            // Add highlight for every eligible piece, as well as related structures(steam connectors)
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
            {
                foreach (Building b in kvp.Value)
                {
                    if (b.CanLinkToSteam())
                    {
                        TryAddBuildingOverlayHighlights(b);
                    }
                }
            }
            AddOverlayHighlightForGroundedStructures(StructureType.SteamConnector);
            
        }
        else if(layer == StructureOverlayLayer.Omni)
        {
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
            {
                foreach (Building b in kvp.Value)
                {
                    TryAddBuildingOverlayHighlights(b);
                }
            }
            AddOverlayHighlightForGroundedStructures(StructureType.OmniConnector);
        }
        else if (layer == StructureOverlayLayer.Mana)
        {
            // Add highlight for every eligible piece, as well as related structures(mana connectors)
            foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
            {
                foreach (Building b in kvp.Value)
                {
                    if (b.CanLinkToMana())
                    {
                        TryAddBuildingOverlayHighlights(b);
                    }
                }
            }
            AddOverlayHighlightForGroundedStructures(StructureType.ManaConsumer);
        }
    }
    /// <summary>
    /// Passes int.MaxValue as the distance limit so the whole square is drawn, and flagged tiles
    /// glow instead of being skipped.
    /// </summary>
    public void DrawTerrainTiles(int radius)
    {
        DrawPreviewTiles(radius, int.MaxValue, true);
    }
    /// <summary>
    /// Returns true for every fill state except EmptyButSupported.
    /// </summary>
    public static bool SkipHighlightDueToUnevenFillState(GridPos topPos)
    {
        return !(BlockManager.Instance.FoundationDataForPos(topPos).fillState == GroundFillState.EmptyButSupported);
    }
    /// <summary>
    /// Covers a (2r+1) by (2r+1) square, so radius 2 checks 25 columns. Columns with no terrain are
    /// skipped, as are columns whose lowest block is above the action position's y.
    /// </summary>
    public void DrawFlatPreviewTiles(GridPos origin, int radius, HighlightType highlightType)
    {
        for (int x = -radius; x <= radius; x += 1)
        {
            for (int z = -radius; z <= radius; z += 1)
            {
                GridPos testPos = origin.Offset(new GridPos(x, 0, z));
                TerrainColumn tc = BlockManager.Instance.GetTerrain(testPos);
                if(null != tc && tc.globalMinBlockY <= cursor.highlightedTarget.actionPosition.y)
                {
                    tilePool.PooledObject().DrawFlatTile(testPos, highlightType);
                }
            }
        }
    }
    /// <summary>
    /// Scans a square around the action position, trimmed to a diamond by maxBlockDistance: with
    /// radius 2 and distance 2, offset (2,1) is dropped because 2+1 &gt; 2. Each column maps to a
    /// preview block, which is drawn only if the primary action returns InvalidReason.None there.
    /// When highlightFlaggedTiles is false, flagged positions are skipped; when true, they glow.
    /// </summary>
    public void DrawPreviewTiles(int radius, int maxBlockDistance, bool highlightFlaggedTiles)
    {
        if (DebugCommands.hideHighlightTiles) return;

        for (int x = -radius; x <= radius; x += 1)
        {
            for (int z = -radius; z <= radius; z += 1)
            {
                if(Mathf.Abs(x)+Mathf.Abs(z) <= maxBlockDistance)
                {
                    GridPos testPos = cursor.highlightedTarget.actionPosition.Offset(new GridPos(x, 0, z));
                    TerrainColumn tc = BlockManager.Instance.GetTerrain(testPos);
                    GridPos previewActionBlock;
                    if (null != tc && tc.TryGetPreviewActionPos(testPos.y, out previewActionBlock))
                    {
                        if (highlightFlaggedTiles || !staticFlaggedPositions.Contains(previewActionBlock))
                        {
                            if (CustomCursor.Instance.primaryAction.PreviewTileActionResult(previewActionBlock) == InvalidReason.None)
                            {
                                PreviewTile pt = tilePool.PooledObject();
                                HighlightType highlightType;
                                // The first matching rule picks the look: flagged positions glow,
                                // then positions the remove tool highlights glow, then Hydrated
                                // for a water-consuming building next to water, and Default
                                // otherwise.
                                if (highlightFlaggedTiles && staticFlaggedPositions.Contains(previewActionBlock)){
                                    highlightType = HighlightType.Glowing;
                                }else if (cursor.cursorTool == CursorTool.RemoveResource && cursor.removeResourceTool.IsHighlightedPosition(previewActionBlock)){
                                    highlightType = HighlightType.Glowing;
                                }else if (CustomCursor.Instance.isCurrentBuildingWaterConsumer && BlockManager.Instance.IsWaterAdjacent(previewActionBlock)){
                                    highlightType = HighlightType.Hydrated;
                                } else{
                                    highlightType = HighlightType.Default;
                                }
                                pt.AdjustMeshAndMaterial(previewActionBlock, highlightType);

                                // Structures are the only thing that uses specified accesses (so far)
                                if (
                                    cursor.cursorStructureType == StructureType.Chute ||
                                    cursor.cursorStructureType == StructureType.ConveyorBelt ||
                                    cursor.cursorStructureType == StructureType.ConveyorBeltCloth ||
                                    cursor.cursorStructureType == StructureType.ConveyorBeltMagic ||
                                    cursor.cursorStructureType == StructureType.Rail ||
                                    cursor.cursorStructureType == StructureType.RailMagic
                                ){
                                    // Belts, chutes and rails get an extra arrow tile over the
                                    // base tile to show default access. An output arrow uses
                                    // GridData.Inverse of the reported facing, and any other
                                    // access type adds nothing.
                                    int inputFacingDir;
                                    AccessType accessType = BlockManager.Instance.DefaultAccessForPos(cursor.cursorStructureType, previewActionBlock, out inputFacingDir);
                                    if (AccessType.In == accessType)
                                    {
                                        tilePool.PooledObject().AdjustMeshAndMaterial(previewActionBlock, HighlightType.Input, inputFacingDir);
                                    }
                                    else if (AccessType.Out == accessType)
                                    {
                                        tilePool.PooledObject().AdjustMeshAndMaterial(previewActionBlock, HighlightType.Output, GridData.Inverse(inputFacingDir));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

    }


    /// <summary>
    /// Resets the per-frame pools and removes every outline applied since the last call; the static
    /// pools and manaPlaneHighlights are left as they are.
    /// </summary>
    private void ClearBuildPreviews()
    {
        tilePool.Reset();
        foreach (WorldEntity we in secondaryHighlights)
        {
            we.secondaryHighlightType = SecondaryHighlightType.None;
            we.CalcOutlineDisplay();
        }
        secondaryHighlights.Clear();
        lineRendererPool.Reset();
        areaOfEffectSpherePool.Reset();
        areaOfEffectCubePool.Reset();
    }
}
