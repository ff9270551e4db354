/*
 * A button that offers the next upgrade for a building. It starts from the base recipe for the
 * recipe type, then uses the building's current level in the upgrade series to pick the input cost
 * for that level. The cost grid and the button's disabled state are checked again every frame in
 * Update.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UpgradeButton : ListItem  {

	[System.NonSerialized] public Recipe recipe;
	[System.NonSerialized] public Building building;

	public void Update() {
		UpdateAffordability();
	}

	public void LoadBuildingItem(Building b, RecipeType recipeType) {

		Recipe baseRecipe = Crafting.GetRecipe(recipeType);
		// Returning here leaves the recipe and building from any earlier load in place.
		if (baseRecipe == null) {
			Debug.LogWarning("Could not find base recipe " + recipeType);
			return;
		}
		recipe = baseRecipe;
		
		List<ItemList> upgradeSeries;
		if (Data.Instance.upgradeLevels.TryGetValue(recipeType, out upgradeSeries)) {
			int currentLevel = b.LevelOfUpgrade(recipeType);
			// A series with 3 entries and level 0 uses entry 0; at level 3 the loop is past the
			// series, so the base recipe is kept.
			if (currentLevel < upgradeSeries.Count) {
				Recipe r = new Recipe(recipeType);
				r.LoadDynamicInput(upgradeSeries[currentLevel]);
				recipe = r;
			}
		}
		building = b;
		buttonText.text = TextDisplay.LabelForRecipe(recipe);
		costGrid.clickResponder = this;
		costGrid.LoadBuildingRecipe(recipe, (BehaviorTarget)b);
		UpdateAffordability();
	}

	public void UpdateAffordability() {
		if (recipe != null) {
			costGrid.UpdateAffordability((BehaviorTarget)building);
			// Only manually triggered recipes are disabled when they cannot be afforded; others
			// only update the cost grid.
			if (recipe.isManuallyTriggered) {
				SetDisabledState(!CanAffordRecipe());
			}
		}
	}

	private bool CanAffordRecipe() {
		return GameManager.CanAfford(recipe, building) == CraftResult.Valid;
	}
}
