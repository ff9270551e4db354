using System.Collections.Generic;

/// <summary>
/// Research state and rules. A research recipe makes one unit of a knowledge item per run; the
/// units collect in GameManager.researchInventory until MaxCountForResearchType, and then the
/// knowledge is completed in GameManager.researchCompleted. Repeatable knowledge (the 45000 band)
/// instead gains a level each time, kept as its count in researchCompleted.
/// </summary>
public class Research
{
	// Units per level of a repeatable knowledge.
	public const int InfiniteResearchCount = 10;

	static Dictionary<ItemType, RecipeType> recipeForKnowledge;

	static GameManager gm { get { return GameManager.Instance; } }

	public static int LevelOfKnowledge(ItemType knowledge)
	{
		return gm.researchCompleted.Count(knowledge);
	}

	/// <summary>
	/// Repeatable knowledge is never completed; it only gains levels.
	/// </summary>
	public static bool IsCompleted(ItemType knowledge)
	{
		return knowledge != ItemType.None && !Item.IsInfiniteResearch(knowledge) && gm.researchCompleted.Count(knowledge) > 0;
	}

	public static bool IsCompleted(RecipeType researchRecipe)
	{
		return IsCompleted(ResearchResultFromRecipe(researchRecipe));
	}

	/// <summary>
	/// Completes a knowledge, or for repeatable knowledge adds a level and restarts its progress.
	/// Notifications are the caller's part.
	/// </summary>
	public static void SetCompleted(ItemType knowledge)
	{
		if (!Item.IsResearch(knowledge)) {
			return;
		}
		if (Item.IsInfiniteResearch(knowledge)) {
			gm.researchCompleted.AddItem(knowledge, 1);
			gm.researchInventory.RemoveAll(knowledge);
		}
		else if (!gm.researchCompleted.Contains(knowledge)) {
			gm.researchCompleted.AddItem(knowledge, 1);
		}
	}

	public static void SetCompleted(RecipeType researchRecipe)
	{
		SetCompleted(ResearchResultFromRecipe(researchRecipe));
	}

	/// <summary>
	/// Adds the missing units the way a School would, so completion runs its usual course.
	/// </summary>
	public static void DebugSetCompleted(ItemType knowledge)
	{
		int missing = MaxCountForResearchType(knowledge) - gm.researchInventory.Count(knowledge);
		if (missing > 0) {
			gm.ModifyPlayerResource(0u, knowledge, missing);
		}
		else {
			SetCompleted(knowledge);
			gm.OnCompletedResearch(knowledge, LevelOfKnowledge(knowledge));
		}
	}

	public static int MaxCountForResearchType(ItemType knowledge)
	{
		if (Item.IsInfiniteResearch(knowledge)) {
			return InfiniteResearchCount;
		}
		int count;
		if (Data.Instance.researchCounts.TryGetValue(knowledge, out count)) {
			return count;
		}
		return InfiniteResearchCount;
	}

	/// <summary>
	/// The knowledge item a research recipe makes, or None for any other recipe.
	/// </summary>
	public static ItemType ResearchResultFromRecipe(RecipeType researchRecipe)
	{
		Recipe recipe = Crafting.GetRecipe(researchRecipe);
		if (recipe == null) {
			return ItemType.None;
		}
		foreach (ItemCount output in recipe.cachedOutput) {
			if (Item.IsResearch(output.itemType)) {
				return output.itemType;
			}
		}
		return ItemType.None;
	}

	public static RecipeType ResearchTypeForKnowledgeItem(ItemType knowledge)
	{
		if (recipeForKnowledge == null) {
			recipeForKnowledge = new Dictionary<ItemType, RecipeType>(new ItemEqualityComparer());
			foreach (RecipeType r in ResearchRecipes()) {
				ItemType result = ResearchResultFromRecipe(r);
				if (!recipeForKnowledge.ContainsKey(result)) {
					recipeForKnowledge[result] = r;
				}
			}
		}
		RecipeType found;
		return recipeForKnowledge.TryGetValue(knowledge, out found) ? found : RecipeType.None;
	}

	public static List<RecipeType> ResearchRecipes()
	{
		return Data.Instance.researchRecipes;
	}

	public static bool IsRecipeUnlocked(RecipeType recipeType)
	{
		Recipe recipe = Crafting.GetRecipe(recipeType);
		if (recipe == null || !recipe.enabled) {
			return false;
		}
		if (gm.creativeMode || gm.ignoreResearchRequirements || DebugCommands.everythingUnlocked) {
			return true;
		}
		foreach (Requirement r in recipe.requirements) {
			if (!r.IsMet()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The inputs of one unit of a repeatable research at the given level: the base cost times the
	/// level.
	/// </summary>
	public static ItemList CostForLeveledResearch(RecipeType researchRecipe, int level)
	{
		ItemList cost = new ItemList();
		Recipe recipe = Crafting.GetRecipe(researchRecipe);
		if (recipe != null) {
			foreach (KeyValuePair<ItemType, int> pair in recipe.inputs.items) {
				cost.AddItem(pair.Key, pair.Value * System.Math.Max(1, level));
			}
		}
		return cost;
	}

	/// <summary>
	/// Power and booster bars show once the knowledge that brings them is done, or while they hold
	/// a charge.
	/// </summary>
	public static bool IsProgressValueVisible(ProgressValue value)
	{
		if (value.currentValue > 0f || gm.creativeMode || gm.ignoreResearchRequirements) {
			return true;
		}
		ItemType knowledge = ItemType.None;
		switch (value.progressType) {
			case ItemType.UtilityManaPower: knowledge = ItemType.KnowledgeManaPower; break;
			case ItemType.UtilityElementalFirePower: knowledge = ItemType.KnowledgeFireMastery; break;
			case ItemType.UtilityElementalWaterPower: knowledge = ItemType.KnowledgeWaterMastery; break;
			case ItemType.UtilityElementalEarthPower: knowledge = ItemType.KnowledgeEarthMastery; break;
			case ItemType.UtilityElementalAirPower: knowledge = ItemType.KnowledgeAirMastery; break;
			case ItemType.UtilityElementalFireBoost: knowledge = ItemType.KnowledgeFirePurification; break;
			case ItemType.UtilityElementalWaterBoost: knowledge = ItemType.KnowledgeWaterPurification; break;
			case ItemType.UtilityElementalEarthBoost: knowledge = ItemType.KnowledgeEarthPurification; break;
			case ItemType.UtilityElementalAirBoost: knowledge = ItemType.KnowledgeAirPurification; break;
		}
		return knowledge == ItemType.None || IsCompleted(knowledge);
	}

	public static List<Requirement> RequirementsForBuilding(BuildingType t)
	{
		return Data.RequirementsFor(t);
	}

	public static List<Requirement> RequirementsForStructure(StructureType t)
	{
		return Data.RequirementsFor(t);
	}

	public static List<Requirement> RequirementsForItemCreation(ItemType t)
	{
		return Data.RequirementsFor(t);
	}

	/// <summary>
	/// An action without its own requirements takes those of the structure its plant grows on.
	/// </summary>
	public static List<Requirement> RequirementsForItemFarming(FarmingAction action)
	{
		List<Requirement> list = Data.RequirementsFor(action);
		StructureType plant = Item.RequiredPlantStructure(action);
		if (list.Count == 0 && plant != StructureType.None) {
			return Data.RequirementsFor(plant);
		}
		return list;
	}
}
