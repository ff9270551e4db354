/*
 * Matches any node that has a one-way direction specified.
 */
using UnityEngine;

public class NavSearchConditionChuteOutlet : NavSearchCondition {
    public override bool MeetsRequirement(NavData testNode) {
        return MoveDir.None != testNode.specifiedOneWayDirection;
    }
}
