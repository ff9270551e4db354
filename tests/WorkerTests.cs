using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Workers given orders the way the cursor gives them: a world hit (or an icon of the building's
// target panel) under the pointer, the targeting button pressed there and released on the end
// target; then game time passes frame by frame.
[Collection("Game")]
public class WorkerTests
{
    static CustomCursor c => CustomCursor.Instance;

    // The pointer on an item icon of the panel a building shows while a worker is selected.
    static void HoverIcon(TargetAction action, ItemType item)
    {
        TargetItemIcon icon = Menu.Instance.buildingInventoryTargetPanel.GetComponentsInChildren<TargetItemIcon>()
            .First(i => i.targetAction == action && i.itemType == item);
        UnityEngine.EventSystems.EventSystem.pointerTarget = icon.gameObject;
        EngineLoop.RunFrame();
    }

    static void Select(ItemAgent worker)
    {
        c.RevertToSelect();
        TestWorld.Hover(worker);
        TestWorld.Click(c.primaryAction);
    }

    // The button of the targeting action pressed where the pointer is, held to the target and
    // released there.
    static void DragTo(Component target)
    {
        string button = c.TargetingAction() == c.primaryAction ? "Mouse0" : "Mouse1";
        Program.Run("press " + button);
        TestWorld.Hover(target);
        Program.Run("release " + button);
    }

    static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
            EngineLoop.RunFrame();
        return done();
    }

    static Building Home => BuildingManager.Instance.buildings.GetList(BuildingType.Base).First();

    static ItemSource TreeNearest(GridPos p) => UnityEngine.Object.FindObjectsOfType<ItemSource>().Where(s => s.item == ItemType.Wood)
        .OrderBy(s => Mathf.Abs(s.block.Position.x - p.x) + Mathf.Abs(s.block.Position.z - p.z)).First();

    // The tree holds one wood: once it is cut down the worker goes on to the nearest other tree.
    [Fact]
    public void WorkerHarvestsTreesAndDeliversTheWoodToTheBase()
    {
        string errors = TestWorld.Errors(() =>
        {
            TestWorld.NewGame();
            ItemAgent worker = AgentManager.Instance.agents.First();
            ItemSource tree = TreeNearest(worker.occupiedNode.position);
            tree.inventory.RemoveItem(ItemType.Wood, tree.inventory.totalItemCount - 1);
            tree.OnInventoryChanged(InventoryChangeMode.Remove);
            int stored = Home.inventory.Count(ItemType.Wood);

            Select(worker);
            TestWorld.Hover(tree);
            Assert.Equal(PreviewType.Harvest, c.displayedPreviewType);
            DragTo(Home);
            Assert.IsType<HarvestItem>(worker.commandBehaviors[0]);
            Assert.IsType<DropOffItem>(worker.commandBehaviors[1]);

            Assert.True(RunUntil(() => Home.inventory.Count(ItemType.Wood) == stored + 2, 2000));
            Assert.True(tree == null);
        });
        Assert.DoesNotContain("Exception", errors);
    }

    // One worker keeps the mill supplied with wood from the base; another waits at the mill for
    // its planks and carries them home.
    [Fact]
    public void MillSawsTheSuppliedWoodAndItsPlanksAreCarriedHome()
    {
        string errors = TestWorld.Errors(() =>
        {
            TestWorld.NewGame();
            Building mill = TestWorld.Place(BuildingType.LumberMill, 3, 3);
            ItemAgent[] workers = AgentManager.Instance.agents.ToArray();
            int wood = Home.inventory.Count(ItemType.Wood);

            Select(workers[0]);
            TestWorld.Hover(mill);
            HoverIcon(TargetAction.Supply, ItemType.Wood);
            TestWorld.Click(c.TargetingAction());
            Assert.IsType<SupplyItem>(workers[0].commandBehaviors[0]);

            Select(workers[1]);
            TestWorld.Hover(mill);
            HoverIcon(TargetAction.PickUpOutputs, ItemType.Plank);
            DragTo(Home);
            Assert.IsType<PickUpItem>(workers[1].commandBehaviors[0]);

            Assert.True(RunUntil(() => Home.inventory.Count(ItemType.Plank) == 1, 2000));
            Assert.True(Home.inventory.Count(ItemType.Wood) <= wood - 2);
            Assert.Equal(RecipeType.SawPlank, mill.currentlyAssignedRecipes[0].type);
        });
        Assert.DoesNotContain("Exception", errors);
    }

    // A worker is bought from the hotbar with the base's gold and a place in the population; it
    // then takes orders like the others.
    [Fact]
    public void WorkerPlacedFromTheHotbarIsPaidForAndTakesOrders()
    {
        string errors = TestWorld.Errors(() =>
        {
            GameManager gm = TestWorld.NewGame();
            int gold = gm._playerInventory.Count(ItemType.Gold);
            int workers = AgentManager.Instance.agents.Count;
            Program.Run("key Alpha1");
            Assert.Equal(ItemType.Worker, c.cursorPlaceWorkerType);

            TestWorld.HoverGround(2, 2);
            Assert.Equal(SelectionResult.Valid, c.primaryAction.selectionResult);
            TestWorld.Click(c.primaryAction);
            ItemAgent placed = AgentManager.Instance.agents.Single(a => a.occupiedNode.position.x == 2 && a.occupiedNode.position.z == 2);
            Assert.Equal(workers + 1, AgentManager.Instance.agents.Count);
            Assert.Equal(gold - 10, gm._playerInventory.Count(ItemType.Gold));
            Assert.Equal(workers + 1, gm.populationCurrent);

            // too little gold, then no room in the population: nothing is placed or paid
            gm.ModifyPlayerResource(0u, ItemType.Gold, 5 - gm._playerInventory.Count(ItemType.Gold));
            TestWorld.HoverGround(2, 4);
            Assert.Equal(InvalidReason.CanNotAfford, c.primaryAction.invalidReason);
            gm.ModifyPlayerResource(0u, ItemType.Gold, 100);
            for (int z = 4; gm.populationCurrent < gm.populationMax; z++)
            {
                TestWorld.HoverGround(2, z);
                TestWorld.Click(c.primaryAction);
            }
            TestWorld.HoverGround(4, 2);
            Assert.Equal(InvalidReason.NotEnoughPopulation, c.primaryAction.invalidReason);
            int count = AgentManager.Instance.agents.Count;
            TestWorld.Click(c.primaryAction);
            Assert.Equal(count, AgentManager.Instance.agents.Count);

            Select(placed);
            TestWorld.HoverGround(6, 6);
            Assert.Equal(PreviewType.Move, c.displayedPreviewType);
            TestWorld.Click(c.TargetingAction());
            Assert.True(RunUntil(() => placed.occupiedNode.position.x == 6 && placed.occupiedNode.position.z == 6, 600));

            // a move ordered while the game is paused keeps its destination through a save and load
            Program.Run("key Space");
            Select(placed);
            TestWorld.HoverGround(4, 6);
            TestWorld.Click(c.TargetingAction());
            Assert.True(FileManager.SaveAs("Paused Move", false));
            GameManager.ClearMap();
            Assert.Equal(LoadResult.OK, FileManager.TryLoad("Paused Move", FileSource.ApplicationPersistentData));
            Program.Run("key Space");
            ItemAgent loaded = AgentManager.Instance.agents.Single(a => a.targetID == placed.targetID);
            Assert.True(RunUntil(() => loaded.occupiedNode.position.x == 4 && loaded.occupiedNode.position.z == 6, 600));
        });
        Assert.DoesNotContain("Exception", errors);
    }

    // Each search counts only the nodes it expands: searches made one after another, far more
    // than one search's limit in all, still find what they seek.
    [Fact]
    public void ManyPathSearchesInARowAllFindTheirTarget()
    {
        TestWorld.NewGame();
        ItemAgent worker = AgentManager.Instance.agents.First();
        for (int i = 0; i < 100; i++)
            Assert.NotNull(BuildingManager.Instance.ClosestNaturalResource(worker, ItemType.Wood, worker.occupiedNode, 50, false));
    }

    // The base's apple pick-up icon clicked, then open ground: with no building at the end the
    // apples go to the houses, by way of the market linked to them. A pick-up ended on a building
    // that takes none of the goods carries nothing.
    [Fact]
    public void PickUpEndedOnOpenGroundGoesToTheHousesMarket()
    {
        string errors = TestWorld.Errors(() =>
        {
            TestWorld.NewGame();
            TestWorld.Place(BuildingType.Lodge, 4, 4);
            Building market = TestWorld.Place(BuildingType.Market, 4, 2);
            BuildingManager.CalcAllHouseMarketLinks(true);
            TestWorld.Give(Home, ItemType.Apple, 5);

            Select(AgentManager.Instance.agents.First());
            TestWorld.Hover(Home);
            // the targeting (right) button clicked on the icon, then on the ground
            HoverIcon(TargetAction.PickUpStorage, ItemType.Apple);
            Program.Run("key Mouse1");
            GridPos o = BlockManager.Instance.baseOrigin;
            TestWorld.HoverGround(o.x + 1, o.z + 4);
            Program.Run("key Mouse1");

            Assert.True(RunUntil(() => market.inventory.Count(ItemType.Apple) > 0, 2000));

            // "everything" onto a crate that takes none of the base's goods: nothing is carried
            Building crate = TestWorld.Place(BuildingType.Crate, -3, 3);
            crate.itemFilter.ChangeValue(ItemType.Stone);
            ItemAgent worker = AgentManager.Instance.agents.Last();
            int wood = Home.inventory.Count(ItemType.Wood);
            Select(worker);
            TestWorld.Hover(Home);
            HoverIcon(TargetAction.PickUpStorage, ItemType.None);
            DragTo(crate);
            TestWorld.Frames(300);
            Assert.Equal(wood, Home.inventory.Count(ItemType.Wood));
            Assert.Equal(0, worker.inventory.totalItemCount);
            Assert.Equal(0, crate.inventory.totalItemCount);
        });
        Assert.DoesNotContain("Exception", errors);
    }

    // A cargo boat placed on the sea sails where it is sent: with the boat selected the pointer
    // over the open sea finds the water's node, which the boat can reach.
    [Fact]
    public void CargoBoatPlacedOnTheSeaSailsToTheSeaCellItIsSentTo()
    {
        string errors = TestWorld.Errors(() =>
        {
            TestWorld.NewGame();
            Research.SetCompleted(ItemType.KnowledgeBoatbuilding);
            TestWorld.Give(ItemType.Plank, 20);
            TestWorld.Give(ItemType.Cloth, 5);
            TestWorld.CloseMessages();
            c.TrySetCursor(ItemType.CargoBoat);
            TestWorld.HoverGround(8, 1);
            TestWorld.Click(c.primaryAction);
            ItemAgent boat = AgentManager.Instance.agents.Single(a => a.type == ItemType.CargoBoat);
            TestWorld.LeaveWorld();

            Select(boat);
            TestWorld.HoverGround(10, 5);
            Assert.Equal(PreviewType.Move, c.displayedPreviewType);
            TestWorld.Click(c.TargetingAction());
            Assert.True(RunUntil(() => boat.occupiedNode.position.x == 10 && boat.occupiedNode.position.z == 5, 600));
        });
        Assert.DoesNotContain("Exception", errors);
    }
}
