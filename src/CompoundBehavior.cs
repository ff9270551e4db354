/*
 * Wraps an inner calculatedBehavior and forwards targeting, updates, target removal and validation
 * to it, while acting as the agent's visible behavior itself. The inner behavior is saved as
 * subBehavior and rebuilt on load. When it is null, most calls do nothing and CurrentTarget
 * returns null.
 */
using UnityEngine;

public class CompoundBehavior : Behavior
{
    public Behavior calculatedBehavior;

    public override BehaviorData GetData() {
        BehaviorData d = base.GetData();
        if (null != calculatedBehavior) {
            d.subBehavior = calculatedBehavior.GetData();
        }
        return d;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent) {
        // The base call runs first, so the wrapper registers itself in the agent's lists; the
        // inner behavior is built through the same agent.
        base.LoadFromData(data, agent);
        if (data.subBehavior != null) {
            calculatedBehavior = data.subBehavior.NewComponentFromData(agent);
        }
    }

    public override void FinalizeTarget() {
        if (null == calculatedBehavior) {
            Debug.LogWarning("null calculated behavior on " + itemAgent);
            return;
        }
        calculatedBehavior.FinalizeTarget();
        // The wrapper clears its own invalid reason and copies the inner node, search condition
        // and adjacency flag, so the agent paths toward the inner target.
        invalidReason = InvalidBehaviorReason.None;

        targetNode = calculatedBehavior.targetNode;
        navSearchCondition = calculatedBehavior.navSearchCondition;
        isTargetReachedWhenAdjacent = calculatedBehavior.isTargetReachedWhenAdjacent;
        itemAgent.QueuePathRecalc();
        itemAgent.RecalculateTargetTransforms();
    }

    public override TargetData CurrentTarget() {
        if (null == calculatedBehavior) {
            UnityEngine.Debug.LogWarning("! null calculated behavior! on " + itemAgent);
            return null;
        }
        return (calculatedBehavior.CurrentTarget());
    }

    public override void OnTargetStateChanged(BehaviorTarget changedTarget) {
        if (null != calculatedBehavior) {
            calculatedBehavior.OnTargetStateChanged(changedTarget);
        }
    }

    public override void UpdateWhileAtTarget() {
        if (null != calculatedBehavior) {
            calculatedBehavior.UpdateWhileAtTarget();
            // The inner invalid reason is raised on the wrapper, because the wrapper is what the
            // agent holds as current, so Invalidate's recalculation applies.
            if (calculatedBehavior.isInvalid) {
                Invalidate(calculatedBehavior.invalidReason);
            }
        }
    }

    public override void OnTargetRemoved(WorldEntity target) {
        if (null != calculatedBehavior) {
            calculatedBehavior.OnTargetRemoved(target);
        }
    }

    public override void ValidateCurrentTarget() {
        if (null != calculatedBehavior) {
            calculatedBehavior.ValidateCurrentTarget();
        }
    }

    public override bool IsTargeting(WorldEntity testTarget) {
        return null != calculatedBehavior && calculatedBehavior.IsTargeting(testTarget);
    }

    public override void RemoveFromAgent() {
        if (null != calculatedBehavior) {
            // The inner behavior is destroyed first, so it is not left alive once the wrapper is
            // removed.
            Behavior.BehaviorDestroy(calculatedBehavior);
            calculatedBehavior = null;
        }
        base.RemoveFromAgent();
    }
}
