using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pure data class, which should never have any game logic or Unity-specific instance members. Rendering components are tacked on.
/// Blocks are the atomic unit of game data; a group of blocks represents the simulation condition of the grid.
/// Blocks are grouped in columns, see BlockColumn.
/// </summary>
///
public class Block : ScriptableObject
{
    // Primary source of data for GroceryList game logic
    public GroundType groundType;
    public Building building;
    public ItemSource itemSource;
    public Structure structure;
    public Structure overlayStructure;
    public AgentPath pathStructure;
    public GridData data;
    public bool allowsWaterFill;
    public WaterColumn waterColumn;
    public bool isChildBlock; // respond to structure delete by sending recursive delete to rest of multiblock
    public Building obstructingBuilding; // for Extra cells on a multi-cell building



    private GameManager gm { get { return GameManager.Instance; } }

    /// <summary>
    /// Always creates the GridData and links it back to the block, because Position and the terrain
    /// lookups read through data.
    /// </summary>
    public static Block Create()
    {
        Block b = ScriptableObject.CreateInstance<Block>();
        b.data = new GridData();
        b.data.SetParentBlock(b);
        return b;
    }
    public static void DestroyBlock(Block b)
    {
        Destroy(b);
    }
    #region properties

    public TerrainColumn ground
    {
        get
        {
            return BlockManager.Instance.GetTerrain(Position);
        }
    }
    public GridPos Position {
        get {
            return data.Position;
        }
    }
    public bool HasScaffoldBlockingEntity() {
        return (null != building ||
            null != obstructingBuilding ||
            null != itemSource ||
            null != structure ||
            null != pathStructure ||
            null != overlayStructure);
    }
    /// <summary>
    /// Fish and midair-capable path or overlay types are left out, so a cell holding only those
    /// needs no terrain support.
    /// </summary>
    public bool HasEntityRequiringSupport() {
        // these entities need support if placed on a terrain structure
        return (null != building ||
            null != obstructingBuilding ||
            (null != itemSource && itemSource.item != ItemType.Fish) || // prevent fish from needing Bedrock to propagate
            (null != pathStructure && !Structure.CanBePlacedMidair(pathStructure.type)) ||
            (null != overlayStructure && !Structure.CanBePlacedMidair(overlayStructure.type)));
    }
    /// <summary>
    /// Unlike HasAnyGameEntity, this omits obstructingBuilding. Extra cells of a multi-cell
    /// building carry nothing of their own to save.
    /// </summary>
    public bool HasSerializableGameEntity() {
        return (null != structure ||
            null != building ||
            null != waterColumn ||
            null != itemSource ||
            null != pathStructure ||
            null != overlayStructure);
    }

    public bool HasAnyGameEntity() {
        return (null != structure ||
            null != building ||
            null != obstructingBuilding ||
            null != waterColumn ||
            null != itemSource ||
            null != pathStructure ||
            null != overlayStructure);
    }
    public bool HasAnyGameEntityExcept(Building excludeBuilding) {
        return (null != structure ||
            (null != building && building != excludeBuilding) ||
            (null != obstructingBuilding && obstructingBuilding != excludeBuilding) ||
            null != waterColumn ||
            null != itemSource ||
            null != pathStructure ||
            null != overlayStructure);
    }
    /// <summary>
    /// Water is not counted here, unlike the Building overload.
    /// </summary>
    public bool HasAnyGameEntityExcept(StructureType excludeStructure) {
        return (null != structure && structure.type != excludeStructure ||
            null != building ||
            null != obstructingBuilding ||
            null != itemSource ||
            null != pathStructure && pathStructure.type != excludeStructure ||
            null != overlayStructure && overlayStructure.type != excludeStructure);
    }
    #endregion

    public bool IsEmpty() {
        return !HasAnyGameEntity();
    }
    public void WaterNearbyDirt() {
        // Covers all 8 directions, diagonals included. Missing neighbours are skipped.
        for ( int i = 0; i < 8; i++ ) {
            Block neighbor = NeighborBlock(i);
            if ( null != neighbor && neighbor.groundType == GroundType.Dirt ) {
                neighbor.SetGroundType(GroundType.Grass);
            }
        }
    }

