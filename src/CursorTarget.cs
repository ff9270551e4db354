/*
 * Records what the cursor is pointing at: the hit GameObject, the components resolved from it, the
 * three structure slots of one block, and two grid positions (actionPosition and hitPos).
 * SetFromCursor fills these from a CustomCursor's hit data and picks the positions by the kind of
 * object hit. SetTarget fills them from a BehaviorTarget without any hit data, Clear resets them,
 * and CopyFrom duplicates another target. MatchesPotentialTarget and Matches compare a stored
 * target with a fresh hit or another target, using the same position helpers that SetFromCursor
 * uses. Title, GetActionStructure, TargetNode and GetTarget only read the stored fields.
 */
using UnityEngine;

[System.Serializable]
public class CursorTarget
{
    /// <summary>
    /// These tags are compared with CompareTag on the hit object; they are static and writable, so
    /// a change affects every CursorTarget.
    /// </summary>
    public static string terrainTag = "Terrain";
    public static string gridOverlayTag = "GridOverlay";
    public static string waterTag = "Water";
    public static string pipeTag = "Pipe";
    
    /// <summary>
    /// Set true by SetTarget and by SetFromCursor whenever the hit object is non-null; Title, the
    /// Matches overloads, SearchOriginPos, TargetNode and ToString return defaults while it is
    /// false.
    /// </summary>
    public bool isAssigned = false;
    public GameObject gameObject;
    public TerrainContainer terrainContainer;
    public BehaviorTarget behaviorTarget;
    public InteractiveMenuElement menuElement;
    public ItemSource itemSource;
    public ItemConveyor conveyor;
    public ItemAgent agent;
    public Building building;

    /// <summary>
    /// The three slots mirror a Block's structure, pathStructure and overlayStructure and are
    /// usually loaded together from one block.
    /// </summary>
    public Structure structure;
    public Structure overlayStructure;
    public Structure pathStructure;

    public bool isActionIconTarget;
    public bool isMenuTarget;
    public ItemType actionIconItem;
    public PreviewType actionIconAction;
    
    // Note: This is based off the unity bug spot, not the interaction target
    public GridPos actionPosition;
    /// <summary>
    /// This will be synonomous with action position unless there is something funky going on where you are dragging a remote drone, mouse is hovering over an icon above a structure, building etc.
    /// </summary>
    public GridPos hitPos;
    /// <summary>
    /// For grid-overlay and water hits the cursor's height is replaced by the position's y or by
    /// sea level.
    /// </summary>
    public int cursorHitGridY = 0;
    /// <summary>
    /// 8 is treated as a hit on the top face. 0 to 3 choose which axis BlockHitPosFromVector floors
    /// or ceils. SetTarget stores -1 and Clear stores 0.
    /// </summary>
    public int cursorHitDir = 0;

    public Vector3 WorldVector()
    {
        // Same result as ArrowTargetPosition.
        return ArrowTargetPosition();
    }

    public Vector3 ArrowTargetPosition()
    {
        // With no hit object this returns the origin even if actionPosition is set.
        if (null == gameObject)
        {
            return Vector3.zero;
        }
        // A behaviour target supplies its own arrow point in preference to the grid cell.
        if (null != behaviorTarget)
        {
            return behaviorTarget.ArrowTargetPosition();
        }
        return actionPosition.WorldVector;
    }    

    public Block GetHitBlock()
    {
        // Reads the block at hitPos, which can differ from the block at actionPosition that
        // GetActionBlock reads.
        return BlockManager.Instance.GetBlock(hitPos);
    }

