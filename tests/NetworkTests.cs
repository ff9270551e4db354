using System.Linq;
using UnityEngine;
using Xunit;

// Belts, logic, steam, rails and omni pipes in a running new game: the pieces are laid with the
// BlockManager calls the build cursor makes, and frames run as the start runs them.
[Collection("Game")]
public class NetworkTests
{
    static BlockManager bm => BlockManager.Instance;

    static GridPos Ground(Building b, int dx, int dz) => bm.GetTerrainPos(b.block.Position.x + dx, b.block.Position.z + dz);

    // A forester with wood to give, a mill five cells north, and a belt between them with a
    // grabber taking from the forester at its start.
    static (Building, Building) BeltLine()
    {
        Building forester = TestWorld.Place(BuildingType.Forester, 3, 0);
        Building mill = TestWorld.Place(BuildingType.LumberMill, 3, 5);
        for (int dz = 1; dz < 5; dz++)
            bm.CreateStructure(StructureType.ConveyorBelt, Ground(forester, 0, dz), 0);
        bm.CreateStructure(StructureType.Grabber, Ground(forester, 0, 1), 2);
        bm.ProcessMetadataQueue();
        return (forester, mill);
    }

    [Fact]
    public void BeltCarriesWhatTheGrabberTakesIntoTheNextBuilding()
    {
        TestWorld.NewGame();
        (Building forester, Building mill) = BeltLine();
        TestWorld.Give(forester, ItemType.Wood, 2);

        TestWorld.Frames(240);
        Assert.Empty(AgentManager.Instance.physicalMoverPool.inUseObjects);
        Assert.Equal(ProductionState.Producing, mill.currentlyAssignedRecipes[0].productionState);
    }

    [Fact]
    public void SensorThroughAGateOpensThePathGateWhileAnItemStandsOnIt()
    {
        TestWorld.NewGame();
        (Building forester, Building mill) = BeltLine();
        var sensor = (InventorySensor)bm.CreateStructure(StructureType.InventorySensor, Ground(forester, 0, 3));
        var gate = (LogicGate)bm.CreateStructure(StructureType.LogicGate, Ground(forester, -1, 3));
        var pathGate = (PathGate)bm.CreateStructure(StructureType.PathGate, Ground(forester, 0, 4));
        bm.ProcessMetadataQueue();
        sensor.LinkStructure(gate);
        gate.LinkStructure(pathGate);
        NavData gateNode = NavManager.Instance.GetData(pathGate.block.Position);
        Assert.Equal(NavModifier.GateBlocked, gateNode.navModifier);

        TestWorld.Give(forester, ItemType.Wood, 1);
        bool opened = false;
        for (int i = 0; i < 300; i++)
        {
            EngineLoop.RunFrame();
            opened |= pathGate.currentBoolValue && gateNode.navModifier == NavModifier.None;
        }
        Assert.True(opened);
        Assert.Equal(1, mill.inventory.Count(ItemType.Wood));
        Assert.False(sensor.currentBoolValue);
        Assert.Equal(NavModifier.GateBlocked, gateNode.navModifier);
    }

    [Fact]
    public void SteamReachesTheConsumerUntilAPipeBetweenIsRemoved()
    {
        TestWorld.NewGame();
        Building plant = TestWorld.Place(BuildingType.SteamPowerPlant, 3, 0);
        Building user = TestWorld.Place(BuildingType.Packager, 3, 4);
        GridPos p = plant.block.Position;
        int y = p.y + 1;
        bm.CreateStructure(StructureType.SteamConnector, new GridPos(p.x, y, p.z));
        bm.CreateStructure(StructureType.SteamConnector, new GridPos(p.x, y, p.z + 4));
        Structure[] pipes = Enumerable.Range(1, 3).Select(dz => bm.CreateStructure(StructureType.SteamPipe, new GridPos(p.x, y, p.z + dz))).ToArray();
        foreach (Structure pipe in pipes)
            pipe.AddPipeDir(MoveDir.N, MoveDir.S);
        bm.ProcessMetadataQueue();
        TestWorld.Give(plant, ItemType.Coal, 2);

        float scale = Time.timeScale;
        Time.timeScale = 5f;
        try
        {
            TestWorld.Frames(80);
            Assert.Equal(1f, user.progressValueSteam.currentValue);
            Assert.Same(plant.powerProducer.parentPowerNetwork, user.powerConsumer.parentPowerNetwork);

            pipes[1].DeleteFromCursor();
            TestWorld.Frames(80);
        }
        finally
        {
            Time.timeScale = scale;
        }
        Assert.Equal(0, plant.inventory.Count(ItemType.Coal));
        Assert.Equal(1f, user.progressValueSteam.currentValue);
        Assert.NotSame(plant.powerProducer.parentPowerNetwork, user.powerConsumer.parentPowerNetwork);
    }

