/*
 * Base behavior for moving items between an agent and a target: it holds the item filter, the
 * target and a transfer timer, and saves and restores them through GetData and LoadFromData.
 * AssessTarget gets a target from the overridable CalcTarget, and FinalizeTarget then sets the nav
 * node, the search condition, the transfer duration and the adjacency rule before it either marks
 * the agent as arrived or queues a path. While the agent is at the target, UpdateWhileAtTarget
 * adds up game time until it reaches transferTimeTarget and then calls OnTransferTimerComplete.
 * Subclasses implement that hook with TryPickUpFromCalculatedTarget or
 * TryDropOffToCalculatedTarget. A transfer ends in OnCompleted, which resets the timer, or in
 * OnTransferFailed, which turns the result into an invalid reason.
 */
using System.Collections.Generic;

[System.Serializable]
public class MoveItem : Behavior
{
	/// <summary>
	/// Item types this behavior may move; when it is null or empty, ShouldTransferItem lets every
	/// type through.
	/// </summary>
	public List<ItemType> validItemTypes;
	public TargetData moveItemTarget;
	public BehaviorTarget excludeTarget;

	/// <summary>
	/// Saved so that a transfer in progress keeps its countdown across a load; GetData writes it
	/// only when it is positive.
	/// </summary>
	[UnityEngine.SerializeField]
	private float transferTimeElapsed;

	/// <summary>
	/// Game time the agent must spend at the target before the transfer fires. It is not saved, so
	/// CalculateTransferDuration rebuilds it on load and in FinalizeTarget.
	/// </summary>
	protected float transferTimeTarget;

	/// <summary>
	/// Scratch list for TryTransfer, kept between calls and cleared at the start of each one.
	/// </summary>
	private List<ItemCount> itemTypesToTransfer;

	public override BehaviorData GetData()
	{
		BehaviorData data = base.GetData();
		// An empty filter is left out of the saved data.
		if (validItemTypes != null && validItemTypes.Count > 0)
		{
			data.AddItemList("validItems", new List<ItemType>(validItemTypes));
		}
		if (TargetData.IsAssigned(moveItemTarget))
		{
			data.targetData = moveItemTarget.SerializedValue();
		}
		if (excludeTarget != null)
		{
			data.AddProperty("excludeTarget", excludeTarget.targetID.ToString());
		}
		if (transferTimeElapsed > 0f)
		{
			data.AddProperty("transferTimeElapsed", transferTimeElapsed.ToString());
		}
		return data;
	}

	protected override void LoadFromData(BehaviorData data, ItemAgent agent)
	{
		base.LoadFromData(data, agent);
		validItemTypes = data.ItemListForProperty("validItems");
		moveItemTarget.LoadTarget(data.targetData);
		excludeTarget = data.BehaviorTargetForProperty("excludeTarget");
		transferTimeElapsed = data.FloatProperty("transferTimeElapsed");
		// transferTimeTarget is not restored from data, so it is recomputed here; otherwise it
		// keeps whatever value it had, zero on a new instance, and the timer check would pass at
		// once.
		CalculateTransferDuration();
	}

	/// <summary>
	/// Virtual so subclasses can set their own duration; the base uses 0.5, or 0.1 when debug fast
	/// workers is on.
	/// </summary>
	protected virtual void CalculateTransferDuration()
	{
		transferTimeTarget = 0.5f;
		if (DebugCommands.debugFastWorkers)
		{
			transferTimeTarget = 0.1f;
		}
	}

	public virtual bool HasTargetItem()
	{
		return itemAgent.inventory.HasItemInList(validItemTypes);
	}

	public override UnityEngine.Sprite Icon()
	{
		if (validItemTypes == null)
		{
			return null;
		}
		foreach (ItemType validItemType in validItemTypes)
		{
			IconManager.SpriteForItem(validItemType);
		}
		return null;
	}