    public string Title()
    {
        // Priority is behaviour target, then overlay, then path, then main structure; an
        // unassigned target or one with all four empty falls through to the "None" text.
        if (isAssigned)
        {
            if (null != behaviorTarget)
            {
                return behaviorTarget.Title();
            }
            else if(null != overlayStructure)
            {
                return overlayStructure.Title();
            }
            else if (null != pathStructure)
            {
                return pathStructure.Title();
            }
            else if (null != structure)
            {
                return structure.Title();
            }
        }
        return TextDisplay.Text("None");
    }
    public Block GetActionBlock()
    {
        return BlockManager.Instance.GetBlock(actionPosition);
    }
    public bool IsLogicTarget()
    {
        // The null test means a cleared target is never a logic, terrain or water target.
        return null != gameObject && gameObject.CompareTag(gridOverlayTag);
    }
    public bool IsTerrainTarget()
    {
        return null != gameObject && gameObject.CompareTag(terrainTag);
    }
    public bool IsWaterTarget()
    {
        return null != gameObject && gameObject.CompareTag(waterTag);
    }
    public Structure GetActionStructure()
    {
        // Returns null when no block exists at actionPosition.
        Block actionBlock = GetActionBlock();
        if (null == actionBlock)
        {
            return null;
        }
        // A path structure on the action block wins over that block's main structure.
        if (null != actionBlock.pathStructure)
        {
            return actionBlock.pathStructure;
        }
        return actionBlock.structure;
    }
    public bool Matches(CursorTarget otherTarget)
    {
        // Terrain, grid-overlay and water objects each cover many cells, so for them the same
        // GameObject is not enough and the action positions decide. For example, two hits on one
        // terrain at (3,0,5) and (4,0,5) do not match. This branch does not consult isAssigned.
        if (gameObject == otherTarget.gameObject)
        {
            if (IsTerrainTarget() || IsLogicTarget() || IsWaterTarget())
            {
                return actionPosition.Matches(otherTarget.actionPosition);
            }
        }


        // Other objects match only when this target is assigned, the objects are the same, and
        // both hit height and hit direction agree.
        return isAssigned && gameObject == otherTarget.gameObject && cursorHitGridY == otherTarget.cursorHitGridY && cursorHitDir == otherTarget.cursorHitDir;
    }

    public bool Matches(BehaviorTarget otherBehaviorTarget)
    {
        // Both overloads require isAssigned, so an unassigned target never matches, not even a
        // null argument.
        return isAssigned && behaviorTarget == otherBehaviorTarget;
    }
    public bool Matches(GameObject otherGameObject)
    {
        return isAssigned && gameObject == otherGameObject;
    }

    public void Clear()
    {
        // Clears every reference and position. Note that cursorHitDir goes to 0 here but to -1 in
        // SetTarget.
        isAssigned = false;
        gameObject = null;
        behaviorTarget = null;
        itemSource = null;
        conveyor = null;
        agent = null;
        terrainContainer = null;
        menuElement = null;
        building = null;

        structure = null;
        overlayStructure = null;
        pathStructure = null;
        
        isActionIconTarget = false;
        isMenuTarget = false;
        actionIconAction = PreviewType.None;
        actionIconItem = ItemType.None;
        cursorHitGridY = 0;
        cursorHitDir = 0;
        actionPosition = GridPos.Zero;
        hitPos = GridPos.Zero;
    }

    

    public bool MatchesPotentialTarget(CustomCursor c)
    {
        // Tells whether the cursor's current hit still describes this target. Both empty counts as
        // a match, and a different hit object is never a match.
        if(null == c.cursorHitObject && null == gameObject)
        {
            return true;
        }
        else if (gameObject == c.cursorHitObject && IsTerrainTarget() )
        {
            // if this is terrain, we also need to match the position
            return TerrainPosFromCursorHit(c).Matches(actionPosition);
        }
        else if (gameObject == c.cursorHitObject && IsWaterTarget())
        {
            // Water and the grid-overlay layers recompute the position with the same helpers
            // SetFromCursor uses, so the comparison is like-for-like with actionPosition.
            return WaterPosFromVector(c.cursorHitVector).Matches(actionPosition);
        }
        else if (gameObject == c.cursorHitObject && IsLogicTarget())
        {
            // The grid-overlay layer is read from the menu at comparison time. If the overlay
            // changed since SetFromCursor, the recomputed y can differ from the stored one.
            if(Menu.Instance.OverlayState() == StructureOverlayLayer.Steam)
            {
                return SteamPosFromVector(c.cursorHitVector).Matches(actionPosition);
            }
            else if (Menu.Instance.OverlayState() == StructureOverlayLayer.Omni)
            {
                return OmniPosFromVector(c.cursorHitVector).Matches(actionPosition);
            }
            else if (Menu.Instance.OverlayState() == StructureOverlayLayer.Mana)
            {
                return LogicPosFromVector(c.cursorHitVector).Matches(actionPosition);
            }
            else
            {
                return GridPosFromVector(c.cursorHitVector, c.cursorHitNormal).Matches(actionPosition);
            }
        }
        else if (gameObject == c.cursorHitObject)
        {
            // Structures using the block cursor on the same object match only on hit direction.
            if(null != structure && Structure.UsesBlockCursor(structure.type))
            {
                return c.cursorHitDir == cursorHitDir;
            }
            // When buildings are treated as blocks, SetFromCursor stored hitPos from
            // BlockHitPosFromVector, so the same conversion is repeated here, together with the
            // direction.
            if(null != building && TreatBuildingsAsBlocks(c))
            {
                return BlockHitPosFromVector(c.cursorHitVector, c.cursorHitDir, c.cursorHitGridHeight).Matches(hitPos) && (c.cursorHitDir == cursorHitDir);
            }
            // Any other same-object hit is a match whatever the hit point.
            return true;
        }
        return false;
        
    }

