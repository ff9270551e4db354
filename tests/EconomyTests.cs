using System;
using System.IO;
using System.Linq;
using Xunit;

// Houses, markets and the base level in a running game: buildings and paths placed as the build
// cursor places them, goods carried by a worker on the player's order, game time passing in frames.
[Collection("Game")]
public class EconomyTests
{
    static StringWriter errors;

    static void Run(params string[] commands) => errors.Write(TestWorld.Run(commands));

    static GameManager NewGame()
    {
        errors = new StringWriter();
        // a fresh program starts unpaused; a game another test loaded may have been saved paused
        TimeManager.isManuallyPaused = false;
        TestWorld.NewGame();
        CloseMessages();
        return GameManager.Instance;
    }

    // The player reads and closes the messages a new building brings (new unlocks).
    static void CloseMessages() => errors.Write(TestWorld.CloseNotifications());

    // What the cursor refreshes when an action is finished.
    static void FinishCursorAction()
    {
        if (BlockManager.Instance.isHouseMarketRoadNetworkStale)
            BuildingManager.CalcAllHouseMarketLinks(true);
        if (BuildingManager.isHouseNetworkMetadataStale)
            BuildingManager.CalcHouseNetworkMetadata();
    }

    // A click of the build cursor on the ground at (x, z) from the base.
    static T Build<T>(BuildingType type, int x, int z) where T : Building
    {
        BlockManager bm = BlockManager.Instance;
        GridPos o = bm.baseOrigin;
        Building b = bm.CreateBuildingFromCursor(type, bm.GetTerrainPos(o.x + x, o.z + z), 0);
        GameManager.Instance.SubtractFromShared(Crafting.GetCachedBuildingCost(type));
        FinishCursorAction();
        CloseMessages();
        return (T)b;
    }

    // A footpath dragged along row z from x0 to x1.
    static void FootPath(int z, int x0, int x1)
    {
        BlockManager bm = BlockManager.Instance;
        GridPos o = bm.baseOrigin;
        for (int x = x0; x <= x1; x++)
            bm.CreateStructure(StructureType.FootPath, bm.GetTerrainPos(o.x + x, o.z + z), 0);
        bm.ProcessMetadataQueue();
        FinishCursorAction();
    }

    static Building TheBase() => BuildingManager.Instance.buildings.GetList(BuildingType.Base).Single();

    // Goods the town gathered or bought, arriving at the base.
    static void Earn(string goods)
    {
        var list = new ItemList();
        string[] w = goods.Split(' ');
        for (int i = 0; i < w.Length; i += 2)
            list.AddItem(Enum.Parse<ItemType>(w[i]), int.Parse(w[i + 1]));
        GameManager.Instance.AddToShared(list);
        Run("wait 1");
    }

    // A worker selected, then the base and the target clicked: it keeps the target supplied.
    static void Supply(Building target)
    {
        AgentManager.Instance.agents.First().AssignAndRunSupply(new TargetData(TheBase()), new TargetData(target));
    }

    static void WaitFor(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
            Run("wait 1");
        Assert.True(done());
    }

    static int Gold() => GameManager.Instance._playerInventory.Count(ItemType.Gold);

    static bool RecentlyLogged(uint target) => EconomyTracker.RecentTransactions()?.Any(l => l.targetID == target) == true;

    [Fact]
    public void SuppliedHouseRaisesItsSatisfactionAndPays()
    {
        GameManager gm = NewGame();
        int capacity = gm.populationMax;
        var house = Build<House>(BuildingType.Lodge, 2, 2);
        Assert.Equal(capacity + House.basePopulation, gm.populationMax);
        Assert.Equal(new[] { ItemType.FilterHouseFood, ItemType.FilterHouseShelter }, house.ItemsAccepted().OrderBy(t => t));
        // the house's cost closes its economy interval before the house earns anything
        int cost = Crafting.GetCachedBuildingCost(BuildingType.Lodge).Count(ItemType.Gold);
        WaitFor(() => EconomyTracker.RecentTransactions()?.Any(l => l.coinAmount == -cost) == true, 300);

        Earn("Bread 2");
        Supply(house);
        int gold = Gold();
        int price = Data.Instance.houseSellData[ItemType.Bread].goldValue;
        ProgressValueHappiness food = house.itemConsumer.GetSupplyValue(ItemType.Bread);
        WaitFor(() => food.currentValue > 0f, 900);
        Assert.Equal(gold + price, Gold());
        Assert.Equal(1, food.HappinessValue());
        Run("wait 1");
        Assert.True(gm.happinessProvided > 0);
        Assert.Equal(house.currentHappinessProvided, gm.happinessProvided);

        // the economy panel shows the payment in the interval it fell in
        WaitFor(() => RecentlyLogged(house.targetID), 300);
        Run("key O");
        CostIcon goldIcon = Menu.Instance.economyPanel.costGrid.GetComponentsInChildren<CostIcon>().Single(i => i.loadedItem == ItemType.Gold);
        Assert.EndsWith("(" + TextDisplay.SignedInt(price) + ")", goldIcon.textLabel.text);
        Run("key O");

        // the production panel, with the game paused: gold that rose 20 a snapshot rises
        // 20 * 60 / SnapshotInterval a minute
        Run("key Space");
        EconomyTracker.Instance.Clear();
        for (int i = 0; i < 4; i++)
        {
            EconomyTracker.TakeSnapshotAndAdvance();
            gm.ModifyPlayerResource(0u, ItemType.Gold, 20);
        }
        Run("key P");
        CostIcon goldRate = Menu.Instance.productionChartPanel.costGrid.GetComponentsInChildren<CostIcon>().Single(i => i.loadedItem == ItemType.Gold);
        Assert.Equal(TextDisplay.SignedInt((int)(20 * 60 / EconomyTracker.SnapshotInterval)), goldRate.textLabel.text);
        Run("key P", "key Space");

        // the selected house's food cell, and its detail panel as hovering the cell opens it
        CustomCursor.Instance.SetSelection(house);
        Run("wait 1");
        HappinessSummaryItem foodCell = Menu.Instance.selectionPanel.GetComponentsInChildren<HappinessSummaryItem>().Single(i => i.displayCategory == ItemType.FilterMarketFood);
        Assert.Equal("1/1", foodCell.buttonText.text);
        Menu.Instance.houseHappinessPanel.ShowForHouse(house, ItemType.FilterMarketFood);
        Run("wait 1");
        ConsumptionItemIcon[] goods = Menu.Instance.houseHappinessPanel.GetComponentsInChildren<ConsumptionItemIcon>();
        Assert.Equal(new[] { ItemType.Bread }, goods.Where(i => i.isSelected).Select(i => i.loadedItem));
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    [Fact]
    public void MarketSellsToAHouseItsRoadReaches()
    {
        GameManager gm = NewGame();
        Earn("Wood 8 Plank 20 Bread 2");
        var house = Build<House>(BuildingType.Lodge, 5, 5);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetBuildingAvailability(BuildingType.Market));
        var other = Build<House>(BuildingType.Lodge, 5, 1);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetBuildingAvailability(BuildingType.Market));
        var market = Build<Market>(BuildingType.Market, 0, 5);
        Assert.Empty(market.linkedHouses);
        FootPath(5, 3, 4);
        Assert.Equal(new[] { house }, market.linkedHouses);
        Assert.Equal(new[] { market }, house.linkedMarkets);