	/// <summary>
	/// index selects an entry of validItemTypes, and an index past the end gives false; the icon is
	/// full alpha when the agent holds at least one item matching that entry.
	/// </summary>
	public override bool IsIconFullAlpha(int index)
	{
		if (validItemTypes == null || validItemTypes.Count <= index)
		{
			return false;
		}
		return itemAgent.inventory.CountFilter(validItemTypes[index]) > 0;
	}

	/// <summary>
	/// Runs on each tick at the target. A lost target invalidates the behavior and zeroes the
	/// timer. Otherwise the hook fires once elapsed reaches the target duration, and only
	/// OnCompleted resets the timer, so a hook that neither completes nor invalidates fires again
	/// on every later tick.
	/// </summary>
	private void AssessTransferTimer()
	{
		if (isInvalid)
		{
			return;
		}
		if (!TargetData.IsAssigned(moveItemTarget))
		{
			Invalidate(InvalidBehaviorReason.MissingTarget);
			transferTimeElapsed = 0f;
		}
		else if (transferTimeElapsed >= transferTimeTarget)
		{
			OnTransferTimerComplete();
		}
	}

	public override void ValidateCurrentTarget()
	{
	}

	public override void AssessTarget()
	{
		// In this class CalcTarget returns moveItemTarget itself; subclasses override it to search
		// for a target.
		moveItemTarget.Load(CalcTarget());
		if (!TargetData.IsAssigned(moveItemTarget))
		{
			// A PermanentlyRanOutOfHarvestTarget reason that is already set is kept rather than
			// replaced with MissingTarget.
			if (invalidReason != InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget)
			{
				Invalidate(InvalidBehaviorReason.MissingTarget);
			}
		}
		else
		{
			FinalizeTarget();
		}
	}

	public override void FinalizeTarget()
	{
		if (!TargetData.IsAssigned(moveItemTarget))
		{
			Invalidate(InvalidBehaviorReason.MissingTarget);
			return;
		}
		targetNode = TargetNavNode();
		navSearchCondition = PathSearchCondition();
		CalculateTransferDuration();
		CalcAdjacentTargeting();
		// Clears any earlier invalid reason now that a target is in place.
		invalidReason = InvalidBehaviorReason.None;
		// If the agent already stands on the target node, the path is marked valid and reached
		// with no search; otherwise a path recalculation is queued.
		if (itemAgent.occupiedNode == targetNode)
		{
			itemAgent.pathState = PathfindState.Valid;
			itemAgent.moveState = MoveState.ReachedTarget;
		}
		else
		{
			itemAgent.QueuePathRecalc();
		}
		itemAgent.RecalculateTargetTransforms();
	}

	/// <summary>
	/// Decides whether standing next to the target counts as reaching it, checking in order. A
	/// behavior target that obstructs its own nav node counts as reached when adjacent; any other
	/// behavior target uses its isAdjacentTransferAllowed; a structure counts unless it is a farm
	/// tile; a node target sets the flag only when the agent's type could not walk onto it. A
	/// walkable node, or a target with none of these, leaves the flag at its previous value.
	/// </summary>
	protected void CalcAdjacentTargeting()
	{
		if (null != moveItemTarget.behaviorTarget && null != moveItemTarget.TargetNavNode() && moveItemTarget.TargetNavNode().GetObstructingBuilding() == moveItemTarget.behaviorTarget)
		{
			isTargetReachedWhenAdjacent = true;
		}
		else if (null != moveItemTarget.behaviorTarget)
		{
			isTargetReachedWhenAdjacent = moveItemTarget.behaviorTarget.isAdjacentTransferAllowed;
		}
		else if (null != moveItemTarget.structure)
		{
			if (moveItemTarget.structure.type == StructureType.FarmTile)
			{
				isTargetReachedWhenAdjacent = false;
			}
			else
			{
				isTargetReachedWhenAdjacent = true;
			}
		}
		else if (null != moveItemTarget.nodeTarget)
		{
			bool isPotentiallyWalkable = moveItemTarget.nodeTarget.IsPotentiallyWalkable(itemAgent.type);
			if (!isPotentiallyWalkable)
			{
				isTargetReachedWhenAdjacent = true;
			}
		}
	}