    public bool TreatBuildingsAsBlocks(CustomCursor testCursor)
    {
        // Depends only on the structure type the cursor is placing, not on the building that was
        // hit.
        return Structure.CanBePlacedMidair(testCursor.cursorStructureType);
    }

    public GridPos WaterPosFromVector(Vector3 v)
    {
        // x and z are rounded to the nearest cell and y is pinned to sea level. For example, (2.4,
        // 7.9, -1.6) gives (2, seaLevelBlockY, -2).
        int x = Mathf.RoundToInt(v.x);
        int z = Mathf.RoundToInt(v.z);
        return new GridPos(x, BlockManager.seaLevelBlockY, z);
    }
    public GridPos LogicPosFromVector(Vector3 v)
    {
        // Same rounding as the water helper, with y fixed to the mana layer instead.
        int x = Mathf.RoundToInt(v.x);
        int z = Mathf.RoundToInt(v.z);
        return new GridPos(x, GridPos.manaLayer, z);
    }

    public GridPos BlockHitPosFromVector(Vector3 v, int hitDir, int gridHeight)
    {
        // x and z start rounded and y is taken as given; the hit direction then replaces one axis
        // with floor or ceiling.
        int x = Mathf.RoundToInt(v.x);
        int y = gridHeight;
        int z = Mathf.RoundToInt(v.z);

        
        
        // This puts a point near a face on a fixed side of that face, chosen by direction rather
        // than by the nearer integer. For example, z 4.6 gives 4 for direction 0 instead of 5, and
        // z 4.4 gives 5 for direction 2 instead of 4. Any other direction, including 8, keeps the
        // rounded values.
        if(hitDir == 0)
        {
            z = Mathf.FloorToInt(v.z);
        }
        if (hitDir == 1)
        {
            x = Mathf.FloorToInt(v.x);
        }
        if (hitDir == 2)
        {
            z = Mathf.CeilToInt(v.z);
        }
        if (hitDir == 3)
        {
            x = Mathf.CeilToInt(v.x);
        }

        return new GridPos(x, y, z);
    }
    public GridPos GridPosFromVector(Vector3 v, Vector3 normal)
    {
        int x = Mathf.RoundToInt(v.x);
        // Dividing by GridPos.blockHeight turns world height into block rows before rounding; x
        // and z are rounded as in the other helpers.
        int y = Mathf.RoundToInt(v.y / (GridPos.blockHeight));
        int z = Mathf.RoundToInt(v.z);
        return new GridPos(x, y, z);
    }

    public GridPos SteamPosFromVector(Vector3 v)
    {
        // Steam and omni positions round x and z the same way and fix y to their own layer
        // constant.
        int x = Mathf.RoundToInt(v.x);
        int z = Mathf.RoundToInt(v.z);
        return new GridPos(x, GridPos.steamLayer, z);
    }
    public GridPos OmniPosFromVector(Vector3 v)
    {
        int x = Mathf.RoundToInt(v.x);
        int z = Mathf.RoundToInt(v.z);
        return new GridPos(x, GridPos.omniLayer, z);
    }