    [Fact]
    public void RailCartLoadsAtOneStopAndUnloadsAtTheNext()
    {
        TestWorld.NewGame();
        Building forester = TestWorld.Place(BuildingType.Forester, 3, 2);
        Building mill = TestWorld.Place(BuildingType.LumberMill, 3, 4);
        // a loop two wide east of them, with a stop beside each building
        RailStop load = null, unload = null;
        for (int dx = 1; dx <= 2; dx++)
        {
            for (int dz = -1; dz <= 3; dz++)
            {
                bool stop = dx == 1 && (dz == 0 || dz == 2);
                int corner = dz == -1 ? (dx == 1 ? 0 : 3) : dz == 3 ? (dx == 1 ? 1 : 2) : -1;
                var rail = (Rail)bm.CreateStructure(stop ? StructureType.RailStop : StructureType.Rail, Ground(forester, dx, dz), corner < 0 ? 0 : corner);
                if (corner >= 0)
                    rail.pathType = AutoPathType.Corner;
                if (stop && dz == 0)
                    load = (RailStop)rail;
                else if (stop)
                    unload = (RailStop)rail;
            }
        }
        bm.ProcessMetadataQueue();
        Assert.Same(forester, load.ServedBuilding());
        Assert.Same(mill, unload.ServedBuilding());
        load.accessType.ChangeValue(AccessType.In);
        unload.accessType.ChangeValue(AccessType.Out);
        TestWorld.Give(forester, ItemType.Wood, 2);
        new CursorActionPlaceWorker(ItemType.RailCart) { actionPos = load.block.Position }.Perform();
        RailCart cart = AgentManager.Instance.railCarts.Single();

        bool loaded = false;
        for (int i = 0; i < 300 && !(loaded && cart.inventory.totalItemCount == 0); i++)
        {
            EngineLoop.RunFrame();
            loaded |= cart.inventory.Count(ItemType.Wood) > 0;
        }
        Assert.True(loaded);
        Assert.Equal(0, cart.inventory.totalItemCount);
        Assert.True(mill.inventory.Count(ItemType.Wood) > 0 || mill.currentlyAssignedRecipes[0].productionState == ProductionState.Producing);
    }

    [Fact]
    public void OmniPipesCarryGoodsFromAnOutConnectorToAnInConnector()
    {
        TestWorld.NewGame();
        Building forester = TestWorld.Place(BuildingType.Forester, 3, 0);
        Building mill = TestWorld.Place(BuildingType.LumberMill, 3, 4);
        GridPos p = forester.block.Position;
        for (int dz = 0; dz <= 4; dz++)
            bm.CreateStructure(StructureType.OmniPipe, new GridPos(p.x, GridPos.omniLayer, p.z + dz)).AddPipeDir(dz > 0 ? MoveDir.S : MoveDir.None, dz < 4 ? MoveDir.N : MoveDir.None);
        var send = (OmniConnector)bm.CreateStructure(StructureType.OmniConnector, new GridPos(p.x, GridPos.omniLayer, p.z));
        var receive = (OmniConnector)bm.CreateStructure(StructureType.OmniConnector, new GridPos(p.x, GridPos.omniLayer, p.z + 4));
        bm.ProcessMetadataQueue();
        send.accessType.ChangeValue(AccessType.Out);
        Assert.Same(mill, receive.destinationBuilding);
        TestWorld.Give(forester, ItemType.Wood, 2);

        TestWorld.Frames(200);
        Assert.Empty(AgentManager.Instance.manaPipeItemPool.inUseObjects);
        Assert.Equal(ProductionState.Producing, mill.currentlyAssignedRecipes[0].productionState);
    }