	protected virtual TargetData CalcTarget()
	{
		return moveItemTarget;
	}

	public override TargetData CurrentTarget()
	{
		return moveItemTarget;
	}

	public override void OnTargetStateChanged(BehaviorTarget changedTarget)
	{
		if (moveItemTarget != null && moveItemTarget.behaviorTarget == changedTarget)
		{
			AssessTarget();
		}
	}

	/// <summary>
	/// Sets the target and the excluded target, and copies items into a new filter list, so later
	/// changes to the set do not reach the behavior.
	/// </summary>
	public void AssignTarget(TargetData genericTarget, BehaviorTarget excludeTarget, HashSet<ItemType> items)
	{
		this.excludeTarget = excludeTarget;
		moveItemTarget.Load(genericTarget);
		validItemTypes = new List<ItemType>();
		validItemTypes.AddRange(items);
	}

	/// <summary>
	/// Adds game time and then checks the timer. Example: with transferTimeTarget 0.5 and ticks of
	/// 0.2, elapsed goes 0.2, 0.4, 0.6 and the hook fires on the third tick.
	/// </summary>
	public override void UpdateWhileAtTarget()
	{
		transferTimeElapsed += TimeManager.deltaGameTime;
		AssessTransferTimer();
	}

	public override void OnReachedTarget()
	{
	}

	protected virtual void OnTransferTimerComplete()
	{
	}

	/// <summary>
	/// Pulls items to the agent, choosing by target kind in order: structure, then a water node,
	/// then a behavior target, and otherwise a permanent error that also clears a target not marked
	/// isSpecified.
	/// </summary>
	protected void TryPickUpFromCalculatedTarget()
	{
		if (null != moveItemTarget.structure)
		{
			if (Structure.IsPhysicalItemPathStructure(moveItemTarget.structure.type))
			{
				PhysicalItemMover physicalItemMover = moveItemTarget.structure.PhysicalItemToCollect();
				if (null != physicalItemMover)
				{
					ItemCount itemCount = physicalItemMover.GetItemCount();
					// The agent must have room for the whole stack. If it does not, nothing
					// happens this tick, and because the timer is not reset the check runs again
					// on the next tick.
					if (itemAgent.inventory.IsCompatibleType(itemCount.itemType) && itemAgent.inventory.HasSpaceForItem(itemCount.itemType, itemCount.count, SlotFilter.None))
					{
						TransferAllPossible(physicalItemMover, itemAgent);
					}
				}
			}
		}
		else if (null != moveItemTarget.nodeTarget && moveItemTarget.nodeTarget.resourceItem == ItemType.Water)
		{
			// A water node always gives exactly one Water and completes at once.
			itemAgent.inventory.AddItem(ItemType.Water, 1, SlotFilter.None);
			itemAgent.OnInventoryChanged(InventoryChangeMode.Add);
			OnCompleted();
		}
		else if (null != moveItemTarget.behaviorTarget)
		{
			TryTransfer(moveItemTarget.behaviorTarget, itemAgent);
		}
		else
		{
			if (!moveItemTarget.isSpecified)
			{
				moveItemTarget.Clear();
			}
			Invalidate(InvalidBehaviorReason.PermanentInventoryError);
		}
	}

