/*
 * Matches the target node or any node whose parent is the target. Nodes holding harvestItemType
 * count as walkable, so a resource tile that is normally blocked can still be reached.
 */
using UnityEngine;

public class NavSearchConditionReachableHarvest : NavSearchCondition
{
    // Explicit harvest type to filter
    public ItemType harvestItemType;
    public override bool MeetsRequirement(NavData testNode)
    {
        return testNode == targetNode || testNode.parentNode == targetNode;
    }

    protected override bool OverrideIsWalkable(NavData testNode)
    {
        if (testNode.resourceItem == harvestItemType)
            return true;
        return false;
    }
}
