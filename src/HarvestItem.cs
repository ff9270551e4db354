/*
 * Sends a worker to gather a natural resource on top of PickUpItem's pickup flow. It is configured
 * either with one type and a starting node or with a set of types and a search position.
 * lastHarvestPosition anchors later searches and is saved with the behavior. CalcTarget keeps an
 * assigned target or searches around that anchor with range 20; TryAlternateTarget searches around
 * the worker's node with range 10. On arrival an ungrown source invalidates the behavior
 * temporarily; otherwise the harvest animation plays and the two-second transfer timer completes
 * the pickup.
 */
using System.Collections.Generic;
using UnityEngine;

public class HarvestItem : PickUpItem {

    /// <summary>
    /// CalcTarget copies this into startPosition and searches around it.
    /// </summary>
    GridPos lastHarvestPosition;

    public static HarvestItem CreateHarvestItem() {
        HarvestItem result = ScriptableObject.CreateInstance<HarvestItem>();
        result.moveItemTarget = new TargetData();
        result.type = BehaviorType.HarvestItem;
        result.category = BehaviorCategory.Command;
        result.OnCreated();
        return result;
    }
    public override BehaviorData GetData() {
        BehaviorData data = base.GetData();
        data.AddProperty("lastHarvestPosition", PositionData.Write(lastHarvestPosition));
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent) {
        base.LoadFromData(data, agent);
        lastHarvestPosition = data.PosForProperty("lastHarvestPosition");
    }

    /// <summary>
    /// Leaves the target empty so CalcTarget searches for any listed type around initialSearchPos,
    /// trying types in the set's enumeration order.
    /// </summary>
    public void ConfigureHarvestFromUnspecified(HashSet<ItemType> itemTypes, GridPos initialSearchPos) {
        validItemTypes = new List<ItemType>(itemTypes);
        isTargetReachedWhenAdjacent = true;
        lastHarvestPosition = initialSearchPos;
        moveItemTarget.Clear();
    }

    /// <summary>
    /// Prefers the node's item source as target and falls back to the node itself. With a null
    /// node, the type and adjacency flag are already set but the target and title are left
    /// unchanged.
    /// </summary>
    public void ConfigureHarvest(ItemType type, NavData initialHarvestNode) {
        if (ItemType.None == type) {
            Debug.LogWarning("Configure harvest with no item type specified!");
        }
        validItemTypes = new List<ItemType> { type };
        isTargetReachedWhenAdjacent = true;

        if (null == initialHarvestNode) {
            Debug.LogError("Null harvest node, unable to configure harvest of " + type);
            return;
        }

        ItemSource source = initialHarvestNode.GetItemSource();
        if (null != source) {
            moveItemTarget.LoadTarget(source);
        } else {
            moveItemTarget.LoadTarget(initialHarvestNode);
        }
        moveItemTarget.specifiedItem = type;
        lastHarvestPosition = initialHarvestNode.position;

        title = "Harvest " + type;
    }

    /// <summary>
    /// Takes the first listed type with a resource near the worker's current node. When that node
    /// has no source, the target is cleared first so no earlier behavior target sits beside the new
    /// node.
    /// </summary>
    public override void TryAlternateTarget() {
        if (validItemTypes == null || validItemTypes.Count == 0) {
            Debug.LogError("Tried to get alternate harvest source but no item specified");
            return;
        }
        foreach (ItemType type in validItemTypes) {
            NavData nd = BuildingManager.Instance.ClosestNaturalResource(itemAgent, type, itemAgent.occupiedNode, 10, true);
            if (null != nd) {
                ItemSource source = nd.GetItemSource();
                if (null != source) {
                    moveItemTarget.behaviorTarget = source;
                    moveItemTarget.nodeTarget = nd;
                } else {
                    moveItemTarget.Clear();
                    moveItemTarget.nodeTarget = nd;
                }
                OnFoundAlternateTarget();
                return;
            }
        }
        OnAlternateTargetFailed();
    }

    protected override TargetData CalcTarget() {
        // Set on every calculation, even when an assigned target is returned unchanged.
        startPosition = lastHarvestPosition;
        if (TargetData.IsAssigned(moveItemTarget)) {
            return moveItemTarget;
        }
        //check nearby harvestable items
        if (validItemTypes == null || validItemTypes.Count == 0) {
            Debug.LogError("Tried to get alternate harvest source but no item specified");
            return null;
        }
        NavData n = null;

        //try each valid item using the item's harvest spot
        foreach (ItemType itemType in validItemTypes) {
            NavData navStartPos = NavManager.Instance.GetDataNearby(lastHarvestPosition);
            n = BuildingManager.Instance.ClosestNaturalResource(itemAgent, itemType, navStartPos, 20, false);
            if (null != n) {
                break;
            }
        }
        // Finding nothing for any type is a permanent invalidation, unlike the temporary one for
        // an ungrown source on arrival.
        if (null == n) {
            Invalidate(InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget);
            return null;
        }
        // Targets the block's item source when it has one, else the bare node.
        Block opponentBlock = n.parentBlock;

        if (null != opponentBlock.itemSource) {
            return new TargetData(opponentBlock.itemSource);
        } else {
            return new TargetData(n);
        }
    }

    /// <summary>
    /// An ungrown source clears the target so the next calculation searches again instead of
    /// waiting at the same source.
    /// </summary>
    public override void OnReachedTarget() {
        base.OnReachedTarget();
        ItemSource source = moveItemTarget.GetItemSource();
        if (null != source && !source.IsGrown()) {
            moveItemTarget.Clear();
            Invalidate(InvalidBehaviorReason.TemporarilyCanNotHarvestItem);
        } else {
            if (null != source) {
                source.AnimateHarvest();
            }
            //transfer timer will make this function go
        }
    }

    /// <summary>
    /// Agent recalculation is forced only when this is the agent's running behavior.
    /// </summary>
    protected void OnTargetInvalidated() {
        moveItemTarget.Clear();
        if (this == itemAgent.currentBehavior) {
            itemAgent.moveState = MoveState.RecalculatingBehavior;
        }
    }

    protected override void CalculateTransferDuration() {
        // Fixed two-second harvest, cut to 0.1 seconds by the fast-workers debug switch.
        transferTimeTarget = 2.0f;
        if (DebugCommands.debugFastWorkers) {
            transferTimeTarget = 0.1f;
        }
    }

}