	protected void TryDropOffToCalculatedTarget()
	{
		if (null != moveItemTarget.structure)
		{
			if (Structure.IsPhysicalItemPathStructure(moveItemTarget.structure.type))
			{
				// An occupied destination node blocks the drop without completing or invalidating,
				// so the drop is tried again on the next tick.
				if (moveItemTarget.nodeTarget.isOccupied)
				{
					return;
				}
				Structure structure = moveItemTarget.structure;
				ItemType itemType = ItemType.None;
				// A chute takes any held item that passes its path filter and conveyor belts take
				// any item; any other path structure leaves None and fails.
				if (structure.type == StructureType.Chute)
				{
					itemType = itemAgent.inventory.AnyItem(structure.PathFilter());
				}
				else if (structure.type == StructureType.ConveyorBelt || structure.type == StructureType.ConveyorBeltCloth || structure.type == StructureType.ConveyorBeltMagic)
				{
					itemType = itemAgent.inventory.AnyItem();
				}
				if (itemType == ItemType.None)
				{
					Invalidate(InvalidBehaviorReason.ItemTransferFailed);
					return;
				}
				PhysicalItemMover.SpawnFromTarget(itemAgent, itemAgent.occupiedNode, moveItemTarget.nodeTarget, itemType);
				OnCompleted();
			}
			else
			{
				UnityEngine.Debug.LogError("TRIED TRANSFERRING TO INVALID STRUCTURE");
			}
		}
		else
		{
			// Targets that are not structures use the slot-based transfer from the agent to the
			// behavior target.
			TryTransfer(itemAgent, moveItemTarget.behaviorTarget);
		}
	}

	/// <summary>
	/// Moves everything the destination accepts in a single inventory call. Only a Success result
	/// notifies both sides and completes; every other result goes to OnTransferFailed.
	/// </summary>
	protected void TransferAllPossible(BehaviorTarget fromTarget, BehaviorTarget toTarget)
	{
		ItemTransferResult itemTransferResult = fromTarget.inventory.TransferAllPossible(toTarget.inventory, toTarget.ItemsAccepted());
		if (itemTransferResult == ItemTransferResult.Success)
		{
			fromTarget.OnInventoryChanged(InventoryChangeMode.Remove);
			toTarget.OnInventoryChanged(InventoryChangeMode.Add);
			OnCompleted();
		}
		else
		{
			OnTransferFailed(itemTransferResult);
		}
	}

	/// <summary>
	/// For a building target, the question is whether it could ever take anything from the agent's
	/// inventory. If not, the agent runs TestInsertDiscard against the building's accepted items
	/// and the failure is permanent; if so, the behavior waits for an inventory change. For other
	/// targets, space or source shortages wait, type and missing-item errors are permanent, Partial
	/// only logs and leaves the state unchanged, and anything else is ItemTransferFailed.
	/// </summary>
	protected virtual void OnTransferFailed(ItemTransferResult result)
	{
		if (null != moveItemTarget.behaviorTarget && moveItemTarget.behaviorTarget is Building)
		{
			Building building = (Building)moveItemTarget.behaviorTarget;
			if (!building.PotentiallyAcceptsAnyItemFromInventory(itemAgent.inventory))
			{
				itemAgent.TestInsertDiscard(building.ItemsAccepted());
				Invalidate(InvalidBehaviorReason.PermanentInventoryError);
			}
			else
			{
				Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
			}
		}
		else if (result == ItemTransferResult.NotEnoughSpace)
		{
			Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
		}
		else if (result == ItemTransferResult.InsufficientSourceItem)
		{
			Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
		}
		else if (result == ItemTransferResult.IncompatibleType)
		{
			Invalidate(InvalidBehaviorReason.PermanentInventoryError);
		}
		else if (result == ItemTransferResult.NoItemSpecified)
		{
			Invalidate(InvalidBehaviorReason.PermanentInventoryError);
		}
		else if (result == ItemTransferResult.Partial)
		{
			UnityEngine.Debug.Log("Partial");
		}
		else
		{
			Invalidate(InvalidBehaviorReason.ItemTransferFailed);
		}
	}

	public override void OnCompleted()
	{
		// The timer is reset before the base completion, so the next transfer counts from zero.
		transferTimeElapsed = 0f;
		base.OnCompleted();
	}