    private void UpdateMaterial() {

    }
    public void SetGroundType(GroundType type)
    {

    }
    #region neighbors
    // NOTE: this implementation appears to assume isometric orientation; it could possibly be made agnostic.

    public Block NeighborBlock(MoveDir moveDir)
    {
        return BlockManager.Instance.GetBlock(data.Position.Offset(moveDir));
    }
    public Block NeighborBlock(int worldDir)
    {
        return BlockManager.Instance.GetBlock(data.Position.Offset(worldDir));
    }
    #endregion
    public StructureType AttachedPathStructureType() {
        if (null != pathStructure) {
            return pathStructure.type;
        }
        return StructureType.None;
    }
    public StructureType AttachedStructureType() {
        if (null != structure) {
            return structure.type;
        }
        return StructureType.None;
    }

    /// <summary>
    /// Destroys the attached GameObjects and clears each reference. obstructingBuilding is left set
    /// because this block doesn't own it.
    /// </summary>
    public void DestroyAttachedComponents() {
        // NOTE: We may want to use this for terrain shift

        if (null != waterColumn) {
            Destroy(waterColumn.gameObject);
            waterColumn = null;
        }
        if (null != structure) {
            Destroy(structure.gameObject);
            structure = null;
        }
        if (null != building ) {
            Destroy(building.gameObject);
            building = null;
        }
        if ( null != itemSource ) {
            Destroy(itemSource.gameObject);
            itemSource = null;
        }
        if ( null != overlayStructure ) {
            Destroy(overlayStructure.gameObject);
            overlayStructure = null;
        }
        if ( null != pathStructure ) {
            Destroy(pathStructure.gameObject);
            pathStructure = null;
        }
    }

    /// <summary>
    /// Call after detaching any component. An empty block is destroyed, so the caller must not use
    /// this block afterwards.
    /// </summary>
    public void OnComponentRemoved() {
        if ( IsEmpty() ) {
            BlockManager.Instance.DestroyBlock(this, true);
        } else {
            BlockManager.Instance.UpdateMetadataNear(this);
        }
    }

    public override string ToString() {
        return $"[Block: Position={Position}, terrain={data.terrainFillData.fillState}, structure={structure}, path={pathStructure}, overlay={overlayStructure}, item={itemSource}, wc={waterColumn}";
    }
    // NOTE: I could make this as many predicates as we think necessary
    public bool CanBeSmoothed() {
        return null == structure;
    }

    #region pathing methods

    public NavData GetNode()
    {
        return NavManager.Instance.GetData(Position);
    }
    /// <summary>
    /// The path structure takes priority over the main structure for navigation. This returns null
    /// when the cell has neither.
    /// </summary>
    public Structure GetNavStructure() {
        if ( null != pathStructure ) {
            return pathStructure;
        } else {

            return structure;
        }
    }

    public void CalcPathConnectionsAndDisplay() {
        if (null != overlayStructure) {
            overlayStructure.CalcNeighborPathConnections();
            overlayStructure.UpdatePathRenders();
        }
        if (null != pathStructure) {
            pathStructure.CalcNeighborPathConnections();
            pathStructure.UpdatePathRenders();
        }
        if( null != structure ) {
            structure.CalcNeighborPathConnections();
            structure.UpdatePathRenders();
        }
    }

