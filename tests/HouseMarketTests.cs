/*
 * A lodge uses bread from its own inventory, and a market sells bread to the lodges linked to it.
 * Each use pays the bread's goldValue into the player inventory in its coin type and fills the
 * lodge's bread supply bar. Both tests start a new game, place buildings at grid offsets, run
 * simulated seconds and then read counts.
 */
using Xunit;

[Collection("Game")]
public class HouseMarketTests
{
    /// <summary>
    /// Counts the coin that houseSellData names for the good, so payments are checked in the coin
    /// that good sells for.
    /// </summary>
    static int Coins(GameManager gm, ItemType good)
    {
        return gm._playerInventory.Count(Data.Instance.houseSellData[good].coinType);
    }

    [Fact]
    public void HouseConsumesHeldGoodsIntoSatisfactionAndPaysForThem()
    {
        GameManager gm = TestWorld.NewGame();
        var house = (House)TestWorld.Place(BuildingType.Lodge, 4, 4);
        Assert.Contains(ItemType.FilterHouseFood, house.ItemsAccepted());
        Assert.DoesNotContain(ItemType.FilterHouseClothing, house.ItemsAccepted());
        // Bread is put straight into the inventory and the change is then reported with
        // OnInventoryChanged, the same pairing the market test uses.
        house.inventory.AddItem(ItemType.Bread, 2);
        house.OnInventoryChanged(InventoryChangeMode.Add);
        int coins = Coins(gm, ItemType.Bread);

        // Two seconds use up one of the two breads: the count goes from 2 to 1 and the coins grow
        // by exactly one goldValue.
        TestWorld.Simulate(2f);
        Assert.Equal(1, house.inventory.Count(ItemType.Bread));
        Assert.Equal(coins + Data.Instance.houseSellData[ItemType.Bread].goldValue, Coins(gm, ItemType.Bread));
        Assert.True(house.itemConsumer.GetSupplyValue(ItemType.Bread).currentValue > 0.9f);
        Assert.True(house.currentHappinessProvided > 0);

        // the next bread waits until the food bar has drained
        TestWorld.Simulate(30f);
        Assert.Equal(1, house.inventory.Count(ItemType.Bread));
        TestWorld.Simulate(30f);
        Assert.Equal(0, house.inventory.Count(ItemType.Bread));
    }

    [Fact]
    public void MarketSellsOnlyToHousesInReach()
    {
        GameManager gm = TestWorld.NewGame();
        var near = (House)TestWorld.Place(BuildingType.Lodge, 4, 4);
        var far = (House)TestWorld.Place(BuildingType.Lodge, -4, -4);
        var market = (Market)TestWorld.Place(BuildingType.Market, 4, 2);
        market.inventory.AddItem(ItemType.Bread, 3);
        market.OnInventoryChanged(InventoryChangeMode.Add);
        // Links are computed before asserting: the lodge at (4,4) is two cells from the market at
        // (4,2) and is linked, while the lodge at (-4,-4) is not.
        BuildingManager.CalcAllHouseMarketLinks(true);
        Assert.Contains(near, market.linkedHouses);
        Assert.DoesNotContain(far, market.linkedHouses);
        int coins = Coins(gm, ItemType.Bread);

        // One saleInterval plus half a second allows a single sale. The market goes from 3 bread
        // to 2, and the unlinked lodge's supply stays at exactly 0.
        TestWorld.Simulate(market.saleInterval + 0.5f);
        Assert.Equal(2, market.inventory.Count(ItemType.Bread));
        Assert.Equal(coins + Data.Instance.houseSellData[ItemType.Bread].goldValue, Coins(gm, ItemType.Bread));
        Assert.True(near.itemConsumer.GetSupplyValue(ItemType.Bread).currentValue > 0.9f);
        Assert.Equal(0f, far.itemConsumer.GetSupplyValue(ItemType.Bread).currentValue);
    }
}
