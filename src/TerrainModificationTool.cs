/*
 * Raises, lowers or flattens terrain columns in a square around a point to a world height, charges
 * for the height change, then updates neighbours, structures and conveyor agents. LoadState picks
 * the columns that can change, skipping any whose own height range or a neighbour's range holds an
 * obstruction. It sums each column's change into totalDiffChange and the cost.
 * ClampOrFillTerrainToWorldHeight reloads that state, charges, reshapes each column and bends the
 * facing sides and corners of neighbours along the border, then flushes terrain updates and
 * metadata. As columns move, agents on affected layers are detached into conveyorsToRemap and
 * placed again once all height changes are done.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainModificationTool
{
    private BlockManager bm => BlockManager.Instance;
    private HashSet<GridPos> tempGridPosSet;
    /// <summary>
    /// Changed columns plus their touched neighbours, used for the structure reposition pass.
    /// </summary>
    private HashSet<GridPos> finalGridPosSet;
    /// <summary>
    /// Scratch set, cleared at the start of every IsClampRangeObstructed call.
    /// </summary>
    private HashSet<GridPos> tempClampRangeGridPosSet;
    /// <summary>
    /// Maps each layer touched by a height change to the column's new minimum position; cleared at
    /// the end of ClampOrFillTerrainToWorldHeight.
    /// </summary>
    public Dictionary<GridPos, GridPos> remappingDictionary;
    /// <summary>
    /// Detached agents keyed by agent, so an agent queued twice keeps its last target.
    /// </summary>
    public Dictionary<ItemConveyor, GridPos> conveyorsToRemap;
    public ItemList currentCost;
    /// <summary>
    /// Sum of the per-column height changes from LoadState; zero means there is nothing to do.
    /// </summary>
    private int totalDiffChange;
    public int targetY;

    public TerrainModificationTool()
    {
        tempGridPosSet = new HashSet<GridPos>();
        finalGridPosSet = new HashSet<GridPos>();
        tempClampRangeGridPosSet = new HashSet<GridPos>();
        currentCost = new ItemList();
        remappingDictionary = new Dictionary<GridPos, GridPos>();
        conveyorsToRemap = new Dictionary<ItemConveyor, GridPos>();
    }

    public void LoadState(GridPos position, float worldHeight, int clampDirection, int radius)
    {
        tempGridPosSet.Clear();
        currentCost.Clear();

        // FloorToInt rounds down, so negative heights go further down: with a blockHeight of 0.5,
        // worldHeight 1.2 gives 2 and -0.2 gives -1.
        targetY = Mathf.FloorToInt(worldHeight / GridPos.blockHeight);
        totalDiffChange = 0;

        ItemList perHeightCost;
        // clampDirection 8 uses the BlockUp cost and the fill methods, 9 uses the BlockDown cost
        // and the clamp methods, and any other value uses the FlattenUp cost and sets heights
        // directly.
        if (clampDirection == 8)
        {
            perHeightCost = Crafting.GetCachedCursorToolCost(CursorTool.BlockUp);
        }
        else if (clampDirection == 9)
        {
            perHeightCost = Crafting.GetCachedCursorToolCost(CursorTool.BlockDown);
        }
        else
        {
            perHeightCost = Crafting.GetCachedCursorToolCost(CursorTool.FlattenUp);
        }
        // Covers (2r+1)^2 columns; positions with no terrain column are skipped.
        for (int dz = -radius; dz <= radius; ++dz)
        {
            for (int dx = -radius; dx <= radius; ++dx)
            {
                Coord c = new Coord(position.x + dx, position.z + dz);
                TerrainColumn column = bm.GetTerrain(c.x, c.z);
                if (null != column)
                {
                    // Neighbours are tested too because the border pass later edits their facing
                    // corners; one obstruction anywhere in the 3 x 3 block skips the column.
                    if (IsClampRangeObstructed(column, targetY) || IsNeighborClampRangeObstructed(c.x, c.z, targetY))
                    {
                        // Obstructed
                        continue;
                    }
                    // Stores the column's minimum Y as it is before any change.
                    tempGridPosSet.Add(new GridPos(c.x, column.globalMinBlockY, c.z));

                    int unitChange;
                    if (clampDirection == 8)
                    {
                        unitChange = column.AmountToFillToGlobalHeight(worldHeight);
                    }
                    else if (clampDirection == 9)
                    {
                        unitChange = column.AmountToClampToGlobalHeight(worldHeight);
                    }
                    else
                    {
                        unitChange = column.AbsDiffFromGlobalHeight(worldHeight);
                    }
                    totalDiffChange += unitChange;
                    if (!GameManager.Instance.creativeMode)
                    {
                        // Each item in the per-height cost is multiplied by the column's change,
                        // e.g. 2 of an item per unit with a change of 3 adds 6.
                        foreach (var kvp in perHeightCost.items)
                        {
                            currentCost.AddItem(kvp.Key, kvp.Value * unitChange);
                        }
                    }
                }
            }
        }
    }

    public void ClampOrFillTerrainToWorldHeight(GridPos position, float worldHeight, int clampDirection, int radius)
    {
        LoadState(position, worldHeight, clampDirection, radius);

        // No height change means no charge and no mesh or structure work.
        if (0 == totalDiffChange)
        {
            return;
        }

        if (!GameManager.CanPlayerAfford(currentCost))
        {
            Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
            return;
        }
        if (!GameManager.Instance.creativeMode)
            GameManager.Instance.SubtractFromShared(currentCost);

        foreach (GridPos gridPos in tempGridPosSet)
        {
            TerrainColumn column = bm.GetTerrain(gridPos.x, gridPos.z);
            if (null == column)
            {
                Debug.LogWarning("Unable to find terrain column for " + gridPos.x + " " + gridPos.z);
                continue;
            }

            // Minimum Y before the change, needed to find the layers that were covered or exposed.
            int originalY = column.globalMinBlockY;
            // Set the corners to the target level
            if (clampDirection == 8)
            {
                column.FillToGlobalHeight(worldHeight);
            }
            else if (clampDirection == 9)
            {
                column.ClampToGlobalHeight(worldHeight);
            }
            else
            {
                column.SetCornersToGlobalHeight(worldHeight, true);
            }

            // Agents are detached right after each column changes, before the border pass touches
            // the neighbours.
            AddAgentRemapping(column, originalY);
            // Normally we would trigger the skirt update too, but location updates are going to do that instead
            // After the clamping process is complete
            column.ApplyHeightsToMesh(true);
        }

        // Update the outer edge, but affect the neighbors
        finalGridPosSet.Clear();
        foreach (GridPos gridPos in tempGridPosSet)
        {
            finalGridPosSet.Add(gridPos);
            Coord localDiff = new Coord(position.x - gridPos.x, position.z - gridPos.z);
            // Only columns on the square's border edit their neighbours; with radius 0 the single
            // column is always on the border, since both offsets are 0.
            if (Mathf.Abs(localDiff.x) == radius || Mathf.Abs(localDiff.z) == radius)
            {
                for (int i = 0; i < 8; ++i)
                {
                    GridPos neighborPos = gridPos.Offset(i);
                    TerrainColumn column = bm.GetTerrain(neighborPos);
                    if (null != column)
                    {
                        int originalY = column.globalMinBlockY;
                        GridPos finalPos = new GridPos(neighborPos.x, column.globalMinBlockY, neighborPos.z);
                        // Neighbours are recorded at their minimum Y as it stands before their own
                        // adjustment below.
                        if (!finalGridPosSet.Contains(finalPos))
                        {
                            finalGridPosSet.Add(finalPos);
                        }
                        // Offsets 0-3 are handled as sides and 4-7 as corners, each using the
                        // inverse direction so the edit faces back toward the changed column.
                        if (i < 4)
                        {
                            if (clampDirection == 8)
                            {
                                column.RaiseHeightForCornersOnSide(GridData.Inverse(i), worldHeight);
                            }
                            else if (clampDirection == 9)
                            {
                                column.LowerHeightForCornersOnSide(GridData.Inverse(i), worldHeight);
                            }
                            else
                            {
                                column.SetHeightForCornersOnSide(GridData.Inverse(i), worldHeight, true);
                            }
                            column.ApplyHeightsToMesh(true);
                        }
                        else
                        {
                            if (clampDirection == 8)
                            {
                                column.RaiseCorner(GridData.Inverse(i - 4), worldHeight);
                            }
                            else if (clampDirection == 9)
                            {
                                column.LowerCorner(GridData.Inverse(i - 4), worldHeight);
                            }
                            else
                            {
                                column.SetCorner(GridData.Inverse(i - 4), worldHeight, true);
                            }
                            column.ApplyHeightsToMesh(true);
                        }
                        AddAgentRemapping(column, originalY);
                    }
                }
            }
        }

        // Flush out skirt updates from the above changes
        TerrainManager.ApplyTerrainModification();

        // Update terrain-dependent structures if needed
        // This first call is required for up/down modes and moot for flatten
        // But it doesn't hurt
        bm.ProcessMetadataQueue();
        // Each changed or touched column gets a reposition test between the two metadata passes.
        foreach (GridPos gridPos in finalGridPosSet)
        {
            bm.TestRepositionTerrainStructure(gridPos);
        }
        // Call repos on all potential changes
        // In more extreme change scenarios, it might require another pass
        bm.ProcessMetadataQueue();

        // Detached agents are placed only after all terrain and structure updates: one already on
        // its target node is moved into pose, one whose target is empty is moved there, and a
        // target held by another agent is logged.
        foreach (var kvp in conveyorsToRemap)
        {
            NavData navData = NavManager.Instance.GetData(kvp.Value);
            if (null != navData)
            {
                if (navData.occupyingAgent == kvp.Key)
                {
                    // The target position might already be assigned the agent
                    kvp.Key.MoveToCurrentPositionAndRotation();
                }
                else if (null == navData.occupyingAgent)
                {
                    Debug.Log("REPOSITION " + kvp.Key + " to " + navData);
                    kvp.Key.RepositionToNode(navData);
                }
                else
                {
                    Debug.LogError("Couldn't reposition, target remap node is occupied by something else!");
                }
            }
            else
            {
                Debug.LogError("Couldn't find next nav node after remapping! Agent will have null occupying node");
            }
        }

        // Clear away references after we're done with them
        remappingDictionary.Clear();
        // Both dictionaries are emptied so the next operation starts with no stale references.
        conveyorsToRemap.Clear();
    }


    /// <summary>
    /// Queues every layer from the old minimum Y toward the new one, excluding the new one: raising
    /// from 3 to 5 queues 3 and 4, lowering from 3 to 1 queues 3 and 2, and an unchanged height
    /// queues only that layer.
    /// </summary>
    private void AddAgentRemapping(TerrainColumn c, int originalY)
    {
        int x = c.coord.x;
        int z = c.coord.z;
        int newY = c.globalMinBlockY;

        GridPos finalPos = new GridPos(x, newY, z);

        // Add all tiles to be remapped to the dictionary and nullify any agent reference
        // Do this for any tiles that were occupied but got covered or are now exposed
        if (newY > originalY)
        {
            for (int i = originalY; i < newY; ++i)
            {
                QueueOccupyingAgentsForRemap(new GridPos(x, i, z), finalPos);
            }
        }
        else if (newY < originalY)
        {
            for (int i = originalY; i > newY; --i)
            {
                QueueOccupyingAgentsForRemap(new GridPos(x, i, z), finalPos);
            }
        }
        else if (newY == originalY)
        {
            // Probably considered obsolete since setting to the same value doesn't flag the platform as changed
            // Here for completeness
            QueueOccupyingAgentsForRemap(new GridPos(x, newY, z), finalPos);
        }
    }

    private void QueueOccupyingAgentsForRemap(GridPos originalPos, GridPos finalPos)
    {
        // Make sure we remap this layer (or remove)
        remappingDictionary[originalPos] = finalPos;

        // Disable the agent if it exists
        // It will be repositioned later
        NavData navData = NavManager.Instance.GetData(originalPos);
        // Occupancy is cleared and the agent's node reference dropped, so the later placement
        // starts from an agent that holds no node.
        if (null != navData && null != navData.occupyingAgent)
        {
            ItemConveyor c = navData.occupyingAgent;
            conveyorsToRemap[c] = finalPos;
            NavManager.Instance.SetOccupied(c.occupiedNode, null);
            c.occupiedNode = null;
        }
    }

    private bool IsClampRangeObstructed(TerrainColumn c, int targetY)
    {
        tempClampRangeGridPosSet.Clear();
        // Unpurchased columns count as obstructed, so they are never modified.
        if (!TerrainManager.HasPurchased(c.coord.x, c.coord.z))
        {
            return true;
        }

        // The range is inclusive at both ends, e.g. a minimum Y of 2 and a target of 4 checks
        // layers 2, 3 and 4.
        if (targetY >= c.globalMinBlockY)
        {
            for (int i = c.globalMinBlockY; i <= targetY; ++i)
            {
                // Checking all layers between the level can be dangerous because some terrain can have gaps
                // Where this means that a tree or other structure can be on an upper level and not matter
                tempClampRangeGridPosSet.Add(new GridPos(c.coord.x, i, c.coord.z));
            }
        }
        else
        {
            for (int i = c.globalMinBlockY; i >= targetY; --i)
            {
                // Checking all layers between the level can be dangerous because some terrain can have gaps
                // Where this means that a tree or other structure can be on an upper level and not matter
                tempClampRangeGridPosSet.Add(new GridPos(c.coord.x, i, c.coord.z));
            }
        }

        foreach (GridPos gridPos in tempClampRangeGridPosSet)
        {
            Block b = bm.GetBlock(gridPos);
            if (null != b)
            {
                // A building, main structure, overlay or any path other than FootPath obstructs; a
                // foot path alone does not.
                if (null != b.obstructingBuilding || null != b.structure || (null != b.pathStructure && b.pathStructure.type != StructureType.FootPath) || null != b.overlayStructure)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsNeighborClampRangeObstructed(int centerX, int centerZ, int targetY)
    {
        Coord c = new Coord(centerX, centerZ);
        // All eight neighbours are checked; positions with no terrain column are skipped rather
        // than counted as obstructed.
        for (int i = 0; i < 8; ++i)
        {
            Coord neighbor = c.Offset(i);
            TerrainColumn column = bm.GetTerrain(neighbor.x, neighbor.z);
            if (null == column)
            {
                continue;
            }
            if (IsClampRangeObstructed(column, targetY))
            {
                return true;
            }
        }
        return false;
    }
}
