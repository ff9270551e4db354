/*
 * Shows the action buttons of the selected world entity; only buildings get any. ShowTarget stores
 * the target, shows the panel and rebuilds the grid. Redraw clears the grid, then adds one craft
 * row per assigned recipe and one upgrade button per available recipe of the Upgrade category.
 * Callers refresh it directly through RedrawIfDisplaying or Refresh, or set isStale so Update
 * rebuilds it on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The selected building's actions: a row per active recipe with its progress, a button per
/// upgrade, and the button that opens recipe selection.
/// </summary>
public class ActionButtonPanel : MenuPanel
{
    public LayoutGroup buttonGrid;
    public GameObject craftButtonPrefab;
    public GameObject upgradeButtonPrefab;
    public GameObject recipeSelectButton;

    /// <summary>
    /// Deferred redraw flag: Update redraws while it is set and Redraw clears it, so several
    /// requests in one frame cost one rebuild.
    /// </summary>
    public bool isStale;

    [System.NonSerialized]
    public WorldEntity displayedTarget;

    public void ShowTarget(WorldEntity target)
    {
        displayedTarget = target;
        Show();
        Redraw();
    }

    public void Redraw()
    {
        isStale = false;
        Menu.ClearGrid(buttonGrid);
        Building b = displayedTarget as Building;
        // Any non-building target leaves an empty grid with the recipe-select button hidden.
        recipeSelectButton.SetActive(null != b);
        if (null == b)
        {
            return;
        }
        foreach (RecipeInstance ri in b.currentlyAssignedRecipes)
        {
            AddButton<CraftButton>(craftButtonPrefab).LoadBuildingItem(b, ri);
        }
        foreach (RecipeType rt in b.AvailableRecipeTypes())
        {
            Recipe r = Crafting.GetRecipe(rt);
            // Recipe types with no recipe are skipped, as are those of any category other than
            // Upgrade.
            if (null != r && r.category == RecipeCategory.Upgrade)
            {
                UpgradeButton ub = AddButton<UpgradeButton>(upgradeButtonPrefab);
                ub.LoadBuildingItem(b, rt);
                ub.onSelectedDelegate += OnSelectedUpgrade;
            }
        }
    }

    T AddButton<T>(GameObject prefab) where T : Component
    {
        GameObject go = Instantiate(prefab, buttonGrid.transform);
        go.transform.localScale = Vector3.one;
        go.SetActive(true);
        return go.GetComponent<T>();
    }

    /// <summary>
    /// Redraws only when this panel is visible and already shows this very building.
    /// </summary>
    public void RedrawIfDisplaying(Building b)
    {
        if (IsVisible() && displayedTarget == b)
        {
            Redraw();
        }
    }

    public void Refresh()
    {
        if (IsVisible())
        {
            Redraw();
        }
    }

    void Update()
    {
        if (isStale)
        {
            Redraw();
        }
    }

    /// <summary>
    /// True only while the panel is visible, shows a building, and one of that building's assigned
    /// recipes is of the Research category.
    /// </summary>
    public bool IsShowingResearch()
    {
        Building b = displayedTarget as Building;
        if (!IsVisible() || null == b)
        {
            return false;
        }
        foreach (RecipeInstance ri in b.currentlyAssignedRecipes)
        {
            if (ri.recipeTemplate.category == RecipeCategory.Research)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Buys the upgrade from the shared inventory, as the upgrade hotkey does.
    /// </summary>
    void OnSelectedUpgrade(InteractiveMenuElement element)
    {
        UpgradeButton ub = (UpgradeButton)element;
        RecipeType rt = ub.recipe.type;
        List<ItemList> levelCosts;
        // An upgrade at its last level is ignored without a message; with 3 level costs, level 3
        // returns here. Types with no upgradeLevels entry have no cap here.
        if (Data.Instance.upgradeLevels.TryGetValue(rt, out levelCosts) && ub.building.LevelOfUpgrade(rt) >= levelCosts.Count)
        {
            return;
        }
        if (!GameManager.CanPlayerAfford(ub.recipe.inputs))
        {
            Menu.ShowTimedMessage(TextDisplay.Text("InvalidReasonCanNotAfford"));
            return;
        }
        // Payment comes before OnCrafted applies the upgrade, and isStale makes the buttons show
        // the new level on the next frame.
        GameManager.Instance.SubtractFromShared(ub.recipe.inputs);
        ub.building.OnCrafted(RecipeInstance.Create(Crafting.GetRecipe(rt)));
        isStale = true;
        Menu.Instance.TestSelectionPanel();
    }

    public void OnRecipeSelectPressed()
    {
        Building b = displayedTarget as Building;
        if (null != b)
        {
            Menu.Instance.recipeSelectPanel.ShowBuilding(b);
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.BackgroundOverlay;
    }
}
