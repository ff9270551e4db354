/*
 * Decides where a resource item can be placed and creates fully grown item sources there.
 * LoadState stores the item type and collects target cells around a centre. PerformAction reloads
 * that state, charges the cost and places the item on each cell that PlaceResourceResult accepts.
 * Fish go on the ocean surface, so their cells are lifted to sea level, while other items need
 * terrain at or above it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaceResourceTool
{
    private BlockManager bm => BlockManager.Instance;
    /// <summary>
    /// Public scratch set of target cells, rebuilt by every LoadState.
    /// </summary>
    public HashSet<GridPos> tempGridPosSet;
    public ItemList currentCost;
    private ItemType currentResourceType;

    public PlaceResourceTool()
    {
        currentCost = new ItemList();
        tempGridPosSet = new HashSet<GridPos>();
    }

    public bool IsValidActionTarget(GridPos testPos)
    {
        return PlaceResourceResult(currentResourceType, testPos) == InvalidReason.None;
    }

    /// <summary>
    /// Returns the first failing rule in this order: purchase, nav data, occupancy, existing
    /// entities, surface type, then height.
    /// </summary>
    public static InvalidReason PlaceResourceResult(ItemType itemType, GridPos testPos)
    {
        if (!TerrainManager.HasPurchased(testPos.x, testPos.z))
        {
            return InvalidReason.TerrainNotPurchasedYet;
        }

        NavData navData = NavManager.Instance.GetData(testPos);
        if (null == navData)
        {
            return InvalidReason.InvalidPath;
        }

        if (navData.isOccupied)
        {
            return InvalidReason.Occupied;
        }

        Block b = BlockManager.Instance.GetBlock(testPos);
        // A block that already has entities accepts the item only when its structure is the plant
        // structure the item requires; an item source, or entities with no structure, mean
        // Occupied.
        if (null != b && b.HasAnyGameEntity())
        {
            if (null != b.itemSource)
            {
                return InvalidReason.Occupied;
            }
            else
            {
                // See if this is the only component
                // Workaround for planting trees and herbs
                bool isOk = false;
                if (null != b.structure)
                {
                    if (b.structure.type == Item.RequiredPlantStructure(itemType))
                    {
                        isOk = true;
                    }
                }
                if (!isOk)
                {
                    return InvalidReason.Occupied;
                }
            }
        }

        // Fish need a nav node of ocean-surface type; every other item needs terrain.
        if (itemType == ItemType.Fish)
        {
            if (navData.navPathType != NavPathType.OceanSurface)
            {
                return InvalidReason.RequiresSeaLevel;
            }
        }
        else
        {
            if (!navData.IsTerrain())
            {
                return InvalidReason.RequiresTerrain;
            }
        }

        // Applies to all items including fish, so any cell below sea level is refused even after
        // the surface-type test has passed.
        if (testPos.y < BlockManager.seaLevelBlockY)
        {
            return InvalidReason.RequiresTerrain;
        }

        return InvalidReason.None;
    }

    public void LoadState(ItemType resourceType, GridPos actionPos, int actionRadius)
    {
        currentResourceType = resourceType;
        tempGridPosSet.Clear();
        // Radius 0 uses the given position unchanged, so the fish sea-level lift below is not
        // applied there.
        if (actionRadius == 0)
        {
            tempGridPosSet.Add(actionPos);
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
                        // E.g. a terrain minimum of -3 with sea level 0 gives y = 0; terrain above
                        // sea level keeps its own height.
                        if (currentResourceType == ItemType.Fish)
                        {
                            // If for fish, just replace whatever is there in the water
                            globalMinY = Mathf.Max(globalMinY, BlockManager.seaLevelBlockY);
                        }
                        tempGridPosSet.Add(new GridPos(c.x, globalMinY, c.z));
                    }
                }
            }
        }

        // Cost update
        currentCost.Clear();
        if (GameManager.Instance.creativeMode)
            return;
    }

    public void PerformAction(ItemType resourceToPlace, GridPos actionPos, int actionRadius)
    {
        LoadState(resourceToPlace, actionPos, actionRadius);

        // The affordability check uses currentCost exactly as LoadState left it.
        if (!GameManager.CanPlayerAfford(currentCost))
        {
            Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
            return;
        }
        if (!GameManager.Instance.creativeMode)
            GameManager.Instance.SubtractFromShared(currentCost);

        // Apply changes to each position in list
        foreach (GridPos gridPos in tempGridPosSet)
        {
            if (IsValidActionTarget(gridPos))
            {
                // Each accepted cell gets a fully grown source, and its metadata and that of
                // linkable buildings is queued; the queue is processed once after the loop.
                bm.CreateFullyGrownItemSource(currentResourceType, gridPos);
                bm.TryQueueMetadata(gridPos);
                BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(currentResourceType, gridPos);
            }
        }
        bm.ProcessMetadataQueue();
    }
}
