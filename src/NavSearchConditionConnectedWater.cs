/*
 * Confines the search to ocean shore and ocean surface nodes, and counts any walkable water node
 * as a match. Direction tests use the node's per-direction water navigability flags instead of the
 * base node checks. Positions in overrideIsWalkablePositions bypass those flags, so that list must
 * be assigned before these checks run.
 */
using UnityEngine;

public class NavSearchConditionConnectedWater : NavSearchCondition
{
    public override bool MeetsRequirement(NavData testNode)
    {
        return IsWalkable(testNode);
    }
    protected override bool IsWalkable(NavData testNode)
    {
        return base.IsWalkable(testNode) && (testNode.navPathType == NavPathType.OceanShore || testNode.navPathType == NavPathType.OceanSurface);
    }

    public override bool IsNavigableDirectionOut(NavData testNode, MoveDir moveDirectionOut)
    {
        // Skip nav requirement if node is overriden as walkable
        if (overrideIsWalkablePositions.Contains(testNode.position))
            return true;
        return testNode.waterNavigability[(int)moveDirectionOut];
    }

    public override bool IsNavigableDirectionIn(NavData testNode, MoveDir movementDirectionIntoNode)
    {
        // Skip nav requirement if node is overriden as walkable
        if (overrideIsWalkablePositions.Contains(testNode.position))
            return true;

        // The water flags are indexed by exit direction, so entry is tested as leaving back toward
        // the direction the mover came from.
        MoveDir inverseMove = GridData.InverseMove(movementDirectionIntoNode);
        return testNode.waterNavigability[(int)inverseMove];
    }
}
