/*
 * ScriptableObject base for the actions an ItemAgent performs. AssessTarget leads to
 * FinalizeTarget, which resolves the nav node of CurrentTarget, builds the path search condition
 * and asks the agent to recompute its path. Invalidate records a reason and, when this behavior is
 * current, makes the agent recalculate and skip ahead. GetData and LoadFromData persist the
 * behavior and register it in the agent's command or default list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class Behavior : ScriptableObject
{
    public BehaviorType type;
    public BehaviorCategory category;
    /// <summary>
    /// This field is not serialized, so it must be set after creation or load; most methods
    /// dereference it without a check.
    /// </summary>
    [NonSerialized] public ItemAgent itemAgent;
    /// <summary>
    /// A value of None means the behavior is valid; IsPermanentlyInvalid classifies every other
    /// value.
    /// </summary>
    public InvalidBehaviorReason invalidReason;
    public string title;
    public string status;
    public bool isOneShot;
    public bool requireUnobstructedPath;
    public NavData targetNode;
    public NavSearchCondition navSearchCondition;
    public bool isTargetReachedWhenAdjacent;
    public bool debug = false;
    /// <summary>
    /// Stays null until the first AddRequirement call.
    /// </summary>
    public List<BehaviorRequirement> requirements;

    protected void OnCreated() {

    }

    public virtual Sprite Icon() {
        return null;
    }

    public virtual bool IsIconFullAlpha(int index) {
        return true;    // Only for multi-icon behaviors
    }

    public bool isInvalid
    {
        get { return invalidReason != InvalidBehaviorReason.None; }
    }

    protected void Invalidate(InvalidBehaviorReason reason)
    {
        invalidReason = reason;
        // Only the current behavior touches the agent: a path recalc is queued after 0.1 seconds
        // and commandBehaviorIndex moves past this behavior.
        if (this == itemAgent.currentBehavior)
        {
            itemAgent.QueueBehaviorRecalc(.1f);
            // increment behavior index to skip
            itemAgent.commandBehaviorIndex++;
        }
    }

    public void AddRequirement(BehaviorRequirement req) {
        if (null == requirements) {
            requirements = new List<BehaviorRequirement>();
        }
        requirements.Add(req);
        // The back-link lets a requirement reach the behavior's agent while IsMet runs.
        req.parentBehavior = this;
    }

    public virtual void AssessTarget()
    {
        FinalizeTarget();
    }

    public virtual void UpdateWhileAtTarget()
    {
        
    }

    public virtual void OnReachedTarget()
    {

    }

    public virtual Vector3 TargetWorldVector()
    {
        return Vector3.zero;    // For behaviors which don't actually find physical world targets (e.g DepotDeliverAll)
    }

    public virtual TargetData CurrentTarget() {
        return null;
    }

    protected NavData TargetNavNode() {
        TargetData t = CurrentTarget();
        // An assigned target with no nav node invalidates the behavior; an unassigned target only
        // logs, and both cases return null.
        if (TargetData.IsAssigned(t)) {
            
            NavData d = t.TargetNavNode();

            if (null == d)
            {
                Invalidate(InvalidBehaviorReason.InvalidTargetNode);
                return null;
            }

            if (itemAgent.useSubPaths)
            {
                if (null != d.subNodes)
                {
                    return d;
                }
                else
                {
                    return d;
                }
            }
            else
            {
                return d;
            }
        }
        else
        {
            UnityEngine.Debug.LogError("No current target. Utilizing default target position on " + this);
            return null;
        }
    }

    public virtual void PerformAdditionalLoadConfiguration()
    {
        
    }

    public virtual void OnTargetRemoved(WorldEntity target) {
        if (IsTargeting(target)) {
            ClearInvalidTarget();
        }
    }

    public void ClearInvalidTarget()
    {
        TargetData t = CurrentTarget();
        if (t == null)
        {
            return;
        }
        // A specified target that disappears is a permanent failure, while an unspecified one is
        // only MissingTarget, which IsPermanentlyInvalid treats as recoverable; the target is
        // cleared in both cases.
        if (t.isSpecified)
        {
            Invalidate(InvalidBehaviorReason.PermanentFailure);
            t.Clear();
        }
        else
        {
            Invalidate(InvalidBehaviorReason.MissingTarget);
            t.Clear();
        }
    }

    public virtual void ValidateCurrentTarget() {
        return;
    }

    public virtual bool ShouldBeCurrent() {
        if (null == itemAgent) {
            return false;
        }
        // All requirements must be met; a null or empty list imposes no condition.
        if (null != requirements) {
            for (int i = 0; i < requirements.Count; i++) {
                if (! requirements[i].IsMet()) {
                    return false;
                }
            }
        }
        return true;
    }

    public virtual bool IsTemporarilyInvalid()
    {
        return false;
    }

    public virtual void FinalizeTarget() {
        // targetNode must be set before PathSearchCondition is built, because that method copies
        // it.
        targetNode = TargetNavNode();
        navSearchCondition = PathSearchCondition();
        itemAgent.QueuePathRecalc();
        itemAgent.RecalculateTargetTransforms();
    }

    public virtual void OnTargetStateChanged(BehaviorTarget changedTarget) {
    }

    public virtual bool IsTargeting(WorldEntity testTarget) {
        return TargetData.IsTargeting(CurrentTarget(), testTarget);
    }

    public virtual void RemoveFromAgent() {
        itemAgent.commandBehaviors.Remove(this);
        // The current behavior is notified and cleared before any destruction. Only
        // Command-category behaviors are destroyed; default behaviors are just dropped from the
        // command list.
        if (this == itemAgent.currentBehavior) {
            itemAgent.currentBehavior.OnRemovedFromCurrent();
            itemAgent.currentBehavior = null;
        }
        if (category == BehaviorCategory.Command) {
            BehaviorDestroy(this);
        }
    }

    public virtual void OnRemovedFromCurrent() {
    }

    public virtual void OnCompleted() {
        // One-shot behaviors remove themselves. In every case, the agent then recalculates and
        // advances its command index.
        if (isOneShot) {
            RemoveFromAgent();
        }
        itemAgent.moveState = MoveState.RecalculatingBehavior;
        itemAgent.commandBehaviorIndex++;
    }

    public virtual NavSearchCondition PathSearchCondition() {
        NavSearchCondition n = new NavSearchCondition();
        n.targetNode = targetNode;
        n.agentWalkabilityFilter = itemAgent.type;
        n.excludeOccupied = requireUnobstructedPath;
        TargetData t = CurrentTarget();
        // When the target is a Building, it is passed along as seekBuilding.
        if (null != t.behaviorTarget && t.behaviorTarget is Building) {
            Building seekBldg = (Building)t.behaviorTarget;
            n.seekBuilding = seekBldg;
        }
        return n;
    }

    public virtual BehaviorData GetData() {
        BehaviorData d = new BehaviorData();
        d.type = this.type;
        d.category = this.category;
        if (itemAgent.currentBehavior == this) {
            // isCurrent is written as the string "1" only for the current behavior, and left at
            // its default otherwise.
            d.isCurrent = "1";
        }
        return d;
    }

    public bool IsPermanentlyInvalid()
    {
        switch (invalidReason)
        {
            case InvalidBehaviorReason.None:
            case InvalidBehaviorReason.MissingTarget:
            case InvalidBehaviorReason.WaitForInventoryChange:
            case InvalidBehaviorReason.InventoryFullAndWontChange:
            case InvalidBehaviorReason.TemporarilyCanNotHarvestItem:
                return false;
            case InvalidBehaviorReason.IncompatibleItemType:
            case InvalidBehaviorReason.ShouldNotBeCurrent:
            case InvalidBehaviorReason.PermanentInventoryError:
            case InvalidBehaviorReason.PermanentFailure:
            case InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget:
                return true;
        }
        // Reasons that are not listed count as not permanent.
        return false;
    }

    public void PerformLoadFromData(BehaviorData d, ItemAgent agent) {
        LoadFromData(d, agent);
    }

    protected virtual void LoadFromData(BehaviorData d, ItemAgent agent) {
        category = d.category;
        // Categories other than Command and Default are not registered with the agent.
        if (d.category == BehaviorCategory.Command) {
            agent.commandBehaviors.Add(this);
        }
        else if (d.category == BehaviorCategory.Default) {
            agent.defaultBehaviors.Add(this);
        }
    }

    public override string ToString()
    {
        if (isInvalid)
        {
            // Invalid behaviors print their reason, for example "DeliverAll (MissingTarget)".
            return type + " (" + invalidReason + ")";
        }
        return type.ToString();
    }

    public virtual void TryAlternateTarget() {
        OnAlternateTargetFailed();
    }

    protected void OnFoundAlternateTarget() {
        FinalizeTarget();
        // The flag is set after FinalizeTarget, so it only affects search conditions built by
        // later calls.
        requireUnobstructedPath = true;
    }

    protected void OnAlternateTargetFailed() {
        // If the next node can never be walked by this agent type, the agent goes idle; otherwise
        // it waits 0.2 seconds for the occupied node to clear.
        if (null != itemAgent.nextPathNode && ! itemAgent.nextPathNode.IsPotentiallyWalkable(itemAgent.type)) {
            Debug.LogWarning(itemAgent + " PERMANENTLY unable to advance to " + itemAgent.nextPathNode);
            itemAgent.SetAsIdle();
        }
        else {
            itemAgent.moveState = MoveState.WaitingForOccupiedNodeToClear;
            itemAgent.recalcCooldown = .2f;
        }
    }

    public virtual void ReplaceTargetNode(NavData oldNode, NavData newNode) {

    }



    public static void BehaviorDestroy(Behavior b) {
        // Destroys the behavior asset itself through Unity's Object.Destroy.
        GameObject.Destroy(b);
    }

    public virtual string DebugText() {
        return null;
    }

    public virtual void ConfigureWorkerOverview(WorkerOverviewItem item) {
        // Override in subclasses
    }
}
