using System;
using System.Xml.Serialization;
using UnityEngine;

/* Describes a set of types of items that are acceptable for storage,
 * and currently-stored quantities of items of each type.
 *
 * Moving towards 1-type-per-stack, because that's more intuitive to the player */
[System.Serializable]
public class ItemSlot
{
    [XmlAttribute("t")]
    public SlotType baseSlotType;

    [XmlAttribute("d")]
    public ItemType designatedItemType; // Usage changes based on baseslotType. Display name depends on player position.

    // See: Inventory.Clear(), ItemSlot.Empty() - Used to be the Serialized ItemType, but repurposed
    [XmlAttribute("f")]
    public string filledItemTypeSerialized {
        get {
            return Item.Serialized(filledItemType);
        }
        set {
            filledItemType = Item.Deserialized(value);
        }
    }
    [XmlIgnore]
    public ItemType filledItemType; // Actual contents inside. We don't support more than one type, currently.

    [XmlAttribute("count")]
    public int itemCount; // How many are being held of this type. (Should never exceed itemCapacity)

    [XmlAttribute("rawCap")]
    public int rawCapacity; // Full capacity of the slot, ignoring item size.

    [XmlAttribute("itemCap")]
    public int itemCapacity; //  capacity of this slot for its designated filled type

    [XmlAttribute("a")]
    public bool active; // Enabled or disabled
    
    // Runtime-only variables
    [NonSerialized]
    [XmlIgnore]
    public bool isFilterConversion;
    [XmlIgnore]
    [NonSerialized]
    public OnChanged onChangedDelegate;
    [NonSerialized] [XmlIgnore] // Not serialized but needs to be restored on load
    public Inventory parentInventory;
    
    public ItemSlot() {
        
    }
    public ItemSlot(SlotType slotType, ItemType itemType, int rawCapacity) {
        baseSlotType = slotType;
        designatedItemType = itemType;
        this.rawCapacity = rawCapacity;
        itemCapacity = rawCapacity;

        active = true;
        // Only input slots whose designated type is a conversion filter convert incoming items
        // into units. This is computed once at construction.
        isFilterConversion = (slotType == SlotType.Input && Item.IsConversionFilter(itemType) ); // Precalc this.
    }

    public bool IsDeleteable() {
        return !parentInventory.isDeletionPrevented;
    }

    public bool IsFilterAssignable() {
        // Default is not assignable
        return parentInventory.isStorage || baseSlotType == SlotType.Storage || baseSlotType == SlotType.WorkerTransport;
    }

    public bool IsSlotTypeAssignable() {
        // Default not assignable (AgentSlot, InputSlot, OutputSlot, Fixed, Resource, WorkerTransportDedicated, Construction)
        return parentInventory.isStorage;
    }
    
    public bool acceptsPackages {
        get {
            return designatedItemType == ItemType.FilterPackage || baseSlotType == SlotType.Storage ||
                   baseSlotType == SlotType.WorkerTransport;
        }
    }

    public bool isFull {
        get { return itemCount >= itemCapacity; }
    }

    /// <summary>
    /// Input slots never provide their filled goods. An empty output slot advertises its designated
    /// type, and an empty storage slot needs a positive count.
    /// </summary>
    public bool CanCurrentlyProvide(ItemType searchType) {
        if (!active) {
            return false;
        }
        if (filledItemType != ItemType.None) {
            return Item.MatchesFilterCache(filledItemType, searchType) && baseSlotType != SlotType.Input;
        }
        if (designatedItemType != ItemType.None && Item.MatchesFilterCache(designatedItemType, searchType)) {
            if (baseSlotType == SlotType.Output) {
                return true;
            }
            if (baseSlotType == SlotType.Storage) {
                return itemCount > 0; // may not be any specific type available
            }
        }
        return false;
    }

    /// <summary>
    /// For conversion slots, the answer is in whole incoming items. For example, 10 free units at 3
    /// units per item gives 3. A conversion value of 0 means the item does not fit at all.
    /// </summary>
    public int RemainingCapacity(ItemType potentialInput) {
        int remainingCap = rawCapacity - itemCount;
        if (isFilterConversion) {
            int divisor = Item.ConvertedFilterValue(potentialInput, designatedItemType);
            if (divisor == 0) {
                return 0;
            }

            // Round down: only whole items fit into the remaining capacity
            return remainingCap / divisor;
        }
        return remainingCap;
    }
    
