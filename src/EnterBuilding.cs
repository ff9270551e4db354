/*
 * Sends a worker to a chosen building and finishes on arrival. ConfigureEnterBuilding loads the
 * target from a cursor pick and sets the title; the target is saved and restored through behavior
 * data. UpdateWhileAtTarget calls OnReachedTarget as soon as the worker is there.
 */
using UnityEngine;
public class EnterBuilding : Behavior {

    /// <summary>
    /// Created by the factory but may stay unassigned; GetData then writes no target and the title
    /// falls back to a generic one.
    /// </summary>
    public TargetData targetBuilding;

    public static EnterBuilding CreateEnterBuilding() {
        EnterBuilding result = ScriptableObject.CreateInstance<EnterBuilding>();
        result.targetBuilding = new TargetData();
        result.type = BehaviorType.EnterBuilding;
        result.category = BehaviorCategory.Command;
        result.isOneShot = true; //one-shot.  doesn't need to recalculate/op continuously while the worker is at the building that it should enter
        result.OnCreated();
        return result;
    }

    public void ConfigureEnterBuilding(CursorTarget cursorTarget) {
        targetBuilding.LoadTarget(cursorTarget.behaviorTarget);
        PerformAdditionalLoadConfiguration();
    }

    public override void PerformAdditionalLoadConfiguration() {
        if (TargetData.IsAssigned(targetBuilding)) {
            title = "Enter " + targetBuilding.behaviorTarget.Title();
        } else {
            title = "Enter Building";
        }
    }

    public override BehaviorData GetData() {
        BehaviorData data = base.GetData();
        if (TargetData.IsAssigned(targetBuilding)) {
            data.targetData = targetBuilding.SerializedValue();
        }
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent) {
        base.LoadFromData(data, agent);
        targetBuilding.LoadTarget(data.targetData);
    }

    public override TargetData CurrentTarget() {
        return targetBuilding;
    }

    public override void UpdateWhileAtTarget() {
        OnReachedTarget();
    }
}
