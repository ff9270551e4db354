/*
 * Moves a worker's carried items to a building or structure that accepts them, building on the
 * MoveItem flow. AssessTarget records the worker's node as startPosition and drops stale
 * unspecified targets before base assessment runs. CalcTarget keeps a specified target. Otherwise
 * it picks one carried item type. For flexible house dropoffs of house-sellable items it first
 * tries a nearby house or linked market, then falls back to the closest accepting target from
 * startPosition. Completion repeats the behavior while items remain at a structure target, and a
 * failed transfer clears an unspecified target and reassesses.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Timers;

public class DropOffItem : MoveItem {

    /// <summary>
    /// When true and the chosen item is sellable at a house, CalcTarget tries
    /// BestHouseDropoffLegacy before the general closest-target search.
    /// </summary>
    public bool isFlexibleHouseDropoff;
    /// <summary>
    /// Passed straight through to BuildingManager.ClosestTargetAccepting and saved with the
    /// behavior.
    /// </summary>
    public bool isPotentialAutoPathDropoff;
    public bool completeWhenEmpty;

    /// <summary>
    /// CalcTarget searches from this point, and saving it lets a loaded behavior search from the
    /// same spot.
    /// </summary>
    public Vector3 startPosition;

    /// <summary>
    /// Gives the behavior a fresh TargetData, so later code dereferences moveItemTarget without
    /// creating one.
    /// </summary>
    public static DropOffItem CreateDropOffItem() {
        DropOffItem result = ScriptableObject.CreateInstance<DropOffItem>();
        result.moveItemTarget = new TargetData();
        result.type = BehaviorType.DropOffItem;
        result.category = BehaviorCategory.Command;
        result.OnCreated();
        return result;
    }
	
    /// <summary>
    /// Only startPosition and the two dropoff flags are added; completeWhenEmpty is not written, so
    /// a loaded instance has it false.
    /// </summary>
    public override BehaviorData GetData() {
        BehaviorData data = base.GetData();
        data.AddProperty("startPosition", PositionData.Write(startPosition));
        data.AddBool("isFlexibleHouseDropoff", isFlexibleHouseDropoff);
        data.AddBool("isPotentialAutoPathDropoff", isPotentialAutoPathDropoff);
        return data;
    }

    /// <summary>
    /// Key strings must match those written in GetData.
    /// </summary>
    protected override void LoadFromData(BehaviorData data, ItemAgent agent) {
        base.LoadFromData(data, agent);
        startPosition = data.VectorForProperty("startPosition");
        isFlexibleHouseDropoff = data.BoolProperty("isFlexibleHouseDropoff");
        isPotentialAutoPathDropoff = data.BoolProperty("isPotentialAutoPathDropoff");
    }

    /// <summary>
    /// Eligible only if the worker carries something to drop: any item when validItemTypes is null
    /// or empty, otherwise at least one item of a listed type.
    /// </summary>
    public override bool ShouldBeCurrent() {
        if (!base.ShouldBeCurrent()) {
            return false;
        }
        if (validItemTypes == null || validItemTypes.Count == 0) {
            return (itemAgent.inventory.totalItemCount > 0);
        }
        return itemAgent.inventory.CountList(validItemTypes) > 0;
    }

    /// <summary>
    /// With a type filter, the target stays valid only if the worker holds a listed type that the
    /// target would suggest as a dropoff; carrying wood with the filter {wood, stone} keeps a
    /// target that suggests wood even if it refuses stone.
    /// </summary>
    private bool IsDropoffStillValid(BehaviorTarget t) {
        if (validItemTypes == null || validItemTypes.Count == 0) {
            return true;
        }
        foreach (ItemType iType in validItemTypes) {
            if (itemAgent.inventory.CountFilter(iType) > 0) {
                if (t.ShouldSuggestAsDropoff(iType)) {
                    return true;
                }
            }
        }
        return false;
    }

    public override void AssessTarget() {
        // Refreshed before base.AssessTarget so a recalculated target is searched from where the
        // worker stands now.
        startPosition = itemAgent.occupiedNode.position.WorldVector;
        if (moveItemTarget != null && null != moveItemTarget.behaviorTarget && !moveItemTarget.isSpecified && moveItemTarget.behaviorTarget is House) {
            moveItemTarget.Clear(); //always clear house target in dump resources, we'll recalculate it
        }
        else if (null != moveItemTarget.behaviorTarget && !moveItemTarget.isSpecified && !IsDropoffStillValid(moveItemTarget.behaviorTarget)) {
            moveItemTarget.Clear();
        }
        base.AssessTarget();
        // A structure with a path filter needs the worker to carry that exact type; ItemType.None
        // means no filter.
        if (null != moveItemTarget.structure) {
            ItemType fType = moveItemTarget.structure.PathFilter();
            if (ItemType.None != fType && itemAgent.inventory.CountFilter(fType) == 0) {
                Invalidate(InvalidBehaviorReason.IncompatibleItemType);
            }
        }
    }

    /// <summary>
    /// Returns null when no lodge lies within 30 blocks of the worker. Because bestDemandAmount
    /// starts at 0, a zero-demand house can still win on distance: two zero-demand houses at 10 and
    /// 20 blocks give the one at 10.
    /// </summary>
    private TargetData BestHouseDropoffLegacy() {
        float bestDemandAmount = 0;
        int bestBlockDist = int.MaxValue;//blockDistance
        House bestHouse = null;
        HashSet<Building> housesNearWorker = BuildingManager.Instance.buildings.GetList(BuildingType.Lodge);
        if (null != housesNearWorker) { //choose the house with the highest demand for any item we have, using that demand amount as a tiebreaker over proximity
            foreach (House h in housesNearWorker) {
                int bd = itemAgent.occupiedNode.position.BlockDistance(h.block.Position);
                if (bd <= 30) {
                    float houseDemandForItem = h.HighestDemandForItemInList(itemAgent.inventory.itemList);
                    if (houseDemandForItem > bestDemandAmount) {
                        bestDemandAmount = houseDemandForItem;
                        bestHouse = h;
                        bestBlockDist = bd;
                    } else if (houseDemandForItem == bestDemandAmount && bd < bestBlockDist) {
                        bestHouse = h;
                        bestBlockDist = bd;
                    }
                }
            }
        }
        if (null != bestHouse) {
            if (bestHouse.linkedMarkets != null) {
                for (int i=0;i<bestHouse.linkedMarkets.Count;i++) {
                    Market m = bestHouse.linkedMarkets[i];
                    int bd = m.block.Position.BlockDistance(bestHouse.block.Position);
                    // A market qualifies within twice the house distance or 30 blocks, whichever
                    // is larger: house at 20 blocks allows markets up to 40 from it, house at 8
                    // allows up to 30. The first qualifying market in list order wins.
                    if (bd <= bestBlockDist * 2 || bd <= 30) {
                        // Space is checked for the single item AnyItem returns, not necessarily
                        // the type that drove the demand.
                        if (m.inventory.HasSpaceForSingleItem(itemAgent.inventory.AnyItem(), SlotFilter.None)) {
                            return new TargetData(m);
                        }
                    }
                }
            }
            return new TargetData(bestHouse);
        }
        return null;
    }

    protected override TargetData CalcTarget() {
        // A specified target is returned as is, so recalculation never replaces a player's choice.
        if (moveItemTarget != null && moveItemTarget.isSpecified) {
            return moveItemTarget;
        }
        ItemType type;
        if (validItemTypes == null || validItemTypes.Count == 0) {
            type = itemAgent.inventory.AnyItem();
        } else {
            type = itemAgent.inventory.AnyItemInList(validItemTypes);
        }
        if (ItemType.None == type) {
            Debug.LogError("ERROR - COULDN'T CALCULATE A VALID TARGET TYPE FOR DROPOFF");
        }
        if (isFlexibleHouseDropoff && Item.IsSellableAtHouse(type)) {
            TargetData legacyTargeting = BestHouseDropoffLegacy();
            if (null != legacyTargeting) {
                return legacyTargeting;
            }
        }
        // The origin is the node near startPosition, which matches the worker's node right after
        // AssessTarget.
        NavData originNav = NavManager.Instance.GetDataNearby(startPosition);
        if (null == originNav) {
            Debug.LogError("UNABLE TO FIND DROPOFF ORIGIN NODE NEAR " + startPosition);
        }
        TargetData td = BuildingManager.ClosestTargetAccepting(type, originNav, itemAgent.type, excludeTarget, isPotentialAutoPathDropoff);
        return td;
    }

    protected override void OnTransferTimerComplete() {
        TryDropOffToCalculatedTarget();
    }
    /// <summary>
    /// Targets without a structure always complete normally, even with items left.
    /// </summary>
    public override void OnCompleted() {
        bool completeItem = true;
        if (InvalidBehaviorReason.None == invalidReason && null != moveItemTarget.structure) { //if we were able to drop off but there's still items to drop off, try again but do not do more lifecycle
            if (itemAgent.inventory.totalItemCount > 0) {
                completeItem = false;
            }
        }
        if (completeItem) {
            base.OnCompleted();
        }
    }

    /// <summary>
    /// Type failures use base handling. Other failures on an unspecified target clear it, set
    /// PendingAssess and invalidate, so the next assessment can pick another destination. Specified
    /// targets keep base handling.
    /// </summary>
    protected override void OnTransferFailed(ItemTransferResult result) {
        if (result == ItemTransferResult.IncompatibleType || result == ItemTransferResult.NoItemSpecified) {
            base.OnTransferFailed(result);
        } else {
            if (!moveItemTarget.isSpecified) {
                moveItemTarget.Clear();
                itemAgent.moveState = MoveState.PendingAssess;
                Invalidate(InvalidBehaviorReason.ItemTransferFailed);
            } else {
                base.OnTransferFailed(result);
            }
        }
    }

    /// <summary>
    /// After the arrow, a building target shows its building sprite and a structure target shows
    /// its definition icon. Nothing is added when no target is assigned or the behavior target is
    /// not a Building.
    /// </summary>
    public override void ConfigureWorkerOverview(WorkerOverviewItem item) {
        item.AddArrowSpacer();
        if (TargetData.IsAssigned(moveItemTarget)) {
            if (null != moveItemTarget.behaviorTarget) {
                if (moveItemTarget.behaviorTarget is Building) {
                    Building b = (moveItemTarget.behaviorTarget as Building);
                    item.AddTaskIcon(b.type, IconManager.SpriteForBuilding(b.type));
                }
            } else if (null != moveItemTarget.structure) {
                item.AddTaskIcon(moveItemTarget.structure.type, Data.GetStructureDef(moveItemTarget.structure.type).icon);
            }
        }
    }

}