    // Precalculate IsOneWay when placing a OneWay or ConveyorBelt structure
    // Return -1 if not one-way
    public int CalcSpecifiedOneWayDirection() {
        // The OneWay overlay takes priority over a conveyor belt path in the same cell.
        if (null != overlayStructure && overlayStructure.type == StructureType.OneWay) {
            return overlayStructure.facingDir;
        } else if (null != pathStructure ) {
            if ( pathStructure.type == StructureType.ConveyorBelt ||
                pathStructure.type == StructureType.ConveyorBeltCloth ||
                pathStructure.type == StructureType.ConveyorBeltMagic ) 
            {
                return pathStructure.facingDir;
            }
        }
        return -1;
    }
    /// <summary>
    /// CanSupportTerrain for Structures, called BaseFillStates in TerrainManager
    /// </summary>
    public static bool IsBaseFillState(GroundFillState fillState) {
        switch ( fillState ) {
            case GroundFillState.Full:
            case GroundFillState.PartialRamp:
            case GroundFillState.PartialUneven:
            case GroundFillState.SteepRamp:
            case GroundFillState.SteepUneven:
            case GroundFillState.CliffBase:
            case GroundFillState.EmptyButSupported:
                return true;
            case GroundFillState.CliffSide:
            case GroundFillState.None:
            default:
                return false;
        }
    }
    /// <summary>
    /// Summarises what kind of walkable surface sits at p. Checks go in priority order:
    /// obstructions, the cell's own path, its structure, the terrain fill, the tops of structures
    /// below, sea level, and finally solid ground one block down. The cell may have no Block at
    /// all; the terrain checks still run.
    /// </summary>
    public static NavPathType GetSummaryNavPathType(GridPos p) {
        Block b = BlockManager.Instance.GetBlock(p);
        if ( null != b ) {
            if ( null != b.obstructingBuilding ) {
                return NavPathType.Unwalkable;
            }
            if ( null != b.itemSource && Item.NavModifierForItemSource(b.itemSource.item) == NavModifier.Unwalkable ) {
                return NavPathType.Unwalkable;
            }
            // A path structure decides the result even when it maps to None. Unlike the main
            // structure, it never falls through to the terrain checks.
            if ( null != b.pathStructure ) {
                // Sequential Multipaths will have a summary path containing every possible type when they're created, then remove path structures whenever they're generated in the level data
                return Structure.PathTypeForStructure(b.pathStructure.type);
            }
            if ( null != b.structure ) {
                NavPathType ret = Structure.PathTypeForStructure(b.structure.type);
                if ( ret != NavPathType.None ) {
                    return ret;
                } 
               // otherwise continue to path type in air
            }
        }

        GroundFillData terrainData = BlockManager.Instance.TerrainFillStateForPos(p);

        // A Full cell is solid ground, so nothing walks inside it. Full is tested before
        // IsBaseFillState, which would otherwise return TerrainGrass for it.
        if ( terrainData.fillState == GroundFillState.Full ) {
            return NavPathType.None;
        }
        if( IsBaseFillState(terrainData.fillState) ) {
            return NavPathType.TerrainGrass;
        }

        // look at Terrain top decorations

        Block bellow = BlockManager.Instance.GetBlock(p.Down);
        if ( null != bellow ) {
            if ( null != bellow.pathStructure ) {
                NavPathType topPath = Structure.PathTypeForStructureTop(bellow.pathStructure.type);
                if ( NavPathType.None != topPath ) {
                    return topPath;
                }
            }
            if ( null != bellow.structure ) {
                NavPathType topPath = Structure.PathTypeForStructureTop(bellow.structure.type);
                if ( NavPathType.None != topPath ) {
                    return topPath;
                }
            }
        }
        // look at Sea Level path types

        if ( p.y == BlockManager.seaLevelBlockY ) {
            if ( terrainData.AnyCornerHighOrHigherThan(BlockManager.seaLevel) ) {
                return NavPathType.OceanShore;
            } else {
                return NavPathType.OceanSurface;
            }
        }
        // FINALLY, check terrain 1 block below, and add Ramps or slopes if there's a drop
        if( terrainData.fillState != GroundFillState.Empty ) {
            return NavPathType.None;
        }
        GroundFillData down = BlockManager.Instance.TerrainFillStateForPos(p.Down);

        if ( down.fillState == GroundFillState.Full ) {
            return NavPathType.TerrainGrass;
        }

        return NavPathType.None;
    }
    public bool IsPipePath() {
        // strict type match
        if ( null != pathStructure ) {
            NavPathType type = Structure.PathTypeForStructure(pathStructure.type);
            if ( type == NavPathType.SteamPower || type == NavPathType.ManaPipe) {
                return true;
            }
        }
        return false;
    }
    public NavModifier CurrentNavModifier() {
        // A structure whose top is walkable blocks movement through this cell from overhead. This
        // takes priority over gates and items.
        if ( null != structure && NavPathType.None != Structure.PathTypeForStructureTop(structure.type) ) {
            return NavModifier.OverheadBlocked;
        }
        // Logic.NavModifier
        if ( null != overlayStructure && overlayStructure.type == StructureType.PathGate && ! ((PathGate) overlayStructure).currentBoolValue ) {
            return NavModifier.GateBlocked;
        }
        // Item Modifier
        if ( null != itemSource ) {
            return Item.NavModifierForItemSource(itemSource.item);
        }
        return NavModifier.None;
    }
    #endregion
    /// <summary>
    /// The overlay takes priority when both the overlay and the main structure are logic
    /// structures.
    /// </summary>
    public LogicStructure GetLogicStructure() {
        if ( null != overlayStructure && overlayStructure is LogicStructure ) {
            return (LogicStructure) overlayStructure;
        } else if ( null != structure && structure is LogicStructure ) {
            return (LogicStructure)structure;
        }
        return null;
    }