    public static GridPos TerrainPosFromCursorHit(CustomCursor c)
    {
        int x =  Mathf.RoundToInt(c.cursorHitVector.x);
        int z = Mathf.RoundToInt(c.cursorHitVector.z);
        // Block placement and the raise and lower block tools take the row that contains the hit
        // point. Floor rather than round keeps any point inside a row on that row.
        if (c.cursorStructureCursorType == StructureCursorType.Block || c.cursorTool == CursorTool.BlockDown || c.cursorTool == CursorTool.BlockUp)
        {
            
            int similarBlockY = Mathf.FloorToInt(c.cursorHitVector.y / GridPos.blockHeight);
            return new GridPos(x, similarBlockY, z);
        }
        // The other cases use the terrain column at the rounded x and z; with no column the result
        // is the origin.
        TerrainColumn tCol = BlockManager.Instance.GetTerrain(x, z);
        if (null == tCol)
        {
            return GridPos.Zero;
        }
        // When a building is being placed, the row holding the column's globalMax is used;
        // otherwise the column's lowest block row is used.
        if (c.cursorBuildingType != BuildingType.None)
        {
            int similarBlockY = Mathf.FloorToInt(tCol.globalMax / GridPos.blockHeight);
            return new GridPos(x, similarBlockY, z);
        }
        else
        {
            return new GridPos(x, tCol.globalMinBlockY, z);
        }
    }

    public void CopyFrom(CursorTarget other)
    {
        // A field-for-field copy: components and structures are shared with the other target, not
        // duplicated.
        isAssigned = other.isAssigned;
        gameObject = other.gameObject;
        terrainContainer = other.terrainContainer;
        menuElement = other.menuElement;
        behaviorTarget = other.behaviorTarget;
        itemSource = other.itemSource;
        conveyor = other.conveyor;
        agent = other.agent;
        building = other.building;

        structure = other.structure;
        overlayStructure = other.overlayStructure;
        pathStructure = other.pathStructure;


        isActionIconTarget = other.isActionIconTarget;
        isMenuTarget = other.isMenuTarget;
        actionIconItem = other.actionIconItem;
        actionIconAction = other.actionIconAction;
        actionPosition = other.actionPosition;
        hitPos = other.hitPos;
        cursorHitGridY = other.cursorHitGridY;
        cursorHitDir = other.cursorHitDir;
    }

    public void OnBehaviorStartRemoved()
    {
        // Has the behaviour target recompute its outline; it does nothing when there is no
        // behaviour target.
        if(null != behaviorTarget)
        {
            behaviorTarget.CalcOutlineDisplay();
        }
    }

    

