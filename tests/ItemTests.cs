/*
 * Checks the slot rules of Inventory on small inventories built from hand-made ItemSlots, with no
 * game running. It covers what TransferAllPossible reports, which slot AddItem fills and
 * RemoveItem drains, how a fuel slot converts items to units, and how filter slots treat packages.
 * xUnit builds a new instance for every test, so the constructor's EnsureData call runs before
 * each one.
 */
using System.Collections.Generic;
using Xunit;

[Collection("Game")]
public class ItemTests
{
    public ItemTests()
    {
        TestWorld.EnsureData();
    }

    /// <summary>
    /// Slots keep the order of the arguments, which the SlotAtIndex checks rely on.
    /// </summary>
    static Inventory WithSlots(params ItemSlot[] slots)
    {
        var inventory = new Inventory();
        foreach (var slot in slots)
            inventory.AddSlot(slot);
        return inventory;
    }

    [Fact]
    public void WorkerUnloadsWhatTheBuildingTakesAndKeepsTheRest()
    {
        var worker = WithSlots(new ItemSlot(SlotType.WorkerTransport, ItemType.None, 5), new ItemSlot(SlotType.WorkerTransport, ItemType.None, 5));
        worker.AddItem(ItemType.Wood, 5);
        worker.AddItem(ItemType.Stone, 3);
        var mill = WithSlots(new ItemSlot(SlotType.Input, ItemType.Wood, 4), new ItemSlot(SlotType.Output, ItemType.Plank, 4));

        // The worker holds 5 wood and 3 stone, and the mill's wood input takes 4. So 1 wood and 3
        // stone stay behind, 4 items in all.
        Assert.Equal(ItemTransferResult.Success, worker.TransferAllPossible(mill, null));
        Assert.Equal(4, mill.Count(ItemType.Wood));
        Assert.Equal(1, worker.Count(ItemType.Wood));
        Assert.Equal(3, worker.Count(ItemType.Stone));
        Assert.Equal(4, worker.totalItemCount);

        // With the input full the same call gives NotEnoughSpace, limited to stone it gives
        // IncompatibleType, and an empty source gives InsufficientSourceItem.
        Assert.Equal(ItemTransferResult.NotEnoughSpace, worker.TransferAllPossible(mill, null));
        Assert.Equal(ItemTransferResult.IncompatibleType, worker.TransferAllPossible(mill, new HashSet<ItemType> { ItemType.Stone }));
        Assert.Equal(ItemTransferResult.InsufficientSourceItem, new Inventory().TransferAllPossible(mill, null));
    }

    [Fact]
    public void AddingFillsAStartedStackFirstThenADesignatedSlotAndRemovingDrainsTheLastMatch()
    {
        var crate = WithSlots(new ItemSlot(SlotType.Storage, ItemType.None, 10), new ItemSlot(SlotType.Storage, ItemType.Wood, 10), new ItemSlot(SlotType.Storage, ItemType.None, 10));
        // The first 4 wood go to slot 1, which is designated Wood, rather than to slot 0. The next
        // 8 fill slot 1 with 6 and put 2 in slot 0, so the stone lands in slot 2.
        crate.AddItem(ItemType.Wood, 4);
        Assert.Equal(4, crate.SlotAtIndex(1).itemCount);
        crate.AddItem(ItemType.Wood, 8);
        Assert.Equal(10, crate.SlotAtIndex(1).itemCount);
        Assert.Equal(2, crate.SlotAtIndex(0).itemCount);
        crate.AddItem(ItemType.Stone, 3);
        Assert.Equal(ItemType.Stone, crate.SlotAtIndex(2).filledItemType);

        // Removing 3 wood takes from slot 1, the last wood slot, leaving 7 there and 2 in slot 0;
        // with the stone that makes 12.
        crate.RemoveItem(ItemType.Wood, 3);
        Assert.Equal(2, crate.SlotAtIndex(0).itemCount);
        Assert.Equal(7, crate.SlotAtIndex(1).itemCount);
        Assert.Equal(12, crate.totalItemCount);
    }

    [Fact]
    public void AFuelSlotStoresUnitsByFuelValueAndOnlyWholeItemsFit()
    {
        var furnace = WithSlots(new ItemSlot(SlotType.Input, ItemType.FilterFuel, 10));
        Assert.True(furnace.SlotAtIndex(0).isFilterConversion);
        // 2 coal become 8 units, so a coal is worth 4 units. Of the 2 units left, no coal fits but
        // one plank does, and depositing 3 planks takes just 1 and fills the slot to 10.
        furnace.AddItem(ItemType.Coal, 2);
        Assert.Equal(8, furnace.SlotAtIndex(0).itemCount);
        Assert.Equal(ItemType.FilterFuel, furnace.SlotAtIndex(0).filledItemType);
        Assert.Equal(0, furnace.RemainingItemCapacity(ItemType.Coal));
        Assert.Equal(1, furnace.RemainingItemCapacity(ItemType.Plank));
        Assert.Equal(0, furnace.RemainingItemCapacity(ItemType.Stone));
        Assert.Equal(1, furnace.TryDepositIntoPreferredSlot(ItemType.Plank, 3));
        Assert.Equal(10, furnace.Count(ItemType.FilterFuel));
    }

    [Fact]
    public void FilterSlotsTakeOnlyMatchingItemsAndPackagesOnlyWhereAllowed()
    {
        var shop = WithSlots(new ItemSlot(SlotType.Input, ItemType.FilterCategoryFoodFruit, 10));
        // A package is the item's value shifted by PackageOffset, and UnpackedItem reverses it.
        // The fruit filter admits it only on the WorkerTransport slot.
        var package = (ItemType)(Item.PackageOffset + (int)ItemType.Apple);
        Assert.True(shop.HasSpaceForItem(ItemType.Apple, 10));
        Assert.False(shop.HasSpaceForItem(ItemType.Bread, 1));
        Assert.False(shop.HasSpaceForItem(ItemType.Apple, 11));
        Assert.False(shop.IsCompatibleType(package));
        var wagon = WithSlots(new ItemSlot(SlotType.WorkerTransport, ItemType.FilterCategoryFoodFruit, 10));
        Assert.True(wagon.IsCompatibleType(package));
        Assert.Equal(ItemType.Apple, Item.UnpackedItem(package));
    }
}