    /// <summary>
    /// A matching structure accepts the node, and a WaterWheel also accepts a DriveShaft. Any cell
    /// of a building, not just its main cell, accepts every type.
    /// </summary>
    public bool IsPowerNodeAccepter(StructureType structureType) {
        if ( null != structure ) {
            if ( structure.type == structureType ) {
                return true;
            }
            if (structureType == StructureType.DriveShaft && structure.type == StructureType.WaterWheel) {
                return true;
            }
            return false;
        } else if ( null != obstructingBuilding || null != building ) {
            return true;
        }

        return false;
    }
    public Building GetBuilding() {
        if ( null != building ) {
            return building;
        } else {
            return obstructingBuilding;
        }
    }

    /// <summary>
    /// Decides how a new structure of the given type fits this cell. Checks run in a fixed order
    /// and the first match wins, so moving a check changes the result. For example, an existing
    /// building must block before any overlay replacement is considered.
    /// </summary>
    public StructureLayerResult LayerResultForPotentialStructure(StructureType potentialStructureType) {
        // Order of Operations: 
        // 1. Block: Natural Obstruction (ItemSource & Building & obstructingBuilding)
        // (Invalid Block from Terrain & OOB from GridPos handled elsewhere)
        // 2. Replace Overlays and One-Ways (same type / Override)
        // 3. Block: new Path with Outdated Existing path or Overlay on the same GridLayer
        // 4. Structure on the same block of type that supportsPathInSameBlock blocks the new path (watch out for consistency issues with overhead wheels)
        // 5. Replace Paths (equivalent layers from definition, i.e. Intersection)
        // 6. Handle Paths that support multiple versions (i.e. MultiPath)
        // 7. Structure on the same block blocks new non nav type path structures
        // 8. Replace Path upgrades (FootPath paths for Road paths)
        // 9. Handle multiple path structures on the same layer (neighbor grates)
        // 10. Everything else


        // NOTE: actual replacement is handled in StructureManager

        // Block because of either natural entities or structural entities (or invalid terrain / sea level)
        if (null != building || null != obstructingBuilding ) {
            return StructureLayerResult.Block;
        }

        // A free plant slot accepts exactly the plant structure its item needs. Fish never block
        // here, so fish cells fall through to the overlay and path rules below.
        if ( null != itemSource) {
            if ( null == structure && potentialStructureType == Item.RequiredPlantStructure(itemSource.item) ) {
                return StructureLayerResult.DefaultValid;
            }
            if (itemSource.item != ItemType.Fish) {
                return StructureLayerResult.Block;
            }
        };
        // Overlays only compete with other overlays and with paths. An overlay of the same type is
        // replaced, and a different overlay always blocks. A path on a different non-None overlay
        // layer also blocks.
        if (Structure.IsOverlay(potentialStructureType)) {
            if ( null != overlayStructure ) {
                if ( overlayStructure.type == potentialStructureType ) {
                    return StructureLayerResult.Replace;
                } else {
                    return StructureLayerResult.Block;
                }
            } else if ( null != pathStructure ) {
                StructureOverlayLayer existing = Structure.OverlayLayerForStructure(pathStructure.type);
                StructureOverlayLayer potential = Structure.OverlayLayerForStructure(potentialStructureType);
                if ( existing != StructureOverlayLayer.None && potential != StructureOverlayLayer.None && existing != potential ) {
                    return StructureLayerResult.Block;
                }
            }
            return StructureLayerResult.DefaultValid;
        }

        // check for super-fluous cases
        if ( Structure.IsPath(potentialStructureType)  ) {
            if ( null != pathStructure ) {
                if ( pathStructure.type == potentialStructureType ) {
                    // A repeated conveyor belt of the same type updates in place, which lets its
                    // facing direction be recalculated.
                    if ( Structure.IsConveyorBelt(potentialStructureType) ) {
                        // Calculate our Direction
                        return StructureLayerResult.Update;
                    }
                    // MultiPath and PipePath hold several entries, so a same-type placement
                    // appends instead of being skipped.
                    if ( pathStructure is MultiPath || pathStructure is PipePath ) {
                        return StructureLayerResult.Append;
                    }
                    // skip over extra structures of a single path type
                    return StructureLayerResult.Ignore;
                } else {
                    StructureEquivalenceLayer potentialLayer = Data.GetStructureDef(potentialStructureType).equivalenceLayer;
                    StructureEquivalenceLayer existingLayer = Data.GetStructureDef(pathStructure.type).equivalenceLayer;
                    // Anything on the WorkerPaths layer is always replaced by another path, even
                    // when the new path's layer differs. This check must stay ahead of the layer
                    // comparison.
                    if ( existingLayer == StructureEquivalenceLayer.WorkerPaths ) {
                        return StructureLayerResult.Replace;
                    }
                    // Two paths with no equivalence layer (None) never replace each other. They
                    // block.
                    if (  potentialLayer == existingLayer && existingLayer != StructureEquivalenceLayer.None ) {
                        return StructureLayerResult.Replace;
                    } else {
                        return StructureLayerResult.Block;
                    }
                }
            } else if ( null != overlayStructure ) {
                StructureOverlayLayer existing = Structure.OverlayLayerForStructure(overlayStructure.type);
                StructureOverlayLayer potential = Structure.OverlayLayerForStructure(potentialStructureType);
                if ( existing != StructureOverlayLayer.None && potential != StructureOverlayLayer.None && existing != potential ) {
                    return StructureLayerResult.Block;
                }
            }
            // This check runs after the path-vs-path checks, so a same-type path on a blocking
            // structure still returns Ignore, Append or Update.
            if ( null != structure && ! Structure.CanSupportPathsInSameBlock(structure.type) ) {
                return StructureLayerResult.Block;
            }

            return StructureLayerResult.DefaultValid;
        } else {
            // Any non-path structure is blocked by an existing main structure. Over an existing
            // path, a non-nav structure coexists with it, and a nav structure may only replace
            // FootPath or Road.
            if ( null != structure ) {
                return StructureLayerResult.Block;
            } else if ( null != pathStructure ) {
                if ( NavPathType.None == Structure.PathTypeForStructure(potentialStructureType) ) {
                    // Multipath is [Path, structure]
                    return StructureLayerResult.DefaultValid;
                }
                if ( pathStructure.type == StructureType.FootPath || pathStructure.type == StructureType.Road ) {
                    return StructureLayerResult.Replace;
                } else {
                    return StructureLayerResult.Block;
                }
            }
            return StructureLayerResult.DefaultValid;
        }
    }

