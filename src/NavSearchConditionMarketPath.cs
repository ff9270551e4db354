/*
 * Treats foot paths, roads, and a square of includeRadius around the origin as both the goal and
 * the only walkable ground. Walkability additionally keeps the base distance and land checks.
 */
using UnityEngine;

public class NavSearchConditionMarketPath : NavSearchCondition
{
    public int includeRadius;
    public override bool MeetsRequirement(NavData testNode)
    {
        if (null != testNode)
        {
            if (testNode.navPathType == NavPathType.FootPath || testNode.navPathType == NavPathType.Road)
                return true;
            // With includeRadius 3 and the origin at x 5, z 5, a node at (8, 2) passes. A node at
            // (9, 5) fails because its x offset is 4.
            if (Mathf.Abs(testNode.position.x - origin.x) <= includeRadius && Mathf.Abs(testNode.position.z - origin.z) <= includeRadius)
                return true;
        }

        return false;
    }

    protected override bool IsWalkable(NavData testNode)
    {
        if (false == base.IsWalkable(testNode))
            return false;

        // Prefer paths or dirt
        if (testNode.navPathType == NavPathType.FootPath || testNode.navPathType == NavPathType.Road)
            return true;

        // Include nodes in radius of the origin if configured
        if (Mathf.Abs(testNode.position.x - origin.x) <= includeRadius &&
                Mathf.Abs(testNode.position.z - origin.z) <= includeRadius)
            return true;
        return false;
    }




}