    private void LoadTargetsFromBehaviorTarget(BehaviorTarget otherTarget)
    {
        // The item-source test reads the argument, while the conveyor, agent and building tests
        // read the behaviorTarget field. Both callers assign behaviorTarget to the same object
        // before calling. A null target leaves all four null.
        if (otherTarget is ItemSource)
        {
            itemSource = (ItemSource)otherTarget;
        }
        else
        {
            itemSource = null;
        }
        if (behaviorTarget is ItemConveyor)
        {
            conveyor = (ItemConveyor)behaviorTarget;
        }
        else
        {
            conveyor = null;
        }
        if (behaviorTarget is ItemAgent)
        {
            agent = (ItemAgent)behaviorTarget;
        }
        else
        {
            agent = null;
        }
        if (behaviorTarget is Building)
        {
            building = (Building)behaviorTarget;
        }
        else
        {
            building = null;
        }
    }
    public void SetTarget(BehaviorTarget otherTarget)
    {
        // otherTarget is dereferenced here, so it must not be null.
        gameObject = otherTarget.gameObject;
        isAssigned = true;
        isMenuTarget = false;
        menuElement = null;

        behaviorTarget = otherTarget;
        LoadTargetsFromBehaviorTarget(otherTarget);

        isActionIconTarget = false;
        actionIconItem = ItemType.None;
        actionIconAction = PreviewType.None;

        // No structure slots are read from the behaviour target, and the positions are reset to
        // the origin.
        structure = null;
        overlayStructure = null;
        pathStructure = null;
        terrainContainer = null;
        cursorHitGridY = 0;
        // -1 differs from any direction that Matches could compare against a cursor-set target.
        cursorHitDir = -1;
        actionPosition = GridPos.Zero;
        hitPos = GridPos.Zero;
    }
    private bool TryReadStructures(GameObject testObject)
    {
        // Returns false and leaves the slots untouched when there is no object, no Structure
        // component, or a Structure without a block (logged).
        if(null == testObject)
        {
            return false;
        }
        Structure testStructure = testObject.GetComponent<Structure>();
        if (null != testStructure)
        {
            if(null == testStructure.block)
            {
                Debug.Log("No block on " + testStructure);
                return false;
            }
            // All three slots come from the hit structure's block, so hitting any one of a block's
            // structures loads all of them.
            structure = testStructure.block.structure;
            pathStructure = testStructure.block.pathStructure;
            overlayStructure = testStructure.block.overlayStructure;
            return true;
        }
        return false;
    }
    public void SetFromCursor(CustomCursor c)
    {
        gameObject = c.cursorHitObject;
        // An empty hit clears the whole target and leaves it unassigned.
        if (null == gameObject)
        {
            Clear();
            return;
        }

        isAssigned = true;
        isMenuTarget = c.isOverMenus;
        behaviorTarget = gameObject.GetComponent<BehaviorTarget>();
        LoadTargetsFromBehaviorTarget(behaviorTarget);

        TargetItemIcon cursorIcon = null;
        TargetInventoryPanel inventoryPanel = null;
        // Icon and inventory-panel components are only looked up when nothing else claims the
        // object; they feed the last branches below.
        if (null == behaviorTarget && !IsTerrainTarget())
        {
            cursorIcon = gameObject.GetComponent<TargetItemIcon>();
            inventoryPanel = gameObject.GetComponent<TargetInventoryPanel>();
        }

        // Icon and structure data from the previous hit are reset before reading the new one.
        isActionIconTarget = false;
        actionIconItem = ItemType.None;
        actionIconAction = PreviewType.None;

        structure = null;
        overlayStructure = null;
        pathStructure = null;
        terrainContainer = null;

        bool success = TryReadStructures(gameObject);
        // try to find structures behind a pipe
        if(!success && gameObject.CompareTag(pipeTag) && null != gameObject.transform.parent)
        {
            success = TryReadStructures(gameObject.transform.parent.gameObject);
        }

        // Taken from the cursor here; several branches below replace one or both.
        cursorHitGridY = c.cursorHitGridHeight;
        cursorHitDir = c.cursorHitDir;

        // rather than just hitting a terrain column, if we are mousing over an actual terrain, also check for a structure
        if (IsTerrainTarget())
        {
            // Taken together, the two tests run the position lookup only for tools other than
            // BlockUp, BlockDown, FlattenUp, FlattenDown and Move. That lookup also replaces
            // behaviorTarget with the cell's item source.
            if(c.cursorTool != CursorTool.Move || null == c.SinglePickedUpTarget())
            {
                if ((c.cursorTool != CursorTool.BlockUp && c.cursorTool != CursorTool.BlockDown && c.cursorTool != CursorTool.FlattenUp && c.cursorTool != CursorTool.FlattenDown && c.cursorTool != CursorTool.Move))
                {
                    LoadTargetsFromPosition(TerrainPosFromCursorHit(c));
                }
            }
        }


        if (null != structure)
        {
            // Decides whether a hit lands on the position the structure reports for that hit
            // direction, or on the structure's own block.
            bool topHitUsesHitStructure = false;

            if(c.cursorTool == CursorTool.RemoveBlock || c.cursorTool == CursorTool.RemoveBlockFilter)
            {
                // For the removal tools this applies only to a top hit when the block above holds
                // a path structure.
                if(cursorHitDir == 8)
                {
                    Block upBlock = BlockManager.Instance.GetBlock(structure.block.Position.Up);
                    if(null != upBlock && null != upBlock.pathStructure)
                    {
                        topHitUsesHitStructure = true;
                    }                    
                }
                
            }
            else if (c.cursorStructureCursorType == StructureCursorType.Block)
            {
                topHitUsesHitStructure = true;
            }
            // Hit top + structure path has top connection vertically
            else if(cursorHitDir == 8 && Structure.PathTypeForStructureTop(structure.type) != NavPathType.None) 
            {
                topHitUsesHitStructure = true;
            }

            if (topHitUsesHitStructure)
            {
                // The structure reports the cell for this direction; otherwise its own block is
                // the action position.
                actionPosition = structure.ActionPosForCursorHit(cursorHitDir);
            }
            else
            {
                actionPosition = structure.block.Position;
            }
            // hitPos stays on the structure's own block whichever action position was chosen.
            hitPos = structure.block.Position;
            
            // Selecting or removing resources on the top of a structure at row -1 redirects the
            // behaviour target to the item source of the neighbouring block in direction 8. The
            // structure slots stay set.
            if ((c.cursorTool == CursorTool.Select || c.cursorTool == CursorTool.RemoveResource) && (cursorHitDir == 8 && hitPos.y == -1))
            {
                Block sourceBlock = structure.block.NeighborBlock(8);
                if (null != sourceBlock)
                {
                    itemSource = sourceBlock.itemSource;
                    behaviorTarget = sourceBlock.itemSource;
                    return;
                }
            }
        }
        else
        {
            // Without a main structure, the first non-empty of overlay, path, item source,
            // building and conveyor wins. After those come the terrain, grid-overlay and water
            // tags, then icon, panel and a default.
            if(null != overlayStructure)
            {
                actionPosition = overlayStructure.block.Position;
                hitPos = overlayStructure.block.Position;
                return;
            }
            else if (null != pathStructure)
            {
                // If we have an anchor on this structure in the direction we are hitting it from, we want to treat the block between the structures as the target
                if(Structure.HasExternalAnchorInGlobalDir(pathStructure.type, cursorHitDir, pathStructure.facingDir))
                {
                    actionPosition = pathStructure.ActionPosForCursorHit(cursorHitDir);
                }
                else
                {
                    actionPosition = pathStructure.block.Position;
                }
                
                hitPos = pathStructure.block.Position;
                return;
            }
            else if (null != itemSource)
            {
                // An item-source hit also loads all three structure slots from the source's block.
                structure = itemSource.block.structure;
                overlayStructure = itemSource.block.overlayStructure;
                pathStructure = itemSource.block.pathStructure;
                
                actionPosition = itemSource.block.Position;
                hitPos = itemSource.block.Position;
                return;
            }
            else if (null != building)
            {
                if(null == building.block)
                {
                    // Returns with the positions and hit data unchanged from the earlier steps.
                    Debug.LogWarning("hit null building block on setFromCursor");
                    return;
                }
                if(TreatBuildingsAsBlocks(c))
                {
                    // For midair placement, hitPos is the hit block and actionPosition is the
                    // neighbouring cell in the hit direction. The height follows that neighbour,
                    // and the structure slots are kept.
                    hitPos = BlockHitPosFromVector(c.cursorHitVector, c.cursorHitDir, c.cursorHitGridHeight);
                    actionPosition = hitPos.Offset(c.cursorHitDir);
                    cursorHitGridY = actionPosition.y;
                    // we DONT want to clear out structures or source blocks
                    return;
                }
                else
                {
                    actionPosition = building.block.Position;
                    hitPos = building.block.Position;
                    cursorHitGridY = actionPosition.y;
                    // Otherwise the building's own block is used, and the hit is recorded as a top
                    // hit at its row.
                    cursorHitDir = 8;
                    return;
                }
                
            }
            else if (null != conveyor)
            {
                // A conveyor without an occupied node falls back to the origin.
                if(null != conveyor.occupiedNode)
                {
                    actionPosition = conveyor.occupiedNode.position;
                    hitPos = conveyor.occupiedNode.position;
                }
                else
                {
                    actionPosition = GridPos.Zero;
                    hitPos = GridPos.Zero;
                }                
                cursorHitGridY = actionPosition.y;
                cursorHitDir = 8;
                return;
            }
            else if (IsTerrainTarget())
            {
                // actionPosition depends on the tool, as in TerrainPosFromCursorHit. hitPos keeps
                // the cursor's grid height unless the combined fill data there is irregular, in
                // which case it takes the action position's y as well.
                GridPos pos = TerrainPosFromCursorHit(c);
                actionPosition = pos;
                hitPos = new GridPos(pos.x, c.cursorHitGridHeight, pos.z);

                FillData testData = BlockManager.Instance.CombinedFillDataForPos(actionPosition);
                if(testData.IsIrregular())
                {
                    hitPos = actionPosition;
                }


            }
            else if (IsLogicTarget())
            {
                // The grid-overlay layer shown in the menu fixes the y of the position; the
                // structures at that cell are then loaded.
                GridPos pos;
                
                if (Menu.Instance.OverlayState() == StructureOverlayLayer.Steam)
                {
                    pos = SteamPosFromVector(c.cursorHitVector);
                }
                else if (Menu.Instance.OverlayState() == StructureOverlayLayer.Omni)
                {
                    pos = OmniPosFromVector(c.cursorHitVector);
                }
                else if (Menu.Instance.OverlayState() == StructureOverlayLayer.Mana)
                {
                    pos = LogicPosFromVector(c.cursorHitVector);
                }
                else
                {
                    pos = GridPosFromVector(c.cursorHitVector, c.cursorHitNormal);
                }

                actionPosition = pos;
                hitPos = new GridPos(pos.x, c.cursorHitGridHeight, pos.z);

                LoadTargetsFromEtherGrid();

            }
            else if (IsWaterTarget())
            {
                GridPos pos = WaterPosFromVector(c.cursorHitVector);
                actionPosition = pos;
                hitPos = new GridPos(pos.x, c.cursorHitGridHeight, pos.z);
                // The hit is recorded as a top hit at sea level, not at the cursor's height.
                cursorHitGridY = BlockManager.seaLevelBlockY;
                cursorHitDir = 8;

                int minY = BlockManager.Instance.GetTerrainGlobalMinY(pos.x, pos.z);
                // Scans down from sea level to the terrain's lowest row. The first existing block
                // supplies the item source, which may be null, and the scan stops there.
                for (int i = actionPosition.y; i >= minY; i--)
                {
                    Block testBlock = BlockManager.Instance.GetBlock(pos.x, i, pos.z);
                    if(null != testBlock)
                    {
                        behaviorTarget = testBlock.itemSource;
                        itemSource = testBlock.itemSource;
                        return;
                    }
                }
            }
            else if (null != cursorIcon)
            {
                // The icon's row supplies the behaviour target. building.block is read without a
                // null test, so the displayed target must carry a Building.
                isActionIconTarget = true;
                actionIconItem = cursorIcon.itemType;
                actionIconAction = cursorIcon.ActionPreviewType();
                behaviorTarget = cursorIcon.parentTargetRow.displayedTarget;
                building = cursorIcon.parentTargetRow.displayedTarget.GetComponent<Building>();
                actionPosition = building.block.Position;
                cursorHitDir = 8;
                cursorHitGridY = actionPosition.y;
                return;

            }
            else if (null != inventoryPanel)
            {
                // The panel's displayed target is used both as behaviour target and as building,
                // and its block gives the action position.
                behaviorTarget = inventoryPanel.displayedTarget;
                building = inventoryPanel.displayedTarget;
                actionPosition = building.block.Position;
                cursorHitDir = 8;
                cursorHitGridY = actionPosition.y;
                return;
            }
            else
            {
                // Anything else is a top hit at the origin.
                actionPosition = GridPos.Zero;
                hitPos = GridPos.Zero;
                cursorHitGridY = actionPosition.y;
                cursorHitDir = 8;
            }
        }        
    }