    public bool QualifiesForTerrainEdgeConnection() {
        return null == structure && null == pathStructure;
    }
    public StructureOverlayLayer CurrentGridLayer() {
        if ( Position.y == GridPos.manaLayer ) {
            return StructureOverlayLayer.Mana;
        } else if ( Position.y == GridPos.steamLayer ) {
            return StructureOverlayLayer.Steam;
        } else if ( Position.y == GridPos.omniLayer ) {
            return StructureOverlayLayer.Omni;
        } else {
            return StructureOverlayLayer.Terrain;
        }
    }
    public void CalcLocalMetadata() {
        data.LoadLocalFillMetadata();
        if ( null != itemSource ) {
            itemSource.CalcGrowSpeed();
            itemSource.CalcLinkedFarmTile();
        }
        if (null != waterColumn) {
            waterColumn.CalcLocalTerrainData();
        }
    }
    /// <summary>
    /// Obstructed building cells always show sand. Otherwise the path's override wins over the main
    /// structure's, and Default means no override.
    /// </summary>
    public TerrainTextureType TerrainTextureOverride() {
        if ( null != obstructingBuilding ) {
            return TerrainTextureType.Sand;
        }
        if ( null != pathStructure) {
            TerrainTextureType ret = Data.GetStructureDef(pathStructure.type).terrainTextureOverwrite;
            if ( ret != TerrainTextureType.Default ) {
                return ret;
            }
        }
        if ( null != structure ) {
            TerrainTextureType ret = Data.GetStructureDef(structure.type).terrainTextureOverwrite;
            if (ret != TerrainTextureType.Default ) {
                return ret;
            }
        }
        return TerrainTextureType.Default;
    }
    // overlay == not main layer
    public bool isOverlay {
        get {
           // Every layer from minOverlayLayer upward counts as an overlay, including the mana,
           // steam and omni layers.
           return Position.y >= GridPos.minOverlayLayer;
        }
    }
}
/// <summary>
/// BlockColumn exists to allow terrain allocation to happen along one axis. See BlockManager.AllocateBlockColumn(x,z);
/// </summary>
public class BlockColumn {
    public Dictionary<int, Block> blocks;
    public int blockMinY, blockMaxY; // This affects Linecasting for CameraController, and could help optimize lots of ugly tests