    public bool MatchesSlotFilter(SlotFilter testFilter) {
        if (testFilter == SlotFilter.ExcludeOutput && baseSlotType == SlotType.Output) {
            return false;
        }
        if (testFilter == SlotFilter.InputOnly && baseSlotType != SlotType.Input) {
            return false;
        }
        if(testFilter == SlotFilter.OutputOnly && baseSlotType != SlotType.Output) {
            return false;
        }
        if ( testFilter == SlotFilter.ExcludeInput && baseSlotType == SlotType.Input) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks run in order: slot filter, active, full. Filter items only need a matching or unset
    /// designation. Conversion slots then check unit capacity, and a filled slot accepts only its
    /// own type.
    /// </summary>
    public bool CanCurrentlyAccept(ItemType testItemType, SlotFilter slotFilter) {

        if (!MatchesSlotFilter(slotFilter)) {
            return false;
        }

        if (!active) {
            return false;
        }
        if (isFull) {  
            return false;
        }

        if (Item.IsFilter(testItemType)) {
            return designatedItemType == testItemType || designatedItemType == ItemType.None;
        }

        if (isFilterConversion) {
            // Readjust the value we're adding
            int amtToAdd = Item.ConvertedFilterValue(testItemType, designatedItemType);
            if (amtToAdd == 0) {
                return false;
            }
            if (GameManager.allowFilterOverflow) {
                return true;
            }
            // With overflow disabled, a single converted item must fit entirely. For example, a
            // count of 8 plus 3 units against a capacity of 10 is rejected.
            return itemCount + amtToAdd <= itemCapacity;
        }

        if (filledItemType != ItemType.None) {
            return testItemType == filledItemType;
        }

        if (Item.IsPackage(testItemType) && !acceptsPackages) {
            return false;
        }
        return Item.MatchesPackageFilter(testItemType, designatedItemType);
    }

    public override string ToString() {
        return "Slot " + baseSlotType + " " + designatedItemType + "/" + filledItemType;
    }

    public  int remainingCapacity {
        get { return rawCapacity - itemCount; }
    }

    #region FilledItemType

    public int MaxCapacityForItem(ItemType item) {
        return rawCapacity;
    }

    public void SetFillTypeAndCapacity(ItemType item) {
        filledItemType = item;
        // With a raw capacity of 0 the fill type is still set, but itemCapacity is left unchanged.
        if (rawCapacity == 0) {
            Debug.LogError("Raw capacity not specified: " + item);
            return;
        }
        itemCapacity = MaxCapacityForItem(item);
    }

    #endregion
    public float FillPercent() {
        // If itemCapacity is 0, float division gives NaN or infinity, not an exception.
        return (float)itemCount / (float)itemCapacity;
    }

    #region Change Delegates

    
    public delegate void OnChanged();
    
    public void ActivateChangeDelegates() {
        if (onChangedDelegate != null) {
            onChangedDelegate();
        }
    }

    #endregion

    public void Empty() {
        itemCount = 0;
        filledItemType = ItemType.None;
        ActivateChangeDelegates();
        if (null != parentInventory) {
            parentInventory.CalcItemListMetadata();
        } else {
            Debug.Log("Null parent inventory on slot");
        }
    }

    // Returns actual amount of items transferred.
    // when we transfer into a PACKAGE filter slot, not currently possible to yield more than max capacity of 1, right? Don't think we need to increment itemsTransferred in this case.
    // what if we transfer a bulk item into a slot with no fill restrictions? (or specified as such)
    public int TryAddItem(ItemType type, int itemsToTransfer) {
        if (isFull) {
            return 0; // Early out: slot can hold nothing else.
        }
        ItemType transferTypeForSlot = type;
        int unitsPerItemOverride = 1;
        if (isFilterConversion) {
            unitsPerItemOverride = Item.ConvertedFilterValue(type, designatedItemType);
            transferTypeForSlot = designatedItemType;
            if (unitsPerItemOverride == 0) {
                Debug.LogError("! Unexpected 0 fuel value for item " + type );
                unitsPerItemOverride = 1;
            }
        }
        int maxTransferableThisSlot = remainingCapacity / unitsPerItemOverride;
        
        // When overflow is allowed, a filter slot without room for one whole item still takes one,
        // which can push the count past capacity.
        if (maxTransferableThisSlot == 0 && GameManager.allowFilterOverflow && Item.IsFilter(designatedItemType)) {
            maxTransferableThisSlot = 1; // Allow filter overflow
         }
        
        var actualTransfer = Math.Min(itemsToTransfer, maxTransferableThisSlot);
        itemCount += actualTransfer * unitsPerItemOverride;
        if (filledItemType != transferTypeForSlot) {
            SetFillTypeAndCapacity(transferTypeForSlot);
        }

        if (actualTransfer > 0) {
            // The added event reports the original item type and item count, not the converted
            // units.
            parentInventory.onAddedDelegate?.Invoke(new ItemCount(type, actualTransfer));
        }

        return actualTransfer;
    }

    public void AssignDesignatedType(ItemType t) {
        designatedItemType = t;
        ActivateChangeDelegates();
    }

    /// <summary>
    /// The fill type resets only when the count lands exactly on 0.
    /// </summary>
    public void RemoveItems(int count) {
        itemCount -= count;
        if (itemCount == 0) {
            SetFillTypeAndCapacity(ItemType.None);
        }
    }
    
    /// <summary>
    /// Resource slots are the only type whose filter is hidden. Unknown types default to
    /// inspectable.
    /// </summary>
    public static bool IsSlotFilterInspectable(SlotType type) {
        switch (type) {
            case SlotType.Storage:
            case SlotType.Input:
            case SlotType.Output:
            case SlotType.Utility:
            case SlotType.WorkerTransport:
            case SlotType.Construction:
            case SlotType.WorkerTransportDedicated:
                return true;
            case SlotType.Resource:
                return false;
        }
        return true;
    }
    /// <summary>
    /// Storage and WorkerTransport filters stay player-editable. Unknown types are treated as not
    /// fixed.
    /// </summary>
    public static bool IsSlotFilterFixed(SlotType type) {
        switch (type) {
            case SlotType.Input:
            case SlotType.Output:
            case SlotType.Resource:
            case SlotType.Utility:
            case SlotType.Construction:
            case SlotType.WorkerTransportDedicated:
                return true;
            case SlotType.Storage:
            case SlotType.WorkerTransport:
                return false;
        }
        return false;
    }
    
}
