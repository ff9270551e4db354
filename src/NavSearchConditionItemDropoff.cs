/*
 * Finds a place to drop off itemType. A match is a building that suggests itself for that item, or
 * an allowed conveyor or chute node that is a default auto-path dropoff. excludeTarget is never
 * accepted as a match, but its nodes are always walkable.
 */
using UnityEngine;

public class NavSearchConditionItemDropoff : NavSearchCondition {
    public ItemType itemType;

    // Configure dropoff behavior
    public bool allowChutes;
    public bool allowConveyors;
    public BehaviorTarget excludeTarget;
    /// <summary>
    /// Nodes under the excluded target count as walkable regardless of the regular checks, so paths
    /// may pass through it even though it can never match.
    /// </summary>
    protected override bool OverrideIsWalkable(NavData testNode)
    {
        if (null != testNode.parentBlock && null != excludeTarget && testNode.parentBlock.obstructingBuilding == excludeTarget)
            return true;
        return false;
    }

    public override bool MeetsRequirement(NavData testNode) {
        // Default to requiring matching building type
        if (null != testNode.parentBlock)
        {
            Building building = testNode.parentBlock.obstructingBuilding;
            if (null != building)
            {
                // We will never resolve that we need to take what we are trying to drop off
                if (building == excludeTarget)
                    return false;
                // A building that declines the item does not end the check. The node can still
                // qualify below as a conveyor or chute.
                if (building.ShouldSuggestAsDropoff(itemType))
                    return true;
            }
            if (allowConveyors && NavPathType.ConveyorBelt == testNode.navPathType)
                return testNode.IsDefaultAutoPathDropoff();
            
            if (allowChutes && NavPathType.Chute == testNode.navPathType)
                return testNode.IsDefaultAutoPathDropoff();
        }
        return false;
    }
}
