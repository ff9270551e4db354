/*
 * Pick-up behavior built on MoveItem. It finds a source for the filtered item types near
 * startPosition, shaped by what dropOffTarget accepts when there is one, and pulls items into the
 * agent when the transfer timer fires. CalcTarget keeps a target marked isSpecified. Otherwise it
 * builds a set of item types and returns the first source BuildingManager finds, in the set's
 * enumeration order. ShouldTransferItem also checks what the target offers for pickup, and a
 * change to the drop-off re-runs target assessment.
 */
using System.Collections.Generic;

[System.Serializable]
public class PickUpItem : MoveItem
{
	/// <summary>
	/// Origin for the source search; it is saved and restored with the behavior.
	/// </summary>
	public GridPos startPosition;

	public BehaviorTarget dropOffTarget;

	public bool completeWhenFull;

	public static PickUpItem CreatePickUpItem()
	{
		PickUpItem pickUpItem = UnityEngine.ScriptableObject.CreateInstance<PickUpItem>();
		pickUpItem.moveItemTarget = new TargetData();
		pickUpItem.type = BehaviorType.PickUpItem;
		pickUpItem.category = BehaviorCategory.Command;
		pickUpItem.title = "Pick Up";
		pickUpItem.OnCreated();
		return pickUpItem;
	}

	public override BehaviorData GetData()
	{
		BehaviorData data = base.GetData();
		data.AddProperty("startPosition", PositionData.Write(startPosition));
		if (null != dropOffTarget)
		{
			data.AddProperty("dropOffTarget", dropOffTarget.targetID.ToString());
		}
		return data;
	}

	protected override void LoadFromData(BehaviorData data, ItemAgent agent)
	{
		base.LoadFromData(data, agent);
		startPosition = data.PosForProperty("startPosition");
		dropOffTarget = data.BehaviorTargetForProperty("dropOffTarget");
	}

	/// <summary>
	/// Keeps only the behavior target, so a TargetData for a node or a structure leaves whatever
	/// behaviorTarget it holds.
	/// </summary>
	public void AssignDropoff(TargetData dropOffObject)
	{
		dropOffTarget = dropOffObject.behaviorTarget;
	}

	/// <summary>
	/// Both overloads replace the target and build a new filter list before the extra configuration
	/// hook runs.
	/// </summary>
	public void LoadFromTarget(TargetData cursorTarget, ItemType validItem)
	{
		moveItemTarget.Load(cursorTarget);
		validItemTypes = new List<ItemType>();
		validItemTypes.Add(validItem);
		PerformAdditionalLoadConfiguration();
	}

	public void LoadFromTarget(TargetData cursorTarget, HashSet<ItemType> validItems)
	{
		moveItemTarget.Load(cursorTarget);
		validItemTypes = new List<ItemType>();
		validItemTypes.AddRange(validItems);
		PerformAdditionalLoadConfiguration();
	}

	/// <summary>
	/// The behavior stays active only while the agent has room for at least one valid item, or any
	/// room when the filter is empty.
	/// </summary>
	public override bool ShouldBeCurrent()
	{
		if (!base.ShouldBeCurrent())
		{
			return false;
		}
		return HasSpaceForAnyValidItem();
	}

	/// <summary>
	/// Returns true if there is at least one item in the inventory of the requested type. 
	/// If no items are specified, checks for any items.
	/// </summary>
	private bool HasAnyValidItem()
	{
		if (validItemTypes == null || validItemTypes.Count == 0)
		{
			return itemAgent.inventory.totalItemCount > 0;
		}
		for (int i = 0; i < validItemTypes.Count; i++)
		{
			if (itemAgent.inventory.Count(validItemTypes[i]) > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true if there is space for at least one item of the requested type. 
	/// If no items are specified, checks for any space.
	/// </summary>
	protected bool HasSpaceForAnyValidItem()
	{
		if (validItemTypes == null || validItemTypes.Count == 0)
		{
			return itemAgent.inventory.HasAnyRemainingCapacity();
		}
		for (int i = 0; i < validItemTypes.Count; i++)
		{
			if (itemAgent.inventory.HasSpaceForSingleItem(validItemTypes[i], SlotFilter.None))
			{
				return true;
			}
		}
		return false;
	}

	protected override TargetData CalcTarget()
	{
		// A target marked isSpecified is kept as it is and no search is made.
		if (moveItemTarget != null && moveItemTarget.isSpecified)
		{
			return moveItemTarget;
		}
		HashSet<ItemType> hashSet = new HashSet<ItemType>();
		if (null != dropOffTarget)
		{
			// With a drop-off, the search set is built by merging the filter with the drop-off's
			// accepted items through Item.LoadMergedIntoList.
			Item.LoadMergedIntoList(validItemTypes, dropOffTarget.ItemsAccepted(), hashSet);
		}
		else
		{
			hashSet.UnionWith(validItemTypes);
		}
		// Each type searches within its own maximum resource distance; the first type that finds a
		// source wins, and null means none was found.
		foreach (ItemType item in hashSet)
		{
			int maxDistance = Item.MaxResourceSearchDistance(item);
			TargetData targetData = BuildingManager.ClosestTargetProviding(item, itemAgent, startPosition, dropOffTarget, false, false, maxDistance);
			if (targetData != null)
			{
				return targetData;
			}
		}
		return null;
	}

	protected virtual bool IsItemTypeValid(ItemType testItem)
	{
		// Dereferences dropOffTarget, so this needs a drop-off to be set; output slots do not
		// count toward capacity.
		return dropOffTarget.inventory.RemainingItemCapacity(testItem, SlotFilter.ExcludeOutput) > 0;
	}

	public override bool IsTemporarilyInvalid()
	{
		return false;
	}

	protected override void OnTransferTimerComplete()
	{
		TryPickUpFromCalculatedTarget();
	}

	public override void OnTargetStateChanged(BehaviorTarget changedTarget)
	{
		// A change on the drop-off re-picks the target; any other change goes to the base check
		// against the pickup target.
		if (dropOffTarget == changedTarget)
		{
			AssessTarget();
		}
		else
		{
			base.OnTargetStateChanged(changedTarget);
		}
	}

	protected override bool ShouldTransferItem(ItemType testItem)
	{
		if (!base.ShouldTransferItem(testItem))
		{
			return false;
		}
		// Second filter: when the target reports a non-empty set of items available for pickup,
		// the item must also match that set; a null or empty set adds no limit.
		HashSet<ItemType> hashSet = moveItemTarget.ItemsAvailableForPickup();
		if (hashSet != null && hashSet.Count > 0)
		{
			return Item.MatchesFilterSet(testItem, hashSet);
		}
		return true;
	}

	/// <summary>
	/// Adds an icon for each filtered item and then one for the target building or structure, if
	/// there is one.
	/// </summary>
	public override void ConfigureWorkerOverview(WorkerOverviewItem item)
	{
		base.ConfigureWorkerOverview(item);
		foreach (ItemType validItemType in validItemTypes)
		{
			item.AddTaskIcon(validItemType, IconManager.SpriteForItem(validItemType));
		}
		if (moveItemTarget == null)
		{
			return;
		}
		if (null != moveItemTarget.behaviorTarget)
		{
			if (moveItemTarget.behaviorTarget is Building)
			{
				Building building = (Building)moveItemTarget.behaviorTarget;
				item.AddTaskIcon(building.type, IconManager.SpriteForBuilding(building.type));
			}
		}
		else if (null != moveItemTarget.structure)
		{
			item.AddTaskIcon(moveItemTarget.structure.type, Data.GetStructureDef(moveItemTarget.structure.type).icon);
		}
	}
}
