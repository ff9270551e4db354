/*
 * Manages the slots of one inventory: totals, capacity checks, and adding or removing items by
 * splitting an amount across slots. Behaviour depends on two flags of the owning Inventory.
 * forceSlotUniqueness keeps each item type in one slot, and isExpandableHouse accepts any sellable
 * item with a fixed capacity per item and adds new slots on demand. AddItem relies on
 * PrioritySlotToAddItem, and RemoveItem on HighestPriorityRemoveSlot, to choose the next slot,
 * looping until the amount is moved or no slot remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;


[Serializable]
public class ItemSlotList {
    public List<ItemSlot> itemSlots;
    private Inventory parentInventory;

    public ItemSlotList(Inventory parent) {
        itemSlots = new List<ItemSlot>();
        parentInventory = parent;
    }

    /// <summary>
    /// Totals the items across all slots, whatever their type.
    /// </summary>
    public int Count() {
        int ret = 0;
        for (int i = 0; i < itemSlots.Count; i++) {
            ret += itemSlots[i].itemCount;
        }
        return ret;
    }

    public int SlotCount() {
        return itemSlots.Count;
    }

    public ItemSlot SlotAtIndex(int index) {
        return itemSlots[index];
    }

    /// <summary>
    /// Counts exact filledItemType matches only, so a filter type does not match the concrete items
    /// under it.
    /// </summary>
    public int Count(ItemType itemType) {
        //sum for each slot in our slots

        int ret = 0;
        for (int i = 0; i < itemSlots.Count; i++) {
            if (itemSlots[i].filledItemType == itemType) {
                ret += itemSlots[i].itemCount;
            }
        }
        return ret;
    }

    /// <summary>
    /// True if any slot would accept the type when output slots are excluded.
    /// </summary>
    public bool IsDefaultItemTarget(ItemType type) {
        for (var i = 0; i < itemSlots.Count; i++) {
            if (itemSlots[i].CanCurrentlyAccept(type, SlotFilter.ExcludeOutput)) {
                return true;
            }
        }

        return false;
    }

    public bool ShowInHighlightPanel() {
        return true;
    }
    
    /// <summary>
    /// Returns the concrete type held in the first non-empty slot whose contents match the filter.
    /// Returns None when there is no slot list or no such slot.
    /// </summary>
    public ItemType UnspecifiedItemInInventory(ItemType filter) {
        if (itemSlots == null) {
            return ItemType.None;
        }

        for (int i = 0; i < itemSlots.Count; i++) {
            var itemSlot = itemSlots[i];
            if (itemSlot.itemCount > 0 && Item.MatchesFilterCache(itemSlot.filledItemType, filter)) {
                return itemSlot.filledItemType;
            }
        }

        return ItemType.None;
    }

    public bool HasDesignatedSlot(ItemType type) {
        for (var i = 0; i < itemSlots.Count; i++) {
            if (itemSlots[i].designatedItemType == type) {
                return true;
            }
        }

        return false;
    }

    

    /// <summary>
    /// Splits the amount across slots chosen one at a time: adding 10 where the first chosen slot
    /// takes 6 puts the other 4 in the next chosen slot. A null slot or a slot that takes nothing
    /// ends the loop with an error, so the loop cannot spin forever, but items already placed stay
    /// placed.
    /// </summary>
    public void AddItem(ItemType type, int count, SlotFilter slotFilter) {
        int remainingToTransfer = count;
        while (remainingToTransfer > 0) {
            var slot = PrioritySlotToAddItem(type, slotFilter);
            if (slot == null) {
                Debug.LogError("Unable to add item " + type + "...null target slot");
                return;
            }
            var transferred = slot.TryAddItem(type, remainingToTransfer);
            remainingToTransfer -= transferred;
            if (transferred <= 0) {
                Debug.LogError("Unexpected error transferring item " + type);
                return;
            }
        }
    }

    /// <summary>
    /// Removes from one slot at a time, each time the last eligible slot in list order, until the
    /// amount is gone. If no slot is found, it logs an error and leaves the remainder in place.
    /// </summary>
    public void RemoveItem(ItemType type, int count, SlotFilter slotFilter) {
        int remainingToTransfer = count;
        while (remainingToTransfer > 0) {
            var slot = HighestPriorityRemoveSlot(type, slotFilter);
            if (slot == null) {
                Debug.LogError("Unable to find valid slot for item:" + type);
                return;
            }

            var transferred = Math.Min(remainingToTransfer, slot.itemCount);
            slot.RemoveItems(transferred);
            remainingToTransfer -= transferred;

            if (transferred <= 0) {
                Debug.LogError("Unexpected error transferring item " + type);
                return;
            }
        }
    }

    /// <summary>
    /// Scans every slot and keeps the last match, so later slots are emptied first.
    /// </summary>
    ItemSlot HighestPriorityRemoveSlot(ItemType type, SlotFilter slotFilter) {
        ItemSlot output = null;
        for (int i = 0; i < itemSlots.Count; i++) {
            
            var slot = itemSlots[i];
            if (slot.filledItemType == type && slot.itemCount > 0 && slot.MatchesSlotFilter(slotFilter)) {
                output = slot;
            }
        }

        return output;
    }

    /// <summary>
    /// Clears each slot's contents but keeps its designated type.
    /// </summary>
    public void EmptySlots() {
        for (var i = 0; i < itemSlots.Count; i++) {
            itemSlots[i].itemCount = 0;
            itemSlots[i].filledItemType = ItemType.None;
        }
    }

    public bool CanSupplyItem(ItemType itemType) {
        for (var i = 0; i < itemSlots.Count; i++) {
            if (itemSlots[i].CanCurrentlyProvide(itemType)) {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// With forceSlotUniqueness, the first slot designated for or holding the type decides the
    /// answer on its own; if there is no such slot, the later checks run. An expandable house
    /// accepts any sellable item without looking at its slots.
    /// </summary>
    public bool HasAnyCapacity(ItemType type, SlotFilter slotFilter) {
        if (parentInventory.forceSlotUniqueness) {
            foreach (var itemSlot in itemSlots) {
                if (itemSlot.designatedItemType == type || itemSlot.filledItemType == type) {
                    return itemSlot.CanCurrentlyAccept(type, slotFilter) && itemSlot.remainingCapacity > 0;
                }
            }
        }

        if (parentInventory.isExpandableHouse) {
            return Item.MatchesFilterCache(type, ItemType.FilterSellable);
        }

        foreach (var itemSlot in itemSlots) {
            if (itemSlot.CanCurrentlyAccept(type, slotFilter)) {
                if (itemSlot.isFilterConversion) {
                    var convertTo = Item.ConvertedFilterValue(type, itemSlot.designatedItemType);
                    var rawCapacity = (itemSlot.rawCapacity - itemSlot.itemCount);
                    // Requires free raw space at least equal to the conversion amount. A
                    // conversion of 2 needs at least 2 free.
                    if (convertTo > 0 && rawCapacity >= convertTo) {
                        return true;
                    }
                }
                else {
                    if (itemSlot.remainingCapacity > 0) {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Works like HasAnyCapacity but counts units. Under forceSlotUniqueness, a slot already
    /// holding a matching type reports its free raw space; otherwise the first accepting slot
    /// reports its whole raw capacity. A house reports HouseCapacityPerItem minus what it already
    /// holds of the type.
    /// </summary>
    public int RemainingItemCapacity(ItemType type, SlotFilter slotFilter) {
        if (parentInventory.forceSlotUniqueness) {
            foreach (var itemSlot in itemSlots) {
                if (itemSlot.filledItemType != ItemType.None && Item.MatchesFilterCache(itemSlot.filledItemType, type)) {
                    return itemSlot.rawCapacity - itemSlot.itemCount;
                }
            }

            foreach (var itemSlot in itemSlots) {
                if (itemSlot.CanCurrentlyAccept(type, slotFilter)) {
                    return itemSlot.rawCapacity;
                }
            }
        }

        if (parentInventory.isExpandableHouse) {
            return Data.HouseCapacityPerItem - parentInventory.Count(type);
        }
        
        var remainingSum = 0;
        foreach (var itemSlot in itemSlots) {
            if (itemSlot.CanCurrentlyAccept(type, slotFilter)) {
                if (itemSlot.isFilterConversion) {
                    var convertTo = Item.ConvertedFilterValue(type, itemSlot.designatedItemType);
                    var rawCapacity = (itemSlot.rawCapacity - itemSlot.itemCount);

                    if (convertTo > 0) {
                        // Integer division counts whole conversions only: 7 free raw units with a
                        // conversion of 2 give 3.
                        remainingSum += rawCapacity / convertTo;
                    }
                    else {
                        Debug.LogError("Tried to test capacity on filter slot for non-filter item " + type);
                    }
                }
                else {
                    remainingSum += itemSlot.remainingCapacity;
                }
            }
        }

        return remainingSum;
    }

    /// Priority Order For Removal: 1 Output, 
    /// Priority Order For Adding: Sellable Merchant House, 1 City Output, 2 City Input, 3 Empty Factory Slots, 3 Remaining City Capacity, 4 Factory Filters
    public ItemSlot PrioritySlotToAddItem(ItemType type, SlotFilter slotFilter) {
        // Under forceSlotUniqueness, an item that is already present goes back to the slot holding
        // it.
        if (parentInventory.forceSlotUniqueness && Count(type) > 0) {
            foreach (var itemSlot in itemSlots) {
                if (itemSlot.filledItemType != ItemType.None && Item.MatchesFilterCache(itemSlot.filledItemType, type)) {
                    return itemSlot;
                }
            }
        }

        ItemSlot designatedSlot = null;
        ItemSlot firstEmpty = null;
        // Any accepting slot that already holds items wins at once. Otherwise the first accepting
        // designated slot is kept, and firstEmpty takes the first other accepting slot.
        foreach (var itemSlot in itemSlots) {
            if (itemSlot.CanCurrentlyAccept(type, slotFilter)) {
                if (itemSlot.itemCount > 0) {
                    return itemSlot;
                }

                if (designatedSlot == null && itemSlot.designatedItemType != ItemType.None) {
                    designatedSlot = itemSlot;
                }
                else if (firstEmpty == null) {
                    firstEmpty = itemSlot;
                }
            }
        }

        if (designatedSlot != null) {
            return designatedSlot;
        }

        // An expandable house with no accepting empty slot gets a new Input slot of
        // HouseCapacityPerItem, added to the parent inventory before it is returned. Other
        // inventories may return null here, which AddItem reports as an error.
        if (parentInventory.isExpandableHouse && firstEmpty == null) {
            var newSlot = new ItemSlot(SlotType.Input, ItemType.None, Data.HouseCapacityPerItem);
            parentInventory.AddSlot(newSlot);
            return newSlot;
        }

        return firstEmpty;
    }
}