        Run("key L");
        CostIcon grain = Menu.Instance.goodsSupplyPanel.costGrid.GetComponentsInChildren<CostIcon>().First(i => i.loadedItem == ItemType.FilterCategoryFoodGrain);
        Assert.Equal("2", grain.textLabel.text);
        Run("key L");

        Supply(market);
        int gold = Gold();
        int price = Data.Instance.houseSellData[ItemType.Bread].goldValue;
        ProgressValueHappiness food = house.itemConsumer.GetSupplyValue(ItemType.Bread);
        WaitFor(() => food.currentValue > 0f, 1200);
        Assert.Equal(gold + price, Gold());
        Assert.Equal(0f, other.itemConsumer.GetSupplyValue(ItemType.Bread).currentValue);
        WaitFor(() => RecentlyLogged(house.targetID), 300);
        Assert.Equal(price, EconomyTracker.GetHistory(ItemType.Gold).targetConsumptionOverPeriod[house.targetID]);

        // without the road the house is out of reach again
        BlockManager bm = BlockManager.Instance;
        bm.GetBlock(bm.GetTerrainPos(bm.baseOrigin.x + 4, bm.baseOrigin.z + 5)).pathStructure.DeleteFromCursor();
        FinishCursorAction();
        Assert.Empty(market.linkedHouses);
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    [Fact]
    public void BaseLevelsUpWhenItsCostIsMet()
    {
        GameManager gm = NewGame();
        Building b = TheBase();
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetBuildingAvailability(BuildingType.GeneralGoods));
        int houseMax = gm.MaxForBuildingType(BuildingType.Lodge);
        int slots = b.inventory.itemSlotList.itemSlots.Count;
        CustomCursor.Instance.SetSelection(b);
        // level 1 costs more wood than the start gives
        Run("key U");
        Assert.Equal(0, gm.baseLevel);

        Earn("Wood 10");
        Assert.True(GameManager.CanPlayerAfford(Data.Instance.upgradeLevels[RecipeType.UpgradeBase][0]));
        Run("key U");
        Assert.Equal(1, b.LevelOfUpgrade(RecipeType.UpgradeBase));
        Assert.Equal(1, gm.baseLevel);
        Assert.Equal(0, gm.sharedInventory.Count(ItemType.Wood));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetBuildingAvailability(BuildingType.GeneralGoods));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetBuildingAvailability(BuildingType.Barn));
        Assert.True(gm.MaxForBuildingType(BuildingType.Lodge) > houseMax);
        Assert.Equal(Base.NumSlotsForLevel(1), b.inventory.itemSlotList.itemSlots.Count);
        Assert.True(Base.NumSlotsForLevel(1) > slots);
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    // Houses a short walk apart (over grass or paths) share one network; an upgrade opens the next
    // goods category and room for more people.
    [Fact]
    public void NearbyHousesShareANetworkAndUpgradesOpenMoreDemand()
    {
        GameManager gm = NewGame();
        Earn("Wood 16 Plank 5");
        var a = Build<House>(BuildingType.Lodge, 2, 2);
        var b = Build<House>(BuildingType.Lodge, 5, 5);
        var far = Build<House>(BuildingType.Lodge, 14, 14);
        Assert.Same(a.parentHouseNetwork, b.parentHouseNetwork);
        Assert.Equal(2, a.parentHouseNetwork.Count);
        Assert.DoesNotContain(far, a.parentHouseNetwork);

        int population = gm.populationMax;
        CustomCursor.Instance.SetSelection(a);
        Run("key U");
        Assert.Equal(1, a.numLevelUpgrades);
        Assert.Contains(ItemType.FilterHouseClothing, a.ItemsAccepted());
        Assert.DoesNotContain(ItemType.FilterHouseClothing, b.ItemsAccepted());
        Assert.Equal(population + a.CalcCapacity() - House.basePopulation, gm.populationMax);
        Assert.True(a.CalcCapacity() > House.basePopulation);
        Assert.DoesNotContain("Exception", errors.ToString());
    }
}
