/*
 * Selects and deletes item sources or structure components in a cursor area, pricing the removal
 * first. The mode is held in cursorTool: RemoveResource targets item sources, RemoveBlock targets
 * any overlay, path or main structure, and RemoveBlockFilter narrows removal to the structure type
 * picked under the cursor. LoadState records the centre, the mode and optionally a new filter,
 * then rebuilds the position set and the cost. The tile checks and highlighting all read that
 * stored state, so LoadState must run first. CursorRemoveItemSource reloads the set, charges the
 * cost and deletes the matching components.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemoveResourceTool
{
    private BlockManager bm => BlockManager.Instance;
    /// <summary>
    /// Centre from the last LoadState; OnActionDown uses its height.
    /// </summary>
    private GridPos centerPos;
    private HashSet<GridPos> tempGridPosSet;
    public ItemList currentCost;
    private CursorTool cursorTool;
    /// <summary>
    /// Structure type chosen by CalcRemoveStructureFilter; it is StructureType.None after Reset or
    /// when the block under the cursor has nothing to pick.
    /// </summary>
    private StructureType removeStructureFilter;

    public RemoveResourceTool()
    {
        currentCost = new ItemList();
        tempGridPosSet = new HashSet<GridPos>();
    }

    public bool IsHighlightedPosition(GridPos testPos)
    {
        // A cell is highlighted only if it is in the current set and still has something the
        // current mode can delete.
        return tempGridPosSet.Contains(testPos) && HasDeletableComponent(testPos);
    }

    public void Reset()
    {
        removeStructureFilter = StructureType.None;
        cursorTool = CursorTool.None;
    }

    private void CalcRemoveStructureFilter(GridPos testPos)
    {
        // The filter and the straight-line restriction are both reset on every call, so only
        // OnActionDown turns the restriction back on.
        removeStructureFilter = StructureType.None;
        CustomCursor.Instance.restrictSelectionStraightLine = false;
        if (cursorTool == CursorTool.RemoveBlockFilter)
        {
            Block b = BlockManager.Instance.GetBlock(testPos);
            if (null != b)
            {
                // Priority order is a deletable overlay, then a path, then the main structure; a
                // non-deletable overlay is passed over so that a path or structure beneath it can
                // set the filter.
                if (null != b.overlayStructure && b.overlayStructure.IsDeletable())
                {
                    removeStructureFilter = b.overlayStructure.type;
                }
                else if (null != b.pathStructure)
                {
                    removeStructureFilter = b.pathStructure.type;
                }
                else if (null != b.structure)
                {
                    removeStructureFilter = b.structure.type;
                }
            }
        }
    }

    public void LoadState(GridPos actionPos, int actionRadius, CursorTool toolType, bool reloadStructureFilter)
    {
        centerPos = actionPos;
        cursorTool = toolType;
        // Passing false keeps the filter from an earlier call, as CursorRemoveItemSource does.
        if (reloadStructureFilter)
            CalcRemoveStructureFilter(actionPos);

        tempGridPosSet.Clear();
        if (actionRadius == 0)
        {
            tempGridPosSet.Add(actionPos);
            // A single cell below sea level also takes the sea-level cell above it, whatever the
            // mode; e.g. y = -2 with sea level 0 adds (x, 0, z).
            if (actionPos.y < BlockManager.seaLevelBlockY)
            {
                tempGridPosSet.Add(actionPos.WithHeight(BlockManager.seaLevelBlockY));
            }
        }
        else
        {
            for (int dx = -actionRadius; dx <= actionRadius; ++dx)
            {
                for (int dz = -actionRadius; dz <= actionRadius; ++dz)
                {
                    Coord c = new Coord(actionPos.x + dx, actionPos.z + dz);
                    if (TerrainManager.HasPurchased(c.x, c.z))
                    {
                        int globalMinY = bm.GetTerrainGlobalMinY(c.x, c.z);
                        tempGridPosSet.Add(new GridPos(c.x, globalMinY, c.z));

                        // Need to add surface too
                        if (cursorTool == CursorTool.RemoveResource && globalMinY < BlockManager.seaLevelBlockY)
                        {
                            // In area mode only RemoveResource adds the sea-level cell, so cells
                            // at sea level above submerged terrain are also gathered.
                            tempGridPosSet.Add(new GridPos(c.x, BlockManager.seaLevelBlockY, c.z));
                        }
                    }
                }
            }
        }

        currentCost.Clear();
        if (GameManager.Instance.creativeMode)
            return;
        // RemoveResource adds the item-specific removal cost of each item source; block modes add
        // one per-cursor cost per matching component, so a block with a matching overlay, path and
        // structure is charged three times.
        ItemList perCursorCost = Crafting.GetCachedCursorToolCost(cursorTool);
        foreach (GridPos pos in tempGridPosSet)
        {
            Block b = bm.GetBlock(pos);

            if (null != b)
            {
                if (cursorTool == CursorTool.RemoveResource)
                {
                    if (null != b.itemSource)
                    {
                        currentCost.AddList(Crafting.GetCachedRemoveItemCost(b.itemSource.item));
                    }
                }
                else if (cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
                {
                    // An overlay counts only when it also reports IsDeletable, the same rule
                    // HasDeletableComponent and CursorRemoveItemSource apply.
                    if (null != b.overlayStructure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.overlayStructure.type) && b.overlayStructure.IsDeletable())
                    {
                        currentCost.AddList(perCursorCost);
                    }
                    if (null != b.pathStructure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.pathStructure.type))
                    {
                        currentCost.AddList(perCursorCost);
                    }
                    if (null != b.structure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.structure.type))
                    {
                        currentCost.AddList(perCursorCost);
                    }
                }
            }
        }
    }

    /// <summary>
    /// RemoveResource ignores targets that carry a building or an agent.
    /// </summary>
    public InvalidReason TargetActionResult(CursorTarget target)
    {
        if (cursorTool == CursorTool.RemoveResource)
        {
            if (null != target.building || null != target.agent)
            {
                return InvalidReason.Ignore;
            }
        }
        if (!target.isAssigned)
        {
            return InvalidReason.Ignore;
        }
        // Succeeds if any cell in the current set is actionable, so an area with a single
        // removable cell is accepted; otherwise the result for the target's own action position
        // decides.
        foreach (GridPos testPos in tempGridPosSet)
        {
            if (TileActionResult(testPos) == InvalidReason.None)
            {
                return InvalidReason.None;
            }
        }
        return TileActionResult(target.actionPosition);
    }

    public InvalidReason TileActionResult(GridPos testPos)
    {
        // Cells with nothing deletable in the current mode give Ignore rather than an error.
        if (!HasDeletableComponent(testPos))
        {
            return InvalidReason.Ignore;
        }
        Block b = BlockManager.Instance.GetBlock(testPos);
        if (null != b)
        {
            if ((cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter))
            {
                // Removing a main structure is refused when the cell above holds an entity that
                // needs support or a structure whose definition requires a terrain base, or when a
                // path on the same block falls outside the filter.
                if (null != b.structure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.structure.type))
                {
                    GridPos high = testPos.Up;
                    Block highBlock = BlockManager.Instance.GetBlock(high);
                    if (null != highBlock && highBlock.HasEntityRequiringSupport())
                    {
                        return InvalidReason.IsSupportingOtherEntity;
                    }
                    if (null != highBlock && null != highBlock.structure && Data.GetStructureDef(highBlock.structure.type).requiresTerrainBase)
                    {
                        return InvalidReason.IsSupportingOtherEntity;
                    }
                    if (null != b.pathStructure && !Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.pathStructure.type))
                    {
                        return InvalidReason.IsSupportingOtherEntity;
                    }
                }
            }
        }
        return InvalidReason.None;
    }

    public bool HasDeletableComponent(GridPos testPos)
    {
        Block b = BlockManager.Instance.GetBlock(testPos);
        if (null == b)
        {
            return false;
        }
        // RemoveResource looks only at item sources; RemoveBlock accepts any of the three
        // components with no filter or deletable check; RemoveBlockFilter applies the filter and
        // the overlay deletable test.
        if (cursorTool == CursorTool.RemoveResource)
        {
            return null != b.itemSource;
        }
        else if (cursorTool == CursorTool.RemoveBlock)
        {
            return null != b.overlayStructure || null != b.pathStructure || null != b.structure;
        }
        else if (cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
        {
            if (null != b.overlayStructure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.overlayStructure.type) && b.overlayStructure.IsDeletable())
            {
                return true;
            }
            else if (null != b.pathStructure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.pathStructure.type))
            {
                return true;
            }
            else if (null != b.structure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.structure.type))
            {
                return true;
            }
        }
        return false;
    }

    public void OnActionDown()
    {
        // Straight-line selection is turned on only for a filter that uses the pipe cursor and a
        // centre below the minimum overlay layer.
        if (cursorTool == CursorTool.RemoveBlockFilter && Structure.UsesPipeCursor(removeStructureFilter))
        {
            if (centerPos.y < GridPos.minOverlayLayer)
            {
                CustomCursor.Instance.restrictSelectionStraightLine = true;
            }
        }
    }

    public void CursorRemoveItemSource(GridPos actionPos, int actionRadius)
    {
        // Reuses the current mode and the stored filter, rebuilding the cells and the cost for
        // this position.
        LoadState(actionPos, actionRadius, cursorTool, false);

        if (!GameManager.CanPlayerAfford(currentCost))
        {
            Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
            return;
        }
        // The charge is taken before any deletion; in creative mode nothing is subtracted.
        if (!GameManager.Instance.creativeMode)
            GameManager.Instance.SubtractFromShared(currentCost);

        foreach (GridPos pos in tempGridPosSet)
        {
            Block b = bm.GetBlock(pos);
            if (null != b)
            {
                if (cursorTool == CursorTool.RemoveResource)
                {
                    if (null != b.itemSource)
                    {
                        // Each cell's item source is removed with the argument true.
                        b.itemSource.RemoveFromGame(true);
                    }
                }
                else if (cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter)
                {
                    // Each matching component is deleted on its own test, so one block can lose
                    // its overlay, path and structure in a single pass.
                    if (null != b.overlayStructure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.overlayStructure.type) && b.overlayStructure.IsDeletable())
                    {
                        b.overlayStructure.DeleteFromCursor();
                    }
                    if (null != b.pathStructure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.pathStructure.type))
                    {
                        b.pathStructure.DeleteFromCursor();
                    }
                    if (null != b.structure && Structure.IsBlockRemoveFilterCompatible(removeStructureFilter, b.structure.type))
                    {
                        b.structure.DeleteFromCursor();
                    }
                }
            }
        }
    }
}
