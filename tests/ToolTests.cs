/*
 * Every test starts from TestWorld.NewGame, the same seeded small map with its base, and reads
 * back results through the static singletons that CustomCursor and BlockManager expose. Point and
 * Click carry a test from choosing a tool to acting with it. Owned and SourceAt read back the cost
 * from the shared stock and the resource on a column. An action is either pressed and released
 * through TestWorld.Click, or fired by OnActionDown alone and followed by "wait 1" before anything
 * is checked. Some tests raise Time.timeScale to 20 so that each wait covers more game time.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The terrain, farming, resource and water tools in a running new game. Picking a tool is the build
// menu's button (CustomCursor.TrySetCursor); the pointer is moved over the world, where the cursor's
// own ray picks the target, and the press and release go on through the cursor's own code.
[Collection("Game")]
public class ToolTests : IDisposable
{
    /// <summary>
    /// Runs after each test. Time.timeScale is engine-wide, so a test that set it to 20 would
    /// otherwise speed up the next one. Clearing the scene makes the next NewGame boot afresh
    /// rather than reuse this game.
    /// </summary>
    public void Dispose()
    {
        Time.timeScale = 1f;
        EngineLoop.ClearScene();
    }

    /// <summary>
    /// Expression-bodied rather than cached, so after a scene is cleared and booted again these
    /// return the new singletons.
    /// </summary>
    static CustomCursor C => CustomCursor.Instance;
    static BlockManager BM => BlockManager.Instance;

    // A world hit on the cursor, its target found again.
    static void Hover(Vector3 point)
    {
        // Set before the frame that TestWorld.Hover runs, so the cursor picks its target again
        // even if the pointer lands where it already was.
        C.forceTargetRefresh = true;
        TestWorld.Hover(point);
    }

    // The player closes any notice, picks the tool and points at the ground of (x, z).
    static CursorAction Point(object tool, int x, int z)
    {
        TestWorld.CloseMessages();
        C.TrySetCursor(tool);
        // Leaving the world drops the target the cursor ignores after its last action, so pointing
        // at the cell of the previous Click picks it again.
        TestWorld.LeaveWorld();
        TestWorld.HoverGround(x, z);
        // The action comes back already evaluated for that cell, so callers can check
        // selectionResult, invalidReason or totalBuildCost before pressing, or press without
        // checking.
        return C.primaryAction;
    }

    static void Click(object tool, int x, int z)
    {
        TestWorld.Click(Point(tool, x, z));
        Program.Run("wait 1");
    }

    // The pointer over a chunk's dry ground (with Select, the sea plane is hit over water).
    static void HoverLand(TerrainContainer chunk)
    {
        // First throws if every column of the chunk reaches down to the sea. globalMin above sea
        // level means even the lowest corner is dry.
        TerrainColumn land = chunk.Columns().First(col => col.globalMin > BlockManager.seaLevel);
        TestWorld.HoverGround(land.coord.x, land.coord.z);
    }

    static int Owned(ItemType type) => GameManager.Instance.sharedInventory.Count(type);

    /// <summary>
    /// Null when there is no block at the column's terrain position, or when that block holds no
    /// resource.
    /// </summary>
    static ItemSource SourceAt(int x, int z) => BM.GetBlock(BM.GetTerrainPos(x, z))?.itemSource;

    [Fact]
    public void RaisingACellPaysStoneAndLiftsItsGroundNodeAndTheSidesBesideIt()
    {
        TestWorld.NewGame();
        // Exactly the raise's price of 2 stone, so a correct charge leaves the stock at 0.
        TestWorld.Give(ItemType.Stone, 2);
        TerrainColumn col = BM.GetTerrain(4, 4), east = BM.GetTerrain(5, 4);
        int y = col.globalMinBlockY;
        float h = col.globalMax;
        // The column is flat (min equals max), so after the raise every corner must stand one
        // blockHeight higher.
        Assert.Equal(h, col.globalMin);

        CursorAction raise = Point(CursorTool.BlockUp, 4, 4);
        Assert.Equal(SelectionResult.Valid, raise.selectionResult);
        Assert.Equal(2, raise.totalBuildCost.Count(ItemType.Stone));
        // The raise happens on the press alone; no release is sent.
        C.OnActionDown(raise);
        Program.Run("wait 1");

        Assert.Equal(0, Owned(ItemType.Stone));
        Assert.All(col.globalCorners, corner => Assert.Equal(h + GridPos.blockHeight, corner));
        Assert.Equal(y + 1, col.globalMinBlockY);
        Assert.Equal(GroundFillState.Full, BM.TerrainFillStateForPos(new GridPos(4, y, 4)).fillState);
        // The block at the old height is now filled ground, so it has no nav node, and the terrain
        // node moves up to y + 1.
        Assert.Null(NavManager.Instance.GetData(new GridPos(4, y, 4)));
        NavData top = NavManager.Instance.GetData(new GridPos(4, y + 1, 4));
        Assert.True(top.IsTerrain());
        // the east neighbour's west side rose with it: a ramp whose node leads up to the new top
        Assert.Equal(GroundFillState.PartialRamp, BM.TerrainFillStateForPos(new GridPos(5, y, 4)).fillState);
        // Edge 3 is the side facing the raised cell and rose to h + blockHeight. Edge 1, the far
        // side, stays at h, which makes the ramp.
        Assert.Equal(h + GridPos.blockHeight, east.GlobalEdgeHeight(3));
        Assert.Equal(h, east.GlobalEdgeHeight(1));
        Assert.Contains(top, NavManager.Instance.GetData(new GridPos(5, y, 4)).navNeighbors);

        int gold = Owned(ItemType.Gold);
        // Lowering the same cell costs 1 gold and puts the corners and the terrain node back where
        // they were.
        Click(CursorTool.BlockDown, 4, 4);
        Assert.Equal(gold - 1, Owned(ItemType.Gold));
        Assert.All(col.globalCorners, corner => Assert.Equal(h, corner));
        Assert.True(NavManager.Instance.GetData(new GridPos(4, y, 4)).IsTerrain());
    }

    [Fact]
    public void BuyingAnOfferedChunkPaysItsPriceAndOffersTheChunksBeyond()
    {
        TestWorld.NewGame();
        // 300 gold covers the first chunk at 100, leaving 200, the price of the next.
        TestWorld.Give(ItemType.Gold, 300);
        int gold = Owned(ItemType.Gold);
        TerrainManager tm = TerrainManager.Instance;
        TerrainContainer chunk = tm.TerrainForCoord(new Coord(1, 0));
        Assert.True(chunk.isPurchaseable);
        // The chunk two steps out is not offered until the one between is bought.
        Assert.Null(tm.TerrainForCoord(new Coord(2, 0)));

        // The purchase panel is shown only by the select cursor over a chunk on offer.
        C.RevertToSelect();
        HoverLand(chunk);
        Assert.Equal(PreviewType.RevealTerrain, C.displayedPreviewType);
        TerrainPurchasePanel panel = Menu.Instance.terrainPurchasePanel;
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.Equal(100, panel.costGrid.displayedCost.Count(ItemType.Gold));
        Program.Run("call TerrainPurchasePanel.OnClick");

        Assert.False(chunk.isTemporary);
        // A column inside the bought chunk now counts as purchased and has a terrain nav node.
        Assert.True(TerrainManager.HasPurchased(20, 5));
        Assert.Equal(1, tm.chunksPurchased);
        Assert.Equal(gold - 100, Owned(ItemType.Gold));
        Assert.False(panel.gameObject.activeInHierarchy);
        Assert.True(NavManager.Instance.GetData(BM.GetTerrainPos(20, 5)).IsTerrain());
        Assert.True(tm.TerrainForCoord(new Coord(2, 0)).isTemporary);
        // the next chunk costs more
        TerrainContainer next = tm.TerrainForCoord(new Coord(0, 1));
        HoverLand(next);
        Assert.Equal(200, panel.costGrid.displayedCost.Count(ItemType.Gold));
    }

    [Fact]
    public void FarmTileBesideAFarmGrowsAPlantedCropThatTheFarmHarvests()
    {
        TestWorld.NewGame();
        // Farming research unlocks both the farm tile and planting.
        Research.SetCompleted(ItemType.KnowledgeFarming);
        TestWorld.Give(ItemType.Wood, 10);
        TestWorld.Give(ItemType.Plank, 5);
        Click(BuildingType.Farm, 5, 0);
        Building farm = BuildingManager.Instance.buildings.GetList(BuildingType.Farm).Single();

        int wood = Owned(ItemType.Wood);
        // (7, 2) is near the farm at (5, 0). The tile costs 1 wood.
        Click(StructureType.FarmTile, 7, 2);
        var tile = Assert.IsType<FarmTile>(BM.GetBlock(BM.GetTerrainPos(7, 2)).structure);
        Assert.Equal(wood - 1, Owned(ItemType.Wood));
        // A second, unplanted tile, to compare how water drains.
        Click(StructureType.FarmTile, 7, 1);
        var spare = (FarmTile)BM.GetBlock(BM.GetTerrainPos(7, 1)).structure;
        int gold = Owned(ItemType.Gold);
        // Planting grain costs 1 gold and links the crop to the farm.
        Click(FarmingAction.PlantGrain, 7, 2);
        ItemSource crop = SourceAt(7, 2);
        Assert.Equal(ItemType.Grain, crop.item);
        Assert.False(crop.IsGrown());
        Assert.Equal(gold - 1, Owned(ItemType.Gold));
        Assert.Contains(crop, farm.linkedItemSources);

        // game time passes faster; the farm waters the tile and the crop ripens, then is harvested
        Time.timeScale = 20f;
        // At most 20 waits of 10, stopping as soon as the crop is grown.
        for (int i = 0; i < 20 && !crop.IsGrown(); i++)
            Program.Run("wait 10");
        Assert.True(crop.IsGrown());
        // water drains only while something grows on it
        Assert.InRange(tile.waterAmount.currentValue, 0.1f, 0.99f);
        Assert.Equal(1f, spare.waterAmount.currentValue);
        int stock = crop.inventory.totalItemCount;
        Assert.True(stock > 0);
        // The farm harvests from the ripe crop, so its stock goes down while the farm's grain goes
        // up.
        Program.Run("wait 40");
        Assert.True(farm.inventory.Count(ItemType.Grain) > 0);
        Assert.True(crop.inventory.totalItemCount < stock);
    }

    [Fact]
    public void APlacedResourceStandsOnItsTileAndTheRemoveToolTakesOneForGold()
    {
        TestWorld.NewGame();
        Assert.Null(SourceAt(4, 4));
        // An ItemType as the tool places that resource on the column.
        Click(ItemType.Wood, 4, 4);
        ItemSource placed = SourceAt(4, 4);
        Assert.Equal(ItemType.Wood, placed.item);
        Assert.True(placed.IsHarvestableByWorker());
        Assert.Equal(ItemType.Wood, NavManager.Instance.GetData(BM.GetTerrainPos(4, 4)).resourceItem);

        int gold = Owned(ItemType.Gold);
        CursorAction remove = Point(CursorTool.RemoveResource, 4, 4);
        Assert.Same(placed, C.highlightedTarget.itemSource);
        Assert.Equal(1, remove.totalBuildCost.Count(ItemType.Gold));
        C.OnActionDown(remove);
        Program.Run("wait 1");
        Assert.Null(SourceAt(4, 4));
        // Unity's overloaded == makes a destroyed object compare equal to null, while the C#
        // reference itself is still set.
        Assert.True(placed == null);
        Assert.Equal(gold - 1, Owned(ItemType.Gold));
        Assert.Equal(ItemType.None, NavManager.Instance.GetData(BM.GetTerrainPos(4, 4)).resourceItem);
    }

    [Fact]
    public void TerrainToolsLeaveUnaffordableUnboughtAndBuiltOnGroundAlone()
    {
        TestWorld.NewGame();
        // No stone is given yet, so the raise is invalid and pressing it must leave the height
        // unchanged.
        float h = BM.GetTerrain(4, 4).globalMax;
        CursorAction raise = Point(CursorTool.BlockUp, 4, 4);
        Assert.Equal(InvalidReason.CanNotAfford, raise.invalidReason);
        C.OnActionDown(raise);
        Assert.Equal(h, BM.GetTerrain(4, 4).globalMax);

        TestWorld.Give(ItemType.Stone, 10);
        // (-5, 5) lies in ground not yet bought, which gives a different reason even with stone to
        // spare.
        Assert.Equal(InvalidReason.TerrainNotPurchasedYet, Point(CursorTool.BlockUp, -5, 5).invalidReason);

        // the ground under and around a building stays as it is, and nothing is charged
        GridPos b = BuildingManager.Instance.buildings.GetList(BuildingType.Base).Single().block.Position;
        float beside = BM.GetTerrain(b.x + 1, b.z).globalMax;
        // The stock of 10 stone must stay whole, since no raise happens beside the base.
        Click(CursorTool.BlockUp, b.x + 1, b.z);
        Assert.Equal(beside, BM.GetTerrain(b.x + 1, b.z).globalMax);
        Assert.Equal(10, Owned(ItemType.Stone));
    }

    [Fact]
    public void PlantingNeedsItsOwnStructureAndAFreeTileAndAPlanterGrowsATree()
    {
        TestWorld.NewGame();
        Research.SetCompleted(ItemType.KnowledgeFarming);
        Research.SetCompleted(ItemType.KnowledgeForestry);
        TestWorld.Give(ItemType.Wood, 10);
        // The checks come in order. Grain needs a farm tile, and wood needs a tree planter even on
        // a farm tile. A tile already planted is Occupied for any other crop.
        Assert.Equal(InvalidReason.RequiresFarmTile, Point(FarmingAction.PlantGrain, 3, 3).invalidReason);
        Click(StructureType.FarmTile, 3, 3);
        Assert.Equal(InvalidReason.RequiresTreePlanter, Point(FarmingAction.PlantWood, 3, 3).invalidReason);
        Click(FarmingAction.PlantGrain, 3, 3);
        Assert.Equal(InvalidReason.Occupied, Point(FarmingAction.PlantCarrot, 3, 3).invalidReason);

        Click(StructureType.TreePlanter, 4, 4);
        Click(FarmingAction.PlantWood, 4, 4);
        ItemSource tree = SourceAt(4, 4);
        Assert.Equal(ItemType.Wood, tree.item);
        // A freshly planted tree starts empty and fills only once grown.
        Assert.Equal(0, tree.inventory.totalItemCount);
        Time.timeScale = 20f;
        Program.Run("wait 200");
        Assert.True(tree.IsGrown());
        Assert.True(tree.inventory.totalItemCount > 0);
    }

    [Fact]
    public void FishPlacedOnTheSeaRegrowWhatIsTakenUntilFull()
    {
        TestWorld.NewGame();
        // globalMax below sea level means the whole column is under water.
        TerrainColumn sea = TerrainManager.Instance.TerrainForCoord(new Coord(0, 0)).Columns().First(col => col.globalMax < BlockManager.seaLevel);
        int x = sea.coord.x, z = sea.coord.z;
        // The same fish placed on dry land at (4, 4) is refused.
        Assert.Equal(InvalidReason.RequiresSeaLevel, Point(ItemType.Fish, 4, 4).invalidReason);

        C.TrySetCursor(ItemType.Fish);
        // At sea level height the cursor's ray meets the sea plane, so the fish goes to the block
        // at seaLevelBlockY.
        Hover(new Vector3(x, BlockManager.seaLevel, z));
        C.OnActionDown(C.primaryAction);
        ItemSource fish = BM.GetBlock(new GridPos(x, BlockManager.seaLevelBlockY, z)).itemSource;
        Assert.Equal(ItemType.Fish, fish.item);
        Assert.True(fish.isFull);

        int full = fish.inventory.totalItemCount;
        // Regrowth is one at a time. From full N, taking 2 leaves N - 2; after 65 the count is N -
        // 1, and after 120 more it is back to N.
        fish.inventory.RemoveItem(ItemType.Fish, 2);
        fish.OnInventoryChanged(InventoryChangeMode.Remove);
        Program.Run("wait 65");
        Assert.Equal(full - 1, fish.inventory.totalItemCount);
        Program.Run("wait 120");
        Assert.Equal(full, fish.inventory.totalItemCount);
        Assert.True(fish.isFull);
    }

    [Fact]
    public void WaterPouredIntoADugHoleSpreadsOverItsSidesAndSettlesWhole()
    {
        TestWorld.NewGame();
        // The hole is dug first, so the poured water has a hollow to settle in.
        Click(CursorTool.BlockDown, 3, 3);
        Click(CursorTool.Water, 3, 3);
        WaterManager wm = WaterManager.Instance;
        // One pour adds 0.5 in all.
        Assert.Equal(0.5f, wm.waterColumnList.Sum(w => w.fillAmount), 3);

        Program.Run("wait 240");
        // After settling the water covers five columns, all inactive, and the total is still 0.5
        // to within 0.01.
        Assert.Equal(5, wm.waterColumnList.Count);
        Assert.DoesNotContain(wm.waterColumnList, w => w.isActive);
        Assert.Equal(0.5f, wm.waterColumnList.Sum(w => w.fillAmount), 2);
        Assert.NotNull(wm.GetWater(new GridPos(4, 0, 3)));
        // the surface came out nearly level
        Assert.True(wm.waterColumnList.Max(w => w.GlobalFill()) - wm.waterColumnList.Min(w => w.GlobalFill()) < 0.02f);

        // saved and loaded, the water stands where it settled
        Assert.True(FileManager.SaveAs("Pond", false));
        // The map is cleared so that the water checked next can only have come from the save.
        GameManager.ClearMap();
        Assert.Equal(LoadResult.OK, FileManager.TryLoad("Pond", FileSource.ApplicationPersistentData));
        Assert.Equal(5, wm.waterColumnList.Count);
        Assert.Equal(0.5f, wm.waterColumnList.Sum(w => w.fillAmount), 2);
        Assert.NotNull(wm.GetWater(new GridPos(4, 0, 3)));
    }

    // A dam picked from the build menu and built across a dug channel: closed, as it is built, the
    // water poured above it stays there; switched open on its selection panel, it flows on beyond.
    [Fact]
    public void WaterPouredAboveADamPassesItOnlyOnceItIsSwitchedOpen()
    {
        TestWorld.NewGame();
        // The dam stays locked until logic research is done. One plank and one gear are given for
        // building it.
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(StructureType.Dam));
        Research.SetCompleted(ItemType.KnowledgeLogic);
        TestWorld.Give(ItemType.Plank, 1);
        TestWorld.Give(ItemType.Gear, 1);
        // A channel dug along x = 3 from z = 1 to 5, with the dam placed at z = 3.
        for (int z = 1; z <= 5; z++)
            Click(CursorTool.BlockDown, 3, z);
        Program.Run("key B");
        // Single fails the test unless the build menu shows exactly one dam button.
        BuildButton button = Menu.Instance.buildMenu.buttonGrid.GetComponentsInChildren<BuildButton>().Single(b => Equals(b.loadedObject, StructureType.Dam));
        Assert.Equal("Dam", button.buttonText.text);
        TestWorld.Press(button);
        TestWorld.HoverGround(3, 3);
        TestWorld.Click(C.primaryAction);
        Dam dam = (Dam)BM.GetBlock(BM.GetTerrainPos(3, 3)).structure;
        WaterManager wm = WaterManager.Instance;
        // Four pours of 0.5 at z = 1 give the 2.0 checked below.
        for (int i = 0; i < 4; i++)
            Click(CursorTool.Water, 3, 1);
        Program.Run("wait 300");
        Assert.Equal(2f, wm.waterColumnList.Sum(w => w.fillAmount), 2);
        // A closed dam holds all of it: no column at or beyond the dam.
        Assert.DoesNotContain(wm.waterColumnList, w => w.coord.z >= 3);

        C.RevertToSelect();
        TestWorld.Hover(dam);
        TestWorld.Click(C.primaryAction);
        Program.Run("wait 1");
        // The grid item bound to the dam's own bool property; pressing it switches the dam open.
        TestWorld.Press(Menu.Instance.selectionPanel.GetComponentsInChildren<TriggerTypeGridItem>().Single(i => i.configurableProperty.parentObject == dam.boolValue));
        Assert.True(dam.currentBoolValue);
        Program.Run("wait 300");
        // Once the dam is open, water reaches past it to z = 4 or beyond.
        Assert.Contains(wm.waterColumnList, w => w.coord.z >= 4 && w.fillAmount > 0.01f);
    }
}
