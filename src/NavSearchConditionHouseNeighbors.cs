/*
 * Matches nodes whose obstructing building is a lodge. Walkability beyond the base bounds is
 * limited to foot paths, roads, grass terrain, and a square of includeRadius around the origin.
 */
using UnityEngine;

public class NavSearchConditionHouseNeighbors : NavSearchCondition
{
    public int includeRadius;
    public override bool MeetsRequirement(NavData testNode)
    {
        return null != testNode.parentBlock && null != testNode.parentBlock.obstructingBuilding && testNode.parentBlock.obstructingBuilding.type == BuildingType.Lodge;
    }

    /// <summary>
    /// The area test compares x and z offsets from the origin. With includeRadius 0, only nodes at
    /// the origin's own x and z pass it.
    /// </summary>
    protected override bool IsWalkable(NavData testNode)
    {
        if (false == base.IsWalkable(testNode))
            return false;

        // Prefer paths or dirt
        if (testNode.navPathType == NavPathType.FootPath || testNode.navPathType == NavPathType.Road || testNode.navPathType == NavPathType.TerrainGrass)
            return true;

        // Include nodes in radius of the origin if configured
        if (Mathf.Abs(testNode.position.x - origin.x) <= includeRadius &&
                Mathf.Abs(testNode.position.z - origin.z) <= includeRadius)
            return true;
        return false;
    }
}
