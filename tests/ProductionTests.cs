/*
 * Drives single buildings through their recipes in a new game. Items go straight into a building's
 * inventory, OnInventoryChanged lets the recipe react, and TestWorld.Simulate runs time so the
 * counts and production state can be read after each stretch.
 */
using Xunit;

[Collection("Game")]
public class ProductionTests
{
    [Fact]
    public void MillSawsDeliveredWoodIntoPlanks()
    {
        TestWorld.NewGame();
        Building mill = TestWorld.Place(BuildingType.LumberMill, 3, 0);
        Assert.Equal(RecipeType.SawPlank, mill.currentlyAssignedRecipes[0].type);
        mill.inventory.AddItem(ItemType.Wood, 5);
        mill.OnInventoryChanged(InventoryChangeMode.Add);
        RecipeInstance saw = mill.currentlyAssignedRecipes[0];
        Assert.Equal(ProductionState.Producing, saw.productionState);

        // Four of the five wood become the two planks. The one left cannot start another saw, so
        // the recipe stops as InputStarved.
        TestWorld.Simulate(8f);
        Assert.Equal(2, mill.inventory.Count(ItemType.Plank));
        Assert.Equal(1, mill.inventory.Count(ItemType.Wood));
        Assert.Equal(ProductionState.InputStarved, saw.productionState);
    }

    [Fact]
    public void CoalFuelsByItsValueAndAFullOutputHoldsProductionUntilEmptied()
    {
        TestWorld.NewGame();
        Building workshop = TestWorld.Place(BuildingType.Workshop, -3, 0);
        workshop.SetActiveRecipe(RecipeType.SmeltIronPlate);
        workshop.inventory.AddItem(ItemType.IronOre, 6);
        workshop.inventory.AddItem(ItemType.Coal, 1);
        // Nine plates start in the output, so one more smelt brings it to ten and the recipe holds
        // as OutputFull.
        workshop.inventory.AddItem(ItemType.IronPlate, 9);
        workshop.OnInventoryChanged(InventoryChangeMode.Add);
        RecipeInstance smelt = workshop.currentlyAssignedRecipes[0];
        Assert.Equal(ProductionState.Producing, smelt.productionState);

        TestWorld.Simulate(6.5f);
        Assert.Equal(10, workshop.inventory.Count(ItemType.IronPlate));
        Assert.Equal(ProductionState.OutputFull, smelt.productionState);

        workshop.inventory.RemoveItem(ItemType.IronPlate, 10);
        workshop.OnInventoryChanged(InventoryChangeMode.Remove);
        // Once emptied, it smelts one more plate and then starves with two ore still on hand. The
        // six ore made two plates in all, and the single coal lasted for both.
        TestWorld.Simulate(6.5f);
        Assert.Equal(1, workshop.inventory.Count(ItemType.IronPlate));
        Assert.Equal(2, workshop.inventory.Count(ItemType.IronOre));
        Assert.Equal(ProductionState.InputStarved, smelt.productionState);
    }
}
