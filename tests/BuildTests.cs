/*
 * xUnit tests drive building the way a player would: each starts a fresh game through NewGame,
 * moves the pointer with the hover helpers, presses keys or clicks through Program.Run and
 * TestWorld, then checks what BuildingManager, BlockManager, the shared inventory and the menus
 * hold. Every position is an offset from BlockManager's baseOrigin. The cursor's primaryAction and
 * secondaryAction are read between hovers to see what a click would do before it is made. The
 * "Game" collection keeps xUnit from running these tests in parallel with the other tests in that
 * collection, and all of them go through shared Instance objects.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Building through the cursor: a pick from the build menu or the hotbar arms it, a click on the
// world places, a selected building is upgraded or deleted. A hover moves the pointer there and the
// cursor's own ray picks the target.
[Collection("Game")]
public class BuildTests : LoggedTest
{
    /// <summary>
    /// Tests read the armed action, plans and selection from this one instance between steps.
    /// </summary>
    static CustomCursor Cursor => CustomCursor.Instance;

    /// <summary>
    /// Reverting the cursor to plain selection keeps an action armed by an earlier test from
    /// carrying over; the "wait 1" command then runs before the test's first step.
    /// </summary>
    static void NewGame()
    {
        TestWorld.NewGame();
        Cursor.RevertToSelect();
        Program.Run("wait 1");
    }

    // The cursor over the ground at (dx, dz) from the base.
    static void HoverGround(int dx, int dz)
    {
        // Offset (0, 0) is the base's own origin tile, which
        // BuildingGoesOnlyOnBoughtEvenFreeGround expects to be blocked.
        GridPos o = BlockManager.Instance.baseOrigin;
        TestWorld.HoverGround(o.x + dx, o.z + dz);
    }

    // Pressed at the first spot, released at the second.
    static void Drag(Action<int, int> hover, int dx, int dz0, int dx1, int dz1)
    {
        hover(dx, dz0);
        Cursor.OnActionDown(Cursor.primaryAction);
        hover(dx1, dz1);
        Cursor.OnActionRelease(Cursor.primaryAction);
    }

    static void Select(Building b)
    {
        // The ground at offset (1, 1) is hovered before the building, and the click goes through
        // primaryAction, so callers rely on the cursor being in select mode as NewGame leaves it.
        HoverGround(1, 1);
        TestWorld.Hover(b);
        TestWorld.Click(Cursor.primaryAction);
    }

    static BuildButton MenuButton(object buildObject)
    {
        // Single throws unless exactly one button in the grid carries the object, so a missing or
        // doubled menu entry fails here; the static Equals compares boxed enum values by value.
        return Menu.Instance.buildMenu.buttonGrid.GetComponentsInChildren<BuildButton>().Single(b => Equals(b.loadedObject, buildObject));
    }

    static int Shared(ItemType t) => GameManager.Instance.sharedInventory.Count(t);

    /// <summary>
    /// A structure type with no list yet counts as 0 instead of throwing.
    /// </summary>
    static int Count(StructureType t) => BuildingManager.Instance.structures.GetList(t)?.Count ?? 0;

    static string Message => Menu.Instance.playerMessagePanel.messageText.text;

    [Fact]
    public void BuildingPickedFromTheBuildMenuIsPlacedTurnedAndPaidFor()
    {
        NewGame();
        // B opens the build menu; pressing the mill's button arms the cursor and closes the menu.
        Program.Run("key B");
        BuildButton button = MenuButton(BuildingType.LumberMill);
        TestWorld.Press(button);
        Assert.False(Menu.Instance.buildMenu.IsVisible());
        // R turns the placement before anything is placed, and the placed mill must keep that
        // direction.
        Program.Run("key R");
        int dir = Cursor.derivedPlacementDir;
        Assert.NotEqual(0, dir);

        // The spot and the 10-wood cost are read from the armed action while hovering, before the
        // click, so the later asserts compare the result with what the cursor showed.
        HoverGround(4, 0);
        GridPos spot = Cursor.primaryAction.actionPos;
        Assert.Equal(SelectionResult.Valid, Cursor.primaryAction.selectionResult);
        Assert.Equal(10, Cursor.primaryAction.totalBuildCost.Count(ItemType.Wood));
        TestWorld.Click(Cursor.primaryAction);
        Program.Run("wait 1");

        Building mill = Assert.Single(BuildingManager.Instance.buildings.GetList(BuildingType.LumberMill));
        Assert.Equal(spot, mill.block.Position);
        Assert.Equal(dir, mill.facingDir);
        // With 10 wood charged and none left, a second mill cannot be paid, which the next hover
        // relies on.
        Assert.Equal(0, Shared(ItemType.Wood));
        // the cursor stays armed; the next one can't be paid for, and the player is told why
        HoverGround(4, 4);
        Assert.Equal(InvalidReason.CanNotAfford, Cursor.primaryAction.invalidReason);
        TestWorld.Click(Cursor.primaryAction);
        Assert.Single(BuildingManager.Instance.buildings.GetList(BuildingType.LumberMill));
        Assert.Contains(TextDisplay.LabelForItem(ItemType.Wood), Message);
    }

    [Fact]
    public void FootPathDraggedFromTheHotbarLaysEveryTileOnTheLine()
    {
        NewGame();
        // Alpha2 arms the hotbar slot that holds the foot path.
        Program.Run("key Alpha2");
        Assert.Equal(StructureType.FootPath, Cursor.cursorStructureType);
        HoverGround(2, 4);
        // While the action is held, the cursor plans every tile from the press point to the
        // current hover: a press at z offset 4 and a hover at 8 give the five offsets 4, 5, 6, 7
        // and 8, both ends included.
        Cursor.OnActionDown(Cursor.primaryAction);
        HoverGround(2, 8);
        GridPos[] line = Cursor.pathPlannerItems.Select(i => i.position).ToArray();
        Assert.Equal(new[] { 4, 5, 6, 7, 8 }, line.Select(p => p.z - BlockManager.Instance.baseOrigin.z));
        Assert.Equal(SelectionResult.Valid, Cursor.primaryAction.selectionResult);
        Cursor.OnActionRelease(Cursor.primaryAction);

        Assert.All(line, p => Assert.Equal(StructureType.FootPath, BlockManager.Instance.GetBlock(p).pathStructure.type));
        Assert.Equal(5, Count(StructureType.FootPath));
    }

    [Fact]
    public void SelectedBuildingShowsInThePanelAndDeletingItRefundsItsCost()
    {
        NewGame();
        // Place puts the mill down directly, without the cursor.
        Building mill = TestWorld.Place(BuildingType.LumberMill, 4, 0);
        Select(mill);
        Assert.True(Menu.Instance.selectionPanel.IsShowing(mill));
        Assert.Equal(mill.Title(), Menu.Instance.selectionPanel.headerText.text);

        // Delete acts on the current selection, so Select above must have taken for the key to
        // reach this mill.
        Program.Run("key Delete");
        Assert.Empty(BuildingManager.Instance.buildings.GetList(BuildingType.LumberMill));
        Assert.False(Cursor.selectedWorldEntities.isAssigned);
        Assert.Equal(20, Shared(ItemType.Wood));
        // the cursor now finds the ground there: nothing to show, and room to build again
        HoverGround(4, 0);
        Assert.False(Menu.Instance.selectionPanel.IsVisible());
        // The mill is armed and the same ground is hovered again, so the action is worked out for
        // the freed tile.
        Cursor.AssignPrimaryActionFromObject(BuildingType.LumberMill);
        HoverGround(4, 0);
        Assert.Equal(SelectionResult.Valid, Cursor.primaryAction.selectionResult);
    }

    [Fact]
    public void BuildingGoesOnlyOnBoughtEvenFreeGround()
    {
        NewGame();
        Cursor.AssignPrimaryActionFromObject(BuildingType.LumberMill);
        HoverGround(4, 0);
        Assert.Equal(SelectionResult.Valid, Cursor.primaryAction.selectionResult);
        // the ground under the cursor is marked as buildable
        Vector3 spot = Cursor.primaryAction.actionPos.WorldVector;
        // Vector3 == allows a squared distance under about 1e-10, so float rounding does not fail
        // this match.
        Assert.Contains(TileHighlightManager.Instance.tilePool.inUseObjects.Values, t => t.transform.position == spot);
        // Offset (0, 0) is the base itself, (-1, 2) lies on land not yet bought, and (6, 0) is
        // refused without the test naming a reason.
        HoverGround(0, 0);
        Assert.Equal(InvalidReason.BuildingBlocked, Cursor.primaryAction.invalidReason);
        HoverGround(-1, 2);
        Assert.Equal(InvalidReason.TerrainNotPurchasedYet, Cursor.primaryAction.invalidReason);
        HoverGround(6, 0);
        Assert.Equal(SelectionResult.Invalid, Cursor.primaryAction.selectionResult);
    }

    [Fact]
    public void PathDragOverABuildingIsRefusedWholeAndRightClickRemovesAPiece()
    {
        NewGame();
        // The mill at offset (4, 2) lies across the first drag, which runs along x offset 4 from z
        // 4 down to z 0.
        TestWorld.Place(BuildingType.LumberMill, 4, 2);
        Cursor.AssignPrimaryActionFromObject(StructureType.FootPath);
        Drag(HoverGround, 4, 4, 4, 0);
        // The line crosses the mill, so none of its tiles is laid, not even those clear of it.
        Assert.Equal(0, Count(StructureType.FootPath));

        // This drag runs along z offset 5 from x 2 to x 5, four tiles that stay clear of the mill.
        Drag(HoverGround, 2, 5, 5, 5);
        Assert.Equal(4, Count(StructureType.FootPath));
        int gold = Shared(ItemType.Gold);
        // Over a laid path piece the secondary action removes it; its 1 gold cost is read before
        // the click, and shared gold must then drop by exactly that.
        HoverGround(3, 5);
        Assert.Equal(1, Cursor.secondaryAction.totalBuildCost.Count(ItemType.Gold));
        TestWorld.Click(Cursor.secondaryAction);
        Program.Run("wait 1");
        Assert.Equal(3, Count(StructureType.FootPath));
        Assert.Null(Cursor.highlightedTarget.GetActionBlock()?.pathStructure);
        Assert.Equal(gold - 1, Shared(ItemType.Gold));
    }

    [Fact]
    public void UpgradesAreRefundedWithTheBuildingButTheBaseStays()
    {
        NewGame();
        Building lodge = TestWorld.Place(BuildingType.Lodge, 2, 3);
        // the first lodge brings up a notification
        Program.Run("call NotificationPanel.OnClosePressed");
        // Gold and wood are read after the planks are given, so the later sums are relative to
        // this point.
        TestWorld.Give(ItemType.Plank, 5);
        int gold = Shared(ItemType.Gold), wood = Shared(ItemType.Wood);
        Select(lodge);
        Program.Run("key U");
        Assert.Equal(1, lodge.LevelOfUpgrade(RecipeType.UpgradeHouse));
        Program.Run("wait 1");
        Assert.Equal(0, Shared(ItemType.Plank));
        Assert.Equal(gold - 10, Shared(ItemType.Gold));

        // With g gold before, the upgrade leaves g - 10; the delete then brings it to g + 5, so 15
        // gold came back, along with all 5 planks and 8 wood.
        Program.Run("key Delete");
        Program.Run("wait 1");
        Assert.Equal(5, Shared(ItemType.Plank));
        Assert.Equal(gold + 5, Shared(ItemType.Gold));
        Assert.Equal(wood + 8, Shared(ItemType.Wood));

        // The base is selected and sent Delete like any building, yet it stays and remains the
        // selected entity.
        Building hq = BuildingManager.Instance.buildings.GetList(BuildingType.Base).Single();
        Select(hq);
        Program.Run("key Delete");
        Assert.Single(BuildingManager.Instance.buildings.GetList(BuildingType.Base));
        Assert.Same(hq, Cursor.selectedWorldEntities.SingleSelectedEntity());
    }

    [Fact]
    public void SteamPipesDraggedOnTheSteamLayerOpenTheSidesThatJoinThemToThePlant()
    {
        NewGame();
        Building plant = TestWorld.Place(BuildingType.SteamPowerPlant, 3, 0);
        Building near = TestWorld.Place(BuildingType.Packager, 3, 4);
        Building far = TestWorld.Place(BuildingType.Packager, 6, 2);
        // Eight pipe costs cover the new tiles: five on the first line (z 0 to 4) and three on the
        // second, whose end at (3, 2) already holds a pipe.
        for (int i = 0; i < 8; i++)
            GameManager.Instance.AddToShared(Crafting.GetCachedStructureCost(StructureType.SteamPipe));
        Cursor.AssignPrimaryActionFromObject(StructureType.SteamPipe);
        // G switches the cursor to the steam layer, so the Pipe helper below hovers above
        // logicHeight instead of at ground level.
        Program.Run("key G");
        // on the steam layer the cursor hits its grid plane
        GridPos o = BlockManager.Instance.baseOrigin;
        void Pipe(int dx, int dz) => TestWorld.Hover(new Vector3(o.x + dx, GridPos.logicHeight + 1f, o.z + dz));
        Drag(Pipe, 3, 0, 3, 4);
        // a second line ends on the first: the piece there opens toward it
        Drag(Pipe, 6, 2, 3, 2);

        // The piece at z 0 opens only toward the next piece on its line, the one at z 4 only back
        // toward it, and the joint at z 2 opens along the line and also on side 1, the side the
        // second line (x 6 down to 3) arrives from.
        int[] Sides(int dx, int dz) => ((PipePath)BlockManager.Instance.GetBlock(new GridPos(o.x + dx, GridPos.steamLayer, o.z + dz)).pathStructure).pathDirs;
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0 }, Sides(3, 0));
        Assert.Equal(new[] { 1, 1, 1, 0, 0, 0 }, Sides(3, 2));
        Assert.Equal(new[] { 0, 0, 1, 0, 0, 0 }, Sides(3, 4));
        // After one coal, 5.5 simulated seconds and a frame, both packagers must hold steam, the
        // far one reached through the second line and the joint.
        TestWorld.Give(plant, ItemType.Coal, 1);
        TestWorld.Simulate(5.5f);
        EngineLoop.RunFrame();
        Assert.True(near.progressValueSteam.currentValue > 0f);
        Assert.True(far.progressValueSteam.currentValue > 0f);
    }

    // A Market's panel holds its happiness rows, each with a segment per tier.
    [Fact]
    public void SelectedMarketShowsItsPanel()
    {
        NewGame();
        Building market = TestWorld.Place(BuildingType.Market, 3, 2);
        Select(market);
        Assert.Same(market, Cursor.selectedWorldEntities.SingleSelectedEntity());
        Assert.True(Menu.Instance.selectionPanel.IsShowing(market));
        Assert.Equal(market.Title(), Menu.Instance.selectionPanel.headerText.text);
    }
}
