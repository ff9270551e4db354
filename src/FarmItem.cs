/*
 * Holds a farm target and a list of item types as a compound behavior. ConfigureFarm copies both
 * in, and the target round-trips through behavior data. AssessTarget does nothing, so the target
 * is never recalculated here.
 */
using System.Collections.Generic;

using UnityEngine;

public class FarmItem : CompoundBehavior {

    public TargetData farmTarget;
    /// <summary>
    /// Not written by GetData, so after a load it is null until ConfigureFarm runs again.
    /// </summary>
    public List<ItemType> validItemTypes;

    public static FarmItem CreateFarmItem() {
        FarmItem result = ScriptableObject.CreateInstance<FarmItem>();
        result.farmTarget = new TargetData();
        result.type = BehaviorType.FarmItem;
        result.category = BehaviorCategory.Command;
        result.title = "Farm";
        result.OnCreated();
        return result;
    }

    public override TargetData CurrentTarget() {
        return farmTarget;
    }

    public override BehaviorData GetData() {
        BehaviorData data = base.GetData();
        if (TargetData.IsAssigned(farmTarget)) {
            data.targetData = farmTarget.SerializedValue();
        }
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent) {
        base.LoadFromData(data, agent);
        farmTarget.LoadTarget(data.targetData);
    }

    public override bool ShouldBeCurrent() {
        if (!base.ShouldBeCurrent()) {
            return false;
        }
        return true;
    }

    public void ConfigureFarm(TargetData inTarget, List<ItemType> itemList) {
        farmTarget.Load(inTarget);
        // Copies the list so later changes by the caller do not reach this behavior.
        validItemTypes = new List<ItemType>(itemList);
    }

    public override void AssessTarget() {
        //NoOp
    }
}
