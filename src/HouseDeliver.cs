/*
 * Delivers carried goods to a house chosen within the network of an initially assigned house.
 * AssignHouseDeliverTarget sets the move target, initialHouseTarget and the item types; the
 * initial house is saved by its target ID. Each assessment clears unspecified house targets so
 * CalcTarget reselects within that network. That CalcTarget replaces DropOffItem's, does not check
 * whether the target was specified, and returns null when the type is not house-sellable or no
 * house fits. Completion loops back to assessment while any sellable item is carried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HouseDeliver : DropOffItem {

    public BehaviorTarget initialHouseTarget;
    /// <summary>
    /// Compares item types through ItemEqualityComparer; cleared at the start of each network
    /// search.
    /// </summary>
    private HashSet<ItemType> evaluatedItems;

    public static HouseDeliver CreateHouseDeliver() {
        HouseDeliver result = ScriptableObject.CreateInstance<HouseDeliver>();
        result.moveItemTarget = new TargetData();
        result.type = BehaviorType.HouseDeliver;
        result.category = BehaviorCategory.Command;
        result.evaluatedItems = new HashSet<ItemType>(new ItemEqualityComparer());
        result.OnCreated();
        return result;
    }

    public override BehaviorData GetData() {
        BehaviorData data = base.GetData();
        if (null != initialHouseTarget) {
            data.AddProperty("initialHouseTarget", initialHouseTarget.targetID.ToString());
        }
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent) {
        base.LoadFromData(data, agent);
        initialHouseTarget = data.BehaviorTargetForProperty("initialHouseTarget");
    }

    public void AssignHouseDeliverTarget(TargetData destinationTargetData, HashSet<ItemType> items) {
        moveItemTarget.Load(destinationTargetData);
        initialHouseTarget = destinationTargetData.behaviorTarget;
        validItemTypes = new List<ItemType>();
        validItemTypes.AddRange(items);
    }
    /// <summary>
    /// Looser than DropOffItem's check: any listed type still carried keeps the target, whether or
    /// not the target accepts it. Being private it does not override the base method, so
    /// DropOffItem.AssessTarget still applies its own stricter check.
    /// </summary>
    private bool IsDropoffStillValid(BehaviorTarget t) {
        if (validItemTypes == null || validItemTypes.Count == 0) {
            return true;
        }
        foreach (ItemType iType in validItemTypes) {
            if (itemAgent.inventory.CountFilter(iType) > 0) {
                return true;
            }
        }
        return false;
    }

    public override void AssessTarget() {
        if (moveItemTarget != null && null != moveItemTarget.behaviorTarget && !moveItemTarget.isSpecified && moveItemTarget.behaviorTarget is House) {
            moveItemTarget.Clear(); //always clear house target in dump resources, we'll recalculate it
        }
        else if (null != moveItemTarget.behaviorTarget && !moveItemTarget.isSpecified && !IsDropoffStillValid(moveItemTarget.behaviorTarget)) {
            moveItemTarget.Clear();
        }
        // DropOffItem.AssessTarget then repeats its clearing with the stricter check and refreshes
        // startPosition.
        base.AssessTarget();
    }

    public override void OnCompleted() {
        //check if we still have something that can be sold at the house...
        if (itemAgent.inventory.HasItemWithFilter(ItemType.FilterSellable)) {
            itemAgent.moveState = MoveState.PendingAssess;
        } else {
            base.OnCompleted();
        }
    }

    //check the target, then the whole network it belongs to, and pick the house that needs the carried items most
    private TargetData BestHouseDropoffInTargetedNetwork() {
        evaluatedItems.Clear();
        // Network search needs the initial target to be a House; anything else yields null.
        if (null == initialHouseTarget || !(initialHouseTarget is House)) {
            return null;
        }
        if (initialHouseTarget.inventory.totalItemCount == 0) { //always drop off to an empty building
            return new TargetData(initialHouseTarget);
        }
        House initialHouse = (House)initialHouseTarget;
        House bestFlexibleHouse = null;
        // For each carried type in inventory order, the first network house with an unlocked
        // supply entry whose happiness is at or below zero wins. Failing that, the first house
        // whose current value is at or below zero wins.
        foreach (KeyValuePair<ItemType, int> kv  in itemAgent.inventory.itemList.items) {
            if (kv.Value > 0) {
                ItemType t = kv.Key;
                foreach (House h in initialHouse.parentHouseNetwork) {
                    ProgressValueHappiness consumedItem = h.itemConsumer.GetSupplyValue(t);
                    if (consumedItem != null && consumedItem.happinessValue <= 0 && !consumedItem.isLocked) {
                        return new TargetData(h);
                    }
                }
                foreach (House h in initialHouse.parentHouseNetwork) {
                    ProgressValueHappiness consumedItem = h.itemConsumer.GetSupplyValue(t);
                    if (consumedItem != null && consumedItem.currentValue <= 0 && !consumedItem.isLocked) { //get more goods until a base level is had
                        return new TargetData(h);
                    }
                }
            }
        }
        // Only the first carried type with a positive count is used. Houses A (3 fish, 5 blocks),
        // B (1 fish, 9 blocks) and C (1 fish, 4 blocks) from the initial house: A is taken first,
        // B replaces it with a lower count, then C ties B and is closer, so C is returned.
        foreach (KeyValuePair<ItemType, int> kv in itemAgent.inventory.itemList.items) {
            int leastItemCount = int.MaxValue;
            int bestDistanceFromInit = int.MaxValue;
            if (kv.Value > 0) {
                ItemType t = kv.Key;
                foreach (House h in initialHouse.parentHouseNetwork) {
                    if (h.inventory.Count(t) < leastItemCount) {
                        bestFlexibleHouse = h;
                        leastItemCount = h.inventory.Count(t);
                        bestDistanceFromInit = h.block.Position.BlockDistance(initialHouse.block.Position);
                    } else if (h.inventory.Count(t) == leastItemCount) {
                        int dist = h.block.Position.BlockDistance(initialHouse.block.Position);
                        if (dist < bestDistanceFromInit) {
                            bestFlexibleHouse = h;
                            bestDistanceFromInit = dist;
                        }
                    }
                }
                if (null != bestFlexibleHouse) {
                    return new TargetData(bestFlexibleHouse);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks one carried type as DropOffItem does, but with no flexible-house flag check and no
    /// closest-target fallback.
    /// </summary>
    protected override TargetData CalcTarget() {
        ItemType type;
        if (validItemTypes == null || validItemTypes.Count == 0) {
            type = itemAgent.inventory.AnyItem();
        } else {
            type = itemAgent.inventory.AnyItemInList(validItemTypes);
        }
        if (ItemType.None == type) {
            Debug.LogError("ERROR - COULDN'T CALCULATE A VALID TARGET TYPE FOR DROPOFF");
        }
        if (Item.IsSellableAtHouse(type)) {
            TargetData legacyTargeting = BestHouseDropoffInTargetedNetwork();
            if (null != legacyTargeting) {
                return legacyTargeting;
            }
        }
        return null;
    }
}
