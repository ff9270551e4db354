/*
 * Search condition whose requirement check returns true for every node.
 */
using UnityEngine;

public class NavSearchConditionAny : NavSearchCondition {
    public override bool MeetsRequirement(NavData testNode)
    {
        return true;
    }
}