	/// <summary>
	/// With a non-empty filter, an item passes if it matches any entry through
	/// Item.MatchesFilterCache.
	/// </summary>
	protected virtual bool ShouldTransferItem(ItemType testItem)
	{
		if (validItemTypes != null && validItemTypes.Count > 0)
		{
			foreach (ItemType validItemType in validItemTypes)
			{
				if (Item.MatchesFilterCache(testItem, validItemType))
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Collects the source's types that pass ShouldTransferItem, paired with how many of each the
	/// destination already holds. It fails with InsufficientSourceItem when none pass, and
	/// otherwise moves stacks slot by slot until nothing more fits.
	/// </summary>
	protected void TryTransfer(BehaviorTarget fromTarget, BehaviorTarget toTarget)
	{
		if (itemTypesToTransfer == null)
		{
			itemTypesToTransfer = new List<ItemCount>();
		}
		else
		{
			itemTypesToTransfer.Clear();
		}
		foreach (ItemType item in fromTarget.inventory.UniqueDesignatedOrAvailableTypes())
		{
			if (ShouldTransferItem(item))
			{
				int count = toTarget.inventory.Count(item);
				itemTypesToTransfer.Add(new ItemCount(item, count));
			}
		}
		if (itemTypesToTransfer.Count == 0)
		{
			OnTransferFailed(ItemTransferResult.InsufficientSourceItem);
			return;
		}
		// ItemCount's own ordering sets the order in which types are tried in each pass.
		itemTypesToTransfer.Sort();
		int totalMoved = 0;
		bool movedAny;
		// Repeats passes until one moves nothing, and each pass tries one slot per type. Example:
		// type A sits in slots of 3 and 7 and the destination takes everything; pass one moves 3,
		// pass two moves 7, pass three finds no slot, and totalMoved ends at 10.
		do
		{
			movedAny = false;
			foreach (ItemCount transfer in itemTypesToTransfer)
			{
				// Takes the smallest non-empty slot of this type and skips input slots, so small
				// stacks are emptied first.
				int smallestCount = int.MaxValue;
				ItemSlot sourceSlot = null;
				foreach (ItemSlot slot in fromTarget.inventory.itemSlotList.itemSlots)
				{
					if (slot.filledItemType == transfer.itemType && slot.itemCount != 0 && slot.baseSlotType != SlotType.Input && slot.itemCount < smallestCount)
					{
						sourceSlot = slot;
						smallestCount = slot.itemCount;
					}
				}
				if (sourceSlot == null)
				{
					continue;
				}
				// Offers the slot's whole count; deposited is how many were accepted, which may be
				// fewer.
				int deposited = toTarget.inventory.TryDepositIntoPreferredSlot(transfer.itemType, sourceSlot.itemCount);
				if (deposited > 0)
				{
					sourceSlot.RemoveItems(deposited);
					movedAny = true;
					totalMoved += deposited;
				}
			}
		}
		while (movedAny);
		if (totalMoved > 0)
		{
			// Slot counts were changed directly above, so both inventories recompute their list
			// metadata before the change notifications.
			fromTarget.inventory.CalcItemListMetadata();
			toTarget.inventory.CalcItemListMetadata();
			fromTarget.OnInventoryChanged(InventoryChangeMode.Remove);
			toTarget.OnInventoryChanged(InventoryChangeMode.Add);
			OnCompleted();
		}
		else
		{
			// Nothing moved in any pass, so the failure is reported as lack of space.
			OnTransferFailed(ItemTransferResult.NotEnoughSpace);
		}
	}

	/// <summary>
	/// Swaps in the new node when the old one is replaced; FinalizeTarget runs again only if this
	/// is the agent's current behavior.
	/// </summary>
	public override void ReplaceTargetNode(NavData oldNode, NavData newNode)
	{
		if (moveItemTarget != null && moveItemTarget.nodeTarget == oldNode)
		{
			moveItemTarget.nodeTarget = newNode;
			if (this == itemAgent.currentBehavior)
			{
				FinalizeTarget();
			}
		}
	}

	public override string DebugText()
	{
		return Item.PrintedItemList(validItemTypes);
	}
}
