/*
 * Matches conveyor-belt or chute nodes. Each kind counts only when its allow flag is set and the
 * node reports itself as a default auto-path dropoff; every other node fails.
 */
using UnityEngine;

public class NavSearchConditionAutoPathDropoff : NavSearchCondition {
    public bool allowChutes;
    public bool allowConveyors;
    public override bool MeetsRequirement(NavData testNode) {
        if (allowConveyors && NavPathType.ConveyorBelt == testNode.navPathType)
            return testNode.IsDefaultAutoPathDropoff();

        if (allowChutes && NavPathType.Chute == testNode.navPathType)
            return testNode.IsDefaultAutoPathDropoff();
        return false;
    }
}