    // The sensor answers only to its filter item, and is off again once the cell it watches is
    // left empty.
    [Fact]
    public void InventorySensorAnswersToItsFilterAndClearsWhenItsCellEmpties()
    {
        TestWorld.NewGame();
        GridPos cell = bm.GetTerrainPos(bm.baseOrigin.x + 3, bm.baseOrigin.z);
        var sensor = (InventorySensor)bm.CreateStructure(StructureType.InventorySensor, cell);
        bm.ProcessMetadataQueue();
        sensor.itemFilter.ChangeValue(ItemType.Wood);
        foreach (ItemType carried in new[] { ItemType.Stone, ItemType.Wood })
        {
            ItemConveyor mover = AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, cell);
            mover.inventory.AddItem(carried, 1, SlotFilter.None);
            mover.OnInventoryChanged(InventoryChangeMode.Add);
            sensor.UpdateLogicSimulation();
            Assert.Equal(carried == ItemType.Wood, sensor.currentBoolValue);
            mover.RemoveFromGame(true);
            sensor.UpdateLogicSimulation();
            Assert.False(sensor.currentBoolValue);
        }
    }

    // The grabber's items ride the belt to the crate at the line's end: down a chute into a crate
    // set to Wood, or straight into a crate with no filter.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GrabbersItemsReachTheCrateAtTheLinesEnd(bool chute)
    {
        TestWorld.NewGame();
        Building forester = TestWorld.Place(BuildingType.Forester, 3, 0);
        Building crate = TestWorld.Place(BuildingType.Crate, 3, 5);
        if (chute)
            crate.itemFilter.ChangeValue(ItemType.Wood);
        for (int dz = 1; dz < 5; dz++)
            bm.CreateStructure(chute && dz == 4 ? StructureType.Chute : StructureType.ConveyorBelt, Ground(forester, 0, dz), 0);
        bm.CreateStructure(StructureType.Grabber, Ground(forester, 0, 1), 2);
        bm.ProcessMetadataQueue();
        TestWorld.Give(forester, ItemType.Wood, 2);

        TestWorld.Frames(300);
        Assert.Empty(AgentManager.Instance.physicalMoverPool.inUseObjects);
        Assert.Equal(2, crate.inventory.Count(ItemType.Wood));
    }

    static void Pick(object buildObject)
    {
        CustomCursor.Instance.RevertToSelect();
        Program.Run("key B");
        TestWorld.Press(Menu.Instance.buildMenu.buttonGrid.GetComponentsInChildren<BuildButton>().Single(b => Equals(b.loadedObject, buildObject)));
    }

    static void ClickAt(int dz)
    {
        TestWorld.HoverGround(bm.baseOrigin.x + 4, bm.baseOrigin.z + dz);
        TestWorld.Click(CustomCursor.Instance.primaryAction);
    }

    // A rail line dragged with the cursor from a crate holding wood to another crate, a Rail Stop
    // clicked on at each end and set, in its selection panel, to load at the one crate and unload at
    // the other, and a Minecart picked from the build menu placed on the line's second piece.
    static (Building, Building, RailCart) RailLineWithStops(int endDz, System.Action beforeCart = null)
    {
        TestWorld.NewGame();
        CustomCursor c = CustomCursor.Instance;
        Research.SetCompleted(ItemType.KnowledgeRailway);
        TestWorld.Give(ItemType.RailTile, endDz + 1);
        TestWorld.Give(ItemType.Plank, 4);
        GridPos o = bm.baseOrigin;
        Building from = TestWorld.Place(BuildingType.Crate, 5, 2);
        Building to = TestWorld.Place(BuildingType.Crate, 5, endDz);
        TestWorld.Give(from, ItemType.Wood, 10);

        Pick(StructureType.Rail);
        TestWorld.HoverGround(o.x + 4, o.z + 2);
        c.OnActionDown(c.primaryAction);
        TestWorld.HoverGround(o.x + 4, o.z + endDz);
        c.OnActionRelease(c.primaryAction);
        Pick(StructureType.RailStop);
        ClickAt(2);
        ClickAt(endDz);
        // a press on the access cell turns the stop from In and Out to In, a second to Out
        foreach ((int dz, int presses) in new[] { (2, 1), (endDz, 2) })
        {
            c.RevertToSelect();
            ClickAt(dz);
            for (int n = 0; n < presses; n++)
                TestWorld.Press(Menu.Instance.selectionPanel.GetComponentsInChildren<TriggerTypeGridItem>().Single());
        }
        beforeCart?.Invoke();
        // the base holds four kinds of goods: the cart's are given once the rails are paid for
        TestWorld.Give(ItemType.IronPlate, 4);
        TestWorld.Give(ItemType.IronWheel, 4);
        Pick(ItemType.RailCart);
        ClickAt(3);
        return (from, to, AgentManager.Instance.railCarts.Single());
    }

    // The Minecart runs to and fro between the stops and carries the wood across.
    [Fact]
    public void MinecartFromTheBuildMenuCarriesBetweenTheStopsOfADraggedLine()
    {
        (Building from, Building to, RailCart cart) = RailLineWithStops(4);
        var cells = new System.Collections.Generic.HashSet<int>();
        for (int i = 0; i < 600 && to.inventory.Count(ItemType.Wood) < 10; i++)
        {
            EngineLoop.RunFrame();
            cells.Add(cart.occupiedNode.position.z - bm.baseOrigin.z);
        }
        Assert.Equal(new[] { 2, 3, 4 }, cells.OrderBy(z => z));
        Assert.Equal(10, to.inventory.Count(ItemType.Wood));
        Assert.Equal(0, from.inventory.Count(ItemType.Wood));
    }

    // A Powered Rail is laid over a rail piece and keeps the rail under it: the cart still runs the
    // whole line, at the powered speed on that piece and not on a plain level one.
    [Fact]
    public void MinecartRunsAtThePoweredSpeedOnAPoweredRailPiece()
    {
        (_, _, RailCart cart) = RailLineWithStops(5, () =>
        {
            TestWorld.Give(ItemType.RailTile, 1);
            TestWorld.Give(ItemType.IronPlate, 1);
            Pick(StructureType.PoweredRail);
            ClickAt(4);
        });
        Block powered = bm.GetBlock(bm.GetTerrainPos(bm.baseOrigin.x + 4, bm.baseOrigin.z + 4));
        Assert.Equal(StructureType.PoweredRail, powered.overlayStructure.type);
        Assert.Equal(StructureType.Rail, powered.pathStructure.type);

        var speeds = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<float>>();
        for (int i = 0; i < 600; i++)
        {
            // a moving cart sets its speed from the piece it is on as the frame begins
            NavData on = cart.moveState == MoveState.Moving ? cart.terrainNode : null;
            EngineLoop.RunFrame();
            if (null == on) continue;
            int dz = on.position.z - bm.baseOrigin.z;
            if (!speeds.ContainsKey(dz)) speeds[dz] = new System.Collections.Generic.HashSet<float>();
            speeds[dz].Add(cart.currentMoveSpeed);
        }
        Assert.Equal(new[] { 2, 3, 4, 5 }, speeds.Keys.OrderBy(z => z));
        Assert.Equal(new[] { 8f }, speeds[4]);
        Assert.DoesNotContain(8f, speeds[3]);
    }
}
