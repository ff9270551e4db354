/*
 * Works out which grid cells a farming action covers, prices the action, and then waters,
 * fertilizes or plants on those cells. LoadState rebuilds the shared position set and the cost
 * from a centre and a radius. PerformAction calls LoadState again, so the charge is for the cells
 * about to change. FarmingResult is the static rule set that judges each cell. IsValidActionTarget
 * applies it with the action that LoadState stored, so LoadState must run before that check.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmingActionTool
{
    private BlockManager bm => BlockManager.Instance;
    /// <summary>
    /// Scratch set of target cells, rebuilt by every LoadState; because it is a set, a cell reached
    /// twice is kept once.
    /// </summary>
    private HashSet<GridPos> tempGridPosSet;
    public ItemList currentCost;
    /// <summary>
    /// Set only by LoadState and read by IsValidActionTarget.
    /// </summary>
    private FarmingAction currentAction;

    public FarmingActionTool()
    {
        currentCost = new ItemList();
        tempGridPosSet = new HashSet<GridPos>();
    }

    public void LoadState(FarmingAction action, GridPos actionPos, int actionRadius)
    {
        currentAction = action;
        tempGridPosSet.Clear();
        // Radius 0 keeps the given position, height included; any larger radius snaps each cell to
        // its column's terrain minimum Y instead.
        if (actionRadius == 0)
        {
            tempGridPosSet.Add(actionPos);
        }
        else
        {
            // Covers a square of side 2r+1 around the centre, e.g. radius 2 checks 5 x 5 = 25
            // columns; columns on unpurchased terrain are left out.
            for (int dx = -actionRadius; dx <= actionRadius; ++dx)
            {
                for (int dz = -actionRadius; dz <= actionRadius; ++dz)
                {
                    Coord c = new Coord(actionPos.x + dx, actionPos.z + dz);
                    if (TerrainManager.HasPurchased(c.x, c.z))
                    {
                        int globalMinY = bm.GetTerrainGlobalMinY(c.x, c.z);
                        tempGridPosSet.Add(new GridPos(c.x, globalMinY, c.z));
                    }
                }
            }
        }

        currentCost.Clear();
        // In creative mode the cost stays empty, so PerformAction's affordability check is given
        // an empty list.
        if (GameManager.Instance.creativeMode)
            return;

        ItemList perCursorCost = Crafting.GetCachedFarmingCost(action);
        // One copy of the per-cursor cost is added for each valid cell, e.g. 9 cells of which 6
        // pass give 6 copies; invalid cells add nothing.
        foreach (GridPos gridPos in tempGridPosSet)
        {
            if (IsValidActionTarget(gridPos))
            {
                currentCost.AddList(perCursorCost);
            }
        }
    }

    public bool IsValidActionTarget(GridPos p)
    {
        return FarmingResult(currentAction, p) == InvalidReason.None;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned: purchase, nav data, terrain,
    /// recursive occupancy, then the action-specific rules.
    /// </summary>
    public static InvalidReason FarmingResult(FarmingAction farmingAction, GridPos testPos)
    {
        if (!TerrainManager.HasPurchased(testPos.x, testPos.z))
        {
            return InvalidReason.TerrainNotPurchasedYet;
        }

        NavData navData = NavManager.Instance.GetData(testPos);
        if (null == navData)
        {
            return InvalidReason.TargetNotCompatibleWithAction;
        }

        if (!navData.IsTerrain())
        {
            return InvalidReason.RequiresTerrain;
        }

        if (navData.IsOccupiedRecursive())
        {
            return InvalidReason.Occupied;
        }

        // Water and fertilizer need an existing FarmTile; any amount above zero counts as full, so
        // a tile holding 0.01 water still rejects more water.
        if (farmingAction == FarmingAction.ApplyWater || farmingAction == FarmingAction.ApplyFertilizer)
        {
            if (null == navData.parentBlock || null == navData.parentBlock.structure || navData.parentBlock.structure.type != StructureType.FarmTile)
            {
                return InvalidReason.RequiresFarmTile;
            }
            FarmTile farmTile = (FarmTile)navData.parentBlock.structure;
            if (farmingAction == FarmingAction.ApplyWater && farmTile.waterAmount.currentValue > 0f)
            {
                return InvalidReason.AlreadyFull;
            }
            if (farmingAction == FarmingAction.ApplyFertilizer && farmTile.fertilizerAmount.currentValue > 0f)
            {
                return InvalidReason.AlreadyFull;
            }
        }
        else
        {
            // For planting, only a required FarmTile or TreePlanter demands a matching structure;
            // other required types skip both checks but still go through the occupancy test below.
            StructureType requiredPlant = Item.RequiredPlantStructure(farmingAction);
            if (requiredPlant == StructureType.FarmTile)
            {
                if (null == navData.parentBlock || null == navData.parentBlock.structure || navData.parentBlock.structure.type != requiredPlant)
                {
                    return InvalidReason.RequiresFarmTile;
                }
            }
            if (requiredPlant == StructureType.TreePlanter)
            {
                if (null == navData.parentBlock || null == navData.parentBlock.structure || navData.parentBlock.structure.type != requiredPlant)
                {
                    return InvalidReason.RequiresTreePlanter;
                }
            }
            // Anything on the block other than the required plant makes the cell Occupied; a cell
            // with no parent block passes this test.
            if (null != navData.parentBlock && navData.parentBlock.HasAnyGameEntityExcept(requiredPlant))
            {
                return InvalidReason.Occupied;
            }
        }
        return InvalidReason.None;
    }

    public void PerformAction(FarmingAction action, GridPos actionPos, int actionRadius)
    {
        // Reloading here recomputes the cost from the current world state, so the charge below
        // matches these cells as they are now.
        LoadState(action, actionPos, actionRadius);

        if (!GameManager.CanPlayerAfford(currentCost))
        {
            Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
            return;
        }
        if (!GameManager.Instance.creativeMode)
            GameManager.Instance.SubtractFromShared(currentCost);

        foreach (GridPos gridPos in tempGridPosSet)
        {
            // The same validity test that priced each cell picks the cells to change.
            if (IsValidActionTarget(gridPos))
            {
                if (currentAction == FarmingAction.ApplyWater || currentAction == FarmingAction.ApplyFertilizer)
                {
                    Block b = bm.GetBlock(gridPos);
                    if (null != b && null != b.structure)
                    {
                        BlockManager.TryApplyFarmingAction(b.structure, currentAction);
                    }
                }
                else
                {
                    ItemType item = Item.PlantedItemFromFarmingAction(currentAction);

                    // Growable items start ungrown; other items are created partly grown with the
                    // value 0.1.
                    if (Item.IsGrowable(item))
                        bm.CreateUngrownItemSource(item, gridPos);
                    else
                        bm.CreatePartiallyGrownItemSource(item, gridPos, 0.1f);
                    bm.TryQueueMetadata(gridPos);
                    BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(item, gridPos);
                }
            }
        }
        // Metadata queued for each cell is processed once here, after every cell has been handled.
        bm.ProcessMetadataQueue();
    }
}
