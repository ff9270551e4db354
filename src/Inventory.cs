using System;
using System.Collections.Generic;

/// <summary>
/// The slots of a building, agent, carrier or resource, and a summary of what they hold. itemList
/// and totalItemCount are a cache: every change made through this class refreshes them, and code
/// that edits slots directly calls CalcItemListMetadata afterwards.
/// </summary>
public class Inventory
{
	public delegate void OnAdded(ItemCount added);

	public ItemSlotList itemSlotList;
	public ItemList itemList;
	public int totalItemCount;

	// The single item a resource inventory holds, such as the ore of a rock.
	public ItemType singleItemType;

	public bool isStorage;
	public bool forceSlotUniqueness;
	public bool isDeletionPrevented;
	public bool isExpandableHouse;
	public bool usesSharedInventory;
	public bool drawAsGrid;

	public OnAdded onAddedDelegate;

	private List<ItemType> reusableTypeList = new List<ItemType>();

	public Inventory()
	{
		itemSlotList = new ItemSlotList(this);
		itemList = new ItemList();
	}

	#region Slots

	public int SlotCount()
	{
		return itemSlotList.SlotCount();
	}

	public ItemSlot SlotAtIndex(int index)
	{
		return itemSlotList.SlotAtIndex(index);
	}

	public void AddSlot(ItemSlot slot)
	{
		slot.parentInventory = this;
		itemSlotList.itemSlots.Add(slot);
		CalcItemListMetadata();
	}

	/// <summary>
	/// A carrying slot for an agent or carrier; a designated type makes it dedicated to that item.
	/// </summary>
	public void CreateAgentSlot(ItemType designatedType, int capacity)
	{
		SlotType slotType = designatedType == ItemType.None ? SlotType.WorkerTransport : SlotType.WorkerTransportDedicated;
		AddSlot(new ItemSlot(slotType, designatedType, capacity));
	}

	/// <summary>
	/// An empty resource slot; the source fills it when it has grown.
	/// </summary>
	public void CreateResourceWithCapacity(ItemType type, int capacity)
	{
		singleItemType = type;
		AddSlot(new ItemSlot(SlotType.Resource, type, capacity));
	}

	/// <summary>
	/// Takes over slots restored from a save. Runtime-only slot state is set up again here.
	/// </summary>
	public void InitializeFromSlots(List<ItemSlot> slots)
	{
		itemSlotList.itemSlots = new List<ItemSlot>();
		if (slots != null) {
			foreach (ItemSlot slot in slots) {
				slot.parentInventory = this;
				slot.isFilterConversion = slot.baseSlotType == SlotType.Input && Item.IsConversionFilter(slot.designatedItemType);
				itemSlotList.itemSlots.Add(slot);
			}
		}
		CalcItemListMetadata();
	}

	/// <summary>
	/// Removes every slot; the owner creates its default slots again.
	/// </summary>
	public void ResetToDefault()
	{
		itemSlotList.itemSlots.Clear();
		CalcItemListMetadata();
	}

	/// <summary>
	/// Empties every slot but keeps the slots and their designations.
	/// </summary>
	public void Clear()
	{
		itemSlotList.EmptySlots();
		CalcItemListMetadata();
	}