    public BlockColumn() {
        blocks = new Dictionary<int, Block>();
    }
    /// <summary>
    /// While loading, metadata is not recalculated. The loader must call CalcColumnMetadata itself
    /// once the column is filled, or min and max stay stale.
    /// </summary>
    public void Register(Block b, int y) {
        blocks[y] = b;
        // because save data won't recreate columns yet, its faster to do this all at once
        if ( ! GameManager.isLoading ) {
            CalcColumnMetadata();
        }
    }
    public void Remove(int y) {
        blocks.Remove(y);
        if ( !GameManager.isLoading ) {
            CalcColumnMetadata();
        }
    }

    public IEnumerator<Block> GetEnumerator() {
        foreach (KeyValuePair<int, Block> b in blocks) {
            yield return b.Value;
        }
    }

    /// <summary>
    /// An empty column falls back to the full range, -maxY to maxY. Keys at or above maxY are
    /// ignored. If every key is ignored, min stays int.MaxValue and max stays int.MinValue.
    /// </summary>
    public void CalcColumnMetadata() {
        if ( blocks.Count == 0 ) {
            blockMinY = -BlockManager.maxY;
            blockMaxY = BlockManager.maxY;
            return;
        } 
        blockMinY = int.MaxValue;
        blockMaxY = int.MinValue;
        foreach (KeyValuePair<int, Block> b in blocks) {
            int y = b.Key;
            if ( y < BlockManager.maxY ) {
                if ( y < blockMinY ) {
                    blockMinY = y;
                }
                if ( y > blockMaxY ) {
                    blockMaxY = y;
                }
            }
        }
    }
}
