/*
 * Matches nodes whose block is obstructed by seekBuilding. Walkability is narrowed beyond the base
 * bounds: a node must be a foot path or road, lie within includeRadiusOrigin of the origin, or lie
 * within a square of includeRadiusTarget around the building's block.
 */
using UnityEngine;

public class NavSearchConditionBuildingType : NavSearchCondition {
    public int includeRadiusOrigin;
    public int includeRadiusTarget;
    public override bool MeetsRequirement(NavData testNode) {
        return null != testNode && (null != testNode.parentBlock && null != testNode.parentBlock.obstructingBuilding && testNode.parentBlock.obstructingBuilding == seekBuilding);
    }

    protected override bool IsWalkable(NavData testNode) {
        if (false == base.IsWalkable(testNode))
            return false;

        if (testNode.navPathType == NavPathType.FootPath || testNode.navPathType == NavPathType.Road)
            return true;
        
        // Include nodes in radius of the origin if configured
        if (includeRadiusOrigin > 0 && testNode.position.IsInRadius(origin, includeRadiusOrigin))
            return true;
        
        // Include nodes in radius of target if configured
        if (includeRadiusTarget > 0)
        {
            // The target area is a box in x and z only. With includeRadiusTarget 2 and the
            // building at x 10, nodes with x 8 through 12 pass. seekBuilding.block is read here,
            // so it must be set whenever includeRadiusTarget is positive.
            if (Mathf.Abs(testNode.position.x - seekBuilding.block.Position.x) <= includeRadiusTarget)
            {
                if (Mathf.Abs(testNode.position.z - seekBuilding.block.Position.z) <= includeRadiusTarget)
                    return true;
            }
        }
        return false;
    }
}