    private void LoadTargetsFromEtherGrid()
    {
        // When no block exists at the action position, the slots stay null from the reset in
        // SetFromCursor.
        Block etherBlock = BlockManager.Instance.GetBlock(actionPosition);
        if(null != etherBlock)
        {
            structure = etherBlock.structure;
            overlayStructure = etherBlock.overlayStructure;
            pathStructure = etherBlock.pathStructure;
        }

    }

    /// <summary>
    /// Hits things like belt junctions for marker layer, but not things like ore drills, transmutation chambers, or empty layers etc. 
    /// </summary>
    public bool CanSendLogic()
    {
        
        // Only the overlay slot counts; a logic structure in the main slot does not.
        return null != overlayStructure && overlayStructure is LogicStructure;
    }
    /// <summary>
    /// Finds marker structures; defaults to structures
    /// </summary>
    public LogicStructure GetLogicStructure()
    {
        // The overlay slot is checked before the main slot, and the path slot is never checked.
        if(null != overlayStructure && overlayStructure is LogicStructure)
        {
            return (LogicStructure)overlayStructure;
        }
        if(null != structure && structure is LogicStructure)
        {
            return (LogicStructure)structure;
        }
        return null;
    }

    private void LoadTargetsFromPosition(GridPos pos)
    {
        // All four references are replaced only when a block exists; behaviorTarget becomes the
        // item source, or null. The terrain container is always looked up from x and z.
        Block testBlock = BlockManager.Instance.GetBlock(pos);
        if(null != testBlock)
        {
            structure = testBlock.structure;
            overlayStructure = testBlock.overlayStructure;
            pathStructure = testBlock.pathStructure;
            itemSource = testBlock.itemSource;
            behaviorTarget = itemSource;
        }
        terrainContainer = TerrainManager.GetContainerForGlobalCoord(pos.x, pos.z);
    }
        
