/*
 * One-shot command that carries all of the agent's items to a delivery target. It is eligible only
 * while the inventory holds something, and when the transfer timer finishes it drops the items off
 * at the calculated target.
 */
using UnityEngine;

public class DeliverAll : MoveItem
{
    public static DeliverAll CreateDeliverAll() {
        DeliverAll d = ScriptableObject.CreateInstance<DeliverAll>();
        d.moveItemTarget = new TargetData();
        d.type = BehaviorType.DeliverAll;
        d.category = BehaviorCategory.Command;
        d.isOneShot = true;
        d.OnCreated();
        return d;
    }

    public override bool ShouldBeCurrent() {
        if (! base.ShouldBeCurrent()) {
            return false;
        }
        return itemAgent.inventory.Count() > 0;
    }

    public void AssignTarget(TargetData deliveryTarget) {
        // Dupe the target, so we don't alter the harvestable attached to origin data
        moveItemTarget.CopyFrom(deliveryTarget);
        PerformAdditionalLoadConfiguration();
    }

    protected override void OnTransferTimerComplete() {
        TryDropOffToCalculatedTarget();
    }
}