	/// <summary>
	/// Fills each slot designated for a plain item up to its capacity.
	/// </summary>
	public void FillDesignatedSlotsToCapacity()
	{
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			ItemType type = slot.filledItemType != ItemType.None ? slot.filledItemType : slot.designatedItemType;
			if (type == ItemType.None || (Item.IsFilter(type) && !slot.isFilterConversion)) {
				continue;
			}
			slot.SetFillTypeAndCapacity(type);
			slot.itemCount = slot.itemCapacity;
			slot.ActivateChangeDelegates();
		}
		CalcItemListMetadata();
	}

	public bool isOutputOnly {
		get {
			if (isExpandableHouse) {
				return false;
			}
			foreach (ItemSlot slot in itemSlotList.itemSlots) {
				if (slot.baseSlotType != SlotType.Output && slot.baseSlotType != SlotType.Resource) {
					return false;
				}
			}
			return true;
		}
	}

	public void CalcItemListMetadata()
	{
		itemList.Clear();
		totalItemCount = 0;
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && slot.filledItemType != ItemType.None) {
				itemList.AddItem(slot.filledItemType, slot.itemCount);
				totalItemCount += slot.itemCount;
			}
		}
	}

	#endregion

	#region Counting

	public int Count()
	{
		return itemSlotList.Count();
	}

	public int Count(ItemType type)
	{
		return itemSlotList.Count(type);
	}

	/// <summary>
	/// Counts every held item that matches the filter, or the type itself for a plain item.
	/// </summary>
	public int CountFilter(ItemType filter)
	{
		int total = 0;
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && Item.MatchesFilterCache(slot.filledItemType, filter)) {
				total += slot.itemCount;
			}
		}
		return total;
	}

	public int CountList(List<ItemType> filters)
	{
		int total = 0;
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && MatchesAny(slot.filledItemType, filters)) {
				total += slot.itemCount;
			}
		}
		return total;
	}

	public bool HasItemWithFilter(ItemType filter)
	{
		return CountFilter(filter) > 0;
	}

	public bool HasItemInList(List<ItemType> filters)
	{
		return AnyItemInList(filters) != ItemType.None;
	}

	public ItemType AnyItem()
	{
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && slot.filledItemType != ItemType.None) {
				return slot.filledItemType;
			}
		}
		return ItemType.None;
	}

	public ItemType AnyItem(ItemType filter)
	{
		if (filter == ItemType.None) {
			return AnyItem();
		}
		return itemSlotList.UnspecifiedItemInInventory(filter);
	}

	public ItemType AnyItemInList(List<ItemType> filters)
	{
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && MatchesAny(slot.filledItemType, filters)) {
				return slot.filledItemType;
			}
		}
		return ItemType.None;
	}

	static bool MatchesAny(ItemType type, List<ItemType> filters)
	{
		if (filters == null) {
			return false;
		}
		for (int i = 0; i < filters.Count; i++) {
			if (Item.MatchesFilterCache(type, filters[i])) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Held types and the plain types slots are designated for, each once. The list is reused by
	/// the next call.
	/// </summary>
	public List<ItemType> UniqueDesignatedOrAvailableTypes()
	{
		reusableTypeList.Clear();
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.itemCount > 0 && slot.filledItemType != ItemType.None && !reusableTypeList.Contains(slot.filledItemType)) {
				reusableTypeList.Add(slot.filledItemType);
			}
			else if (slot.designatedItemType != ItemType.None && !Item.IsFilter(slot.designatedItemType) && !reusableTypeList.Contains(slot.designatedItemType)) {
				reusableTypeList.Add(slot.designatedItemType);
			}
		}
		return reusableTypeList;
	}

	public ItemList ToItemList()
	{
		CalcItemListMetadata();
		ItemList list = new ItemList();
		list.AddList(itemList);
		return list;
	}

	#endregion

	#region Capacity

	public int RemainingItemCapacity(ItemType type)
	{
		return RemainingItemCapacity(type, SlotFilter.None);
	}

	public int RemainingItemCapacity(ItemType type, SlotFilter slotFilter)
	{
		return Math.Max(0, itemSlotList.RemainingItemCapacity(type, slotFilter));
	}

	public bool HasSpaceForItem(ItemType type, int count)
	{
		return HasSpaceForItem(type, count, SlotFilter.None);
	}

	public bool HasSpaceForItem(ItemType type, int count, SlotFilter slotFilter)
	{
		if (type == ItemType.None || count <= 0) {
			return false;
		}
		return RemainingItemCapacity(type, slotFilter) >= count;
	}

	public bool HasSpaceForSingleItem(ItemType type, SlotFilter slotFilter)
	{
		if (type == ItemType.None) {
			return false;
		}
		return itemSlotList.HasAnyCapacity(type, slotFilter);
	}

	public bool HasAnyRemainingCapacity()
	{
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.active && slot.baseSlotType != SlotType.Output && slot.remainingCapacity > 0) {
				return true;
			}
		}
		return isExpandableHouse;
	}

	/// <summary>
	/// True when some slot could ever hold the type, whatever it holds now.
	/// </summary>
	public bool IsCompatibleType(ItemType type)
	{
		if (isExpandableHouse) {
			return Item.IsSellableAtHouse(type);
		}
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (!slot.active || slot.baseSlotType == SlotType.Output) {
				continue;
			}
			if (Item.IsPackage(type) && !slot.acceptsPackages) {
				continue;
			}
			if (Item.MatchesPackageFilter(type, slot.designatedItemType)) {
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Adding and removing

	public void AddItem(ItemType type)
	{
		AddItem(type, 1, SlotFilter.None);
	}

	public void AddItem(ItemType type, SlotFilter slotFilter)
	{
		AddItem(type, 1, slotFilter);
	}

	public void AddItem(ItemType type, int count)
	{
		AddItem(type, count, SlotFilter.None);
	}

	public void AddItem(ItemType type, int count, SlotFilter slotFilter)
	{
		if (type == ItemType.None || count <= 0) {
			return;
		}
		itemSlotList.AddItem(type, count, slotFilter);
		CalcItemListMetadata();
	}

	public void RemoveItem(ItemType type)
	{
		RemoveItem(type, 1);
	}

	/// <summary>
	/// Takes the exact type first; a filter then takes from any slot holding a matching item.
	/// </summary>
	public void RemoveItem(ItemType type, int count)
	{
		int remaining = count;
		int exact = Math.Min(remaining, itemSlotList.Count(type));
		if (exact > 0) {
			itemSlotList.RemoveItem(type, exact, SlotFilter.None);
			remaining -= exact;
		}
		if (remaining > 0 && Item.IsFilter(type)) {
			foreach (ItemSlot slot in itemSlotList.itemSlots) {
				if (remaining <= 0) {
					break;
				}
				if (slot.itemCount > 0 && Item.MatchesFilterCache(slot.filledItemType, type)) {
					int taken = Math.Min(remaining, slot.itemCount);
					slot.RemoveItems(taken);
					remaining -= taken;
				}
			}
		}
		CalcItemListMetadata();
	}

	/// <summary>
	/// Adds as much of the count as fits and returns how many went in.
	/// </summary>
	public int TryDepositIntoPreferredSlot(ItemType type, int count)
	{
		int amount = Math.Min(count, RemainingItemCapacity(type, SlotFilter.ExcludeOutput));
		if (amount <= 0) {
			return 0;
		}
		itemSlotList.AddItem(type, amount, SlotFilter.ExcludeOutput);
		CalcItemListMetadata();
		return amount;
	}

	/// <summary>
	/// Adds what fits of each type; true when everything went in.
	/// </summary>
	public bool TryAddList(ItemList list)
	{
		bool addedAll = true;
		foreach (KeyValuePair<ItemType, int> pair in list.items) {
			if (TryDepositIntoPreferredSlot(pair.Key, pair.Value) < pair.Value) {
				addedAll = false;
			}
		}
		return addedAll;
	}

	/// <summary>
	/// Moves everything that fits into the destination, skipping input slots and, when accepted is
	/// not empty, types it does not list. Success when anything moved.
	/// </summary>
	public ItemTransferResult TransferAllPossible(Inventory destination, HashSet<ItemType> accepted)
	{
		if (totalItemCount <= 0) {
			return ItemTransferResult.InsufficientSourceItem;
		}
		bool anyMoved = false;
		bool anyCompatible = false;
		foreach (ItemSlot slot in itemSlotList.itemSlots) {
			if (slot.itemCount <= 0 || slot.baseSlotType == SlotType.Input) {
				continue;
			}
			ItemType type = slot.filledItemType;
			if (accepted != null && accepted.Count > 0 && !Item.MatchesFilterSet(type, accepted)) {
				continue;
			}
			if (!destination.IsCompatibleType(type)) {
				continue;
			}
			anyCompatible = true;
			int moved = destination.TryDepositIntoPreferredSlot(type, slot.itemCount);
			if (moved > 0) {
				slot.RemoveItems(moved);
				anyMoved = true;
			}
		}
		CalcItemListMetadata();
		if (anyMoved) {
			return ItemTransferResult.Success;
		}
		return anyCompatible ? ItemTransferResult.NotEnoughSpace : ItemTransferResult.IncompatibleType;
	}

	#endregion
}
