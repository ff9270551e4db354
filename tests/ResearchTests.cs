/*
 * Runs research in a new game, both through a School turning paper into knowledge over simulated
 * time and by adding knowledge directly with ModifyPlayerResource, then reads completion, levels
 * and what each unlocks.
 */
using Xunit;

[Collection("Game")]
public class ResearchTests
{
    [Fact]
    public void SchoolResearchCompletesAndUnlocksWhatItOpens()
    {
        GameManager gm = TestWorld.NewGame();
        Building school = TestWorld.Place(BuildingType.School, 3, 0);
        Assert.Contains(RecipeType.ResearchFarming, school.AvailableRecipeTypes());
        Assert.DoesNotContain(RecipeType.ResearchPasture, school.AvailableRecipeTypes());
        school.SetActiveRecipe(RecipeType.ResearchFarming, true);
        school.inventory.AddItem(ItemType.Paper, 10);
        school.OnInventoryChanged(InventoryChangeMode.Add);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetBuildingAvailability(BuildingType.Farm));

        // After 95 seconds the research has nine knowledge, one short of the ten it needs. The
        // next ten seconds bring the tenth and finish it.
        TestWorld.Simulate(95f);
        Assert.Equal(9, gm.researchInventory.Count(ItemType.KnowledgeFarming));
        Assert.False(Research.IsCompleted(ItemType.KnowledgeFarming));

        TestWorld.Simulate(10f);
        Assert.True(Research.IsCompleted(ItemType.KnowledgeFarming));
        // Completing Farming moves the Farm from LockedByRequirements to Available and adds the
        // Pasture research to the School's list.
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetBuildingAvailability(BuildingType.Farm));
        Assert.Contains(RecipeType.ResearchPasture, school.AvailableRecipeTypes());
        // the finished research stops and takes no more paper
        Assert.False(school.IsRecipeTypeAssigned(RecipeType.ResearchFarming));
        school.inventory.AddItem(ItemType.Paper, 2);
        school.OnInventoryChanged(InventoryChangeMode.Add);
        TestWorld.Simulate(10f);
        // Both new paper stay in the school, counted under the school-knowledge filter, since no
        // recipe is left to use them.
        Assert.Equal(2, school.inventory.CountFilter(ItemType.FilterSchoolKnowledge));
    }

    [Fact]
    public void KnowledgePastItsCountIsDroppedAndRepeatableKnowledgeGainsLevels()
    {
        GameManager gm = TestWorld.NewGame();
        // Fifteen Woodwork completes the research, but only ten are kept. Three more added
        // afterwards are dropped, so the count stays at ten.
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeWoodwork, 15);
        Assert.True(Research.IsCompleted(ItemType.KnowledgeWoodwork));
        Assert.Equal(10, gm.researchInventory.Count(ItemType.KnowledgeWoodwork));
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeWoodwork, 3);
        Assert.Equal(10, gm.researchInventory.Count(ItemType.KnowledgeWoodwork));

        // Repeatable knowledge turns into levels instead. Twenty-five Global Speed give level one
        // and leave none in the inventory, the research is not marked completed, and ten more
        // reach level two.
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeGlobalSpeed, 25);
        Assert.Equal(1, Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed));
        Assert.False(Research.IsCompleted(ItemType.KnowledgeGlobalSpeed));
        Assert.Equal(0, gm.researchInventory.Count(ItemType.KnowledgeGlobalSpeed));
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeGlobalSpeed, 10);
        Assert.Equal(2, Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed));
        // Level two costs twice what level one does in school knowledge.
        Assert.Equal(2 * Research.CostForLeveledResearch(RecipeType.ResearchInfiniteGlobalSpeed, 1).Count(ItemType.FilterSchoolKnowledge),
            Research.CostForLeveledResearch(RecipeType.ResearchInfiniteGlobalSpeed, 2).Count(ItemType.FilterSchoolKnowledge));

        // a level of belt speed makes the belts themselves run faster, not only their look
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeBeltSpeed, 25);
        Assert.Equal(1, Research.LevelOfKnowledge(ItemType.KnowledgeBeltSpeed));
        Assert.Equal(Data.ConveyorBeltMetalSpeed * (1 + Data.BeltMoveSpeedBonus), AutoMover.MetalBeltSpeed, 4);
    }
}
