using System.Collections.Generic;

/// <summary>
/// Looks up recipe templates and what things cost to build, place, plant or remove. Costs are read
/// from Data into caches when a game starts; anything without a cost costs nothing.
/// </summary>
public class Crafting
{
	public static bool AreCostsInitialized;

	static readonly ItemList noCost = new ItemList();
	static Dictionary<object, ItemList> costCache = new Dictionary<object, ItemList>();
	static Dictionary<ItemType, ItemList> removeCostCache = new Dictionary<ItemType, ItemList>();
	static Dictionary<ItemType, List<BuildingType>> providersCache = new Dictionary<ItemType, List<BuildingType>>();

	public static Recipe GetRecipe(RecipeType type)
	{
		Recipe recipe;
		if (Data.Instance != null && Data.Instance.recipes.TryGetValue(type, out recipe)) {
			return recipe;
		}
		return null;
	}

	/// <summary>
	/// Copies the current cost tables. Called whenever a game is created or loaded.
	/// </summary>
	public static void InitializeForGame()
	{
		costCache = new Dictionary<object, ItemList>(Data.Instance.buildCosts);
		removeCostCache = new Dictionary<ItemType, ItemList>(Data.Instance.removeItemCosts);
		providersCache.Clear();
		AreCostsInitialized = true;
	}

	static ItemList CachedCost(object key)
	{
		ItemList cost;
		return costCache.TryGetValue(key, out cost) ? cost : noCost;
	}

	public static ItemList GetCachedBuildingCost(BuildingType t)
	{
		return CachedCost(t);
	}

	public static ItemList GetCachedStructureCost(StructureType t)
	{
		return CachedCost(t);
	}

	public static ItemList GetCachedCursorToolCost(CursorTool t)
	{
		return CachedCost(t);
	}

	public static ItemList GetCachedFarmingCost(FarmingAction t)
	{
		return CachedCost(t);
	}

	/// <summary>
	/// The cost of placing an agent or carrier, including the population it takes.
	/// </summary>
	public static ItemList GetCachedPlaceItemCost(ItemType t)
	{
		return CachedCost(t);
	}

	public static ItemList GetCachedRemoveItemCost(ItemType t)
	{
		ItemList cost;
		return removeCostCache.TryGetValue(t, out cost) ? cost : noCost;
	}

	/// <summary>
	/// Every recipe a building type can run, whether unlocked or not.
	/// </summary>
	public static List<RecipeType> RecipesForBuilding(BuildingType t)
	{
		if (t == BuildingType.School) {
			return Data.Instance.researchRecipes;
		}
		List<RecipeType> list;
		if (!Data.Instance.buildingRecipes.TryGetValue(t, out list)) {
			list = new List<RecipeType>();
			Data.Instance.buildingRecipes[t] = list;
		}
		return list;
	}

	/// <summary>
	/// Building types with a recipe that makes the item.
	/// </summary>
	public static List<BuildingType> BuildingsProviding(ItemType item)
	{
		List<BuildingType> providers;
		if (providersCache.TryGetValue(item, out providers)) {
			return providers;
		}
		providers = new List<BuildingType>();
		foreach (BuildingType b in Data.Instance.buildingTypes) {
			foreach (RecipeType r in Building.PotentialRecipeTypesForBuilding(b)) {
				Recipe recipe = GetRecipe(r);
				if (recipe != null && recipe.cachedOutput.Exists(o => o.itemType == item) && !providers.Contains(b)) {
					providers.Add(b);
				}
			}
		}
		providersCache[item] = providers;
		return providers;
	}
}