    public GridPos SearchOriginPos()
    {
        // Returns the origin when the target is unassigned or when no nav data exists at the
        // action position.
        if (!isAssigned)
        {
            return GridPos.Zero;
        }

        NavData testData = TargetNode();
        if (null != testData)
        {
            return testData.position;
        }
        return GridPos.Zero;
    }

    public NavData TargetNode()
    {
        if (!isAssigned)
        {
            return null;            
        }
        // Looks up nav data at actionPosition, not at hitPos.
        return NavManager.Instance.GetData(actionPosition);
    }

    public override string ToString()
    {
        if (!isAssigned)
        {
            return "Unassigned";
        }
        // Icon targets print their action and item; otherwise the behaviour target is used, or
        // else the action position.
        if (isActionIconTarget)
        {
            return actionIconAction + " " + actionIconItem;
        }
        if (null != behaviorTarget)
        {
            return behaviorTarget.ToString();
        }
        return actionPosition.ToString();
    }

    /// <summary>
    /// Tells whether the target is structure/overlaystructure/behavior, so the highlight has to move itself out of the way
    /// </summary>
    public bool IsTargetingPrimaryHighlightObject()
    {
        // Any behaviour or overlay counts; a plain structure or path only when it reports itself as
        // a primary highlight object.
        return null != behaviorTarget || null!= overlayStructure || (null != structure && structure.IsPrimaryHighlightObject()) || (null != pathStructure && pathStructure.IsPrimaryHighlightObject());
    }

    public Structure GetTarget(StructureType type)
    {
        // The type picks the slot to check, and the slot's structure is returned only when its
        // type matches exactly; otherwise the result is null.
        if (Structure.IsOverlay(type))
        {
            if(null != overlayStructure && overlayStructure.type == type)
            {
                return overlayStructure;
            }
        } 
        else if (Structure.IsPath(type))
        {
            if(null != pathStructure && pathStructure.type == type)
            {
                return pathStructure;
            }
        }
        else
        {
            if(null != structure && structure.type == type)
            {
                return structure;
            }
        }
        return null;
    }

    public Structure StructureWithCategory(StructureCategory category)
    {
        // Any category other than Path or Overlay returns the main structure slot.
        switch (category)
        {
            case StructureCategory.Path: return pathStructure;
            case StructureCategory.Overlay: return overlayStructure;
            default: return structure;
        }
    }
}
