/*
 * Builds and runs the recipe selection list for one building. ShowBuilding clears the previous
 * rows and sorts the building's potential recipes into available, locked and completed lists by
 * category. It then adds an optional auto-manage checkbox, plus a divider and rows for each list
 * that has entries, shows the panel and syncs every row with the building. Row clicks, row toggles
 * and the auto-manage checkbox all write to displayedBuilding, turn auto-management off or on,
 * re-sync the rows, reassess the building's production states and redraw the action button panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InControl;

//
// A standard menu document where the player can optionally
// select and order items to be crafted.
//
public class RecipeSelectPanel : MenuListPanel
{
    //
    // Fields
    //
    List<RecipeType> availableRecipes = new List<RecipeType>();

    List<RecipeType> lockedRecipes = new List<RecipeType>();

    List<RecipeType> completedRecipes = new List<RecipeType>();

    /// <summary>
    /// ShowBuilding sets this, and every handler reads it. UpdateButtonSelection and OnSelectedItem
    /// check it for null, while the toggle handlers expect ShowBuilding to have run first.
    /// </summary>
    private Building displayedBuilding;

    public GameObject checkboxItemPrefab;
	
	public GameObject dividerPrefab;
	
    /// <summary>
    /// This is null when the displayed building does not allow auto-management.
    /// UpdateButtonSelection finds it among the list items by reference.
    /// </summary>
    private CheckboxListItem autoManageCheckboxItem;

    //
    // Methods
    //
    public void ShowBuilding(Building b)
    {
        displayedBuilding = b;
        if (listItems != null)
		{
			ClearListItems();
		}
        // It is reset here so that a checkbox from a previously shown building is never matched in
        // UpdateButtonSelection.
        autoManageCheckboxItem = null;

        // get our list of crafting recipes
        if (availableRecipes == null)
        {
            // The lists are cleared rather than replaced. These branches recreate a list only if
            // it has been set to null.
            availableRecipes = new List<RecipeType>();
        }
        else
        {
            availableRecipes.Clear();
        }

        if (lockedRecipes == null)
        {
            lockedRecipes = new List<RecipeType>();
        }
        else
        {
            lockedRecipes.Clear();
        }

        if (completedRecipes == null)
        {
            completedRecipes = new List<RecipeType>();
        }
        else
        {
            completedRecipes.Clear();
        }

        // If the building allows it, add an "Auto-Manage Recipes" checkbox to the top of the panel.
        if (b.allowAutoManageRecipes)
        {
            autoManageCheckboxItem = (CheckboxListItem)GetListItem(checkboxItemPrefab);
            autoManageCheckboxItem.SetSelectionState(b.isAutoManagingRecipes);
            autoManageCheckboxItem.toggle.toggleChangeDelete += OnAutoManageToggleChanged;
            autoManageCheckboxItem.buttonText.text = TextDisplay.Text("AutoManageRecipes");
        }

        // The passes run in this order, so each list holds research first, then utility, then
        // default items. Each pass walks the building's full potential recipe list.
        LoadAvailableRecipesFromCategory(RecipeCategory.Research);
        LoadAvailableRecipesFromCategory(RecipeCategory.Utility);
        LoadAvailableRecipesFromCategory(RecipeCategory.DefaultItem);

        // A section and its divider are added only when its list has entries, in the order
        // available, locked, completed.
        if (availableRecipes.Count > 0)
		{
			var divider = (SpacerLabel)GetListItem(dividerPrefab);
			divider.textLabel.text = TextDisplay.Text("MenuAvailableRecipes");
            foreach (var availableRecipe in availableRecipes)
            {
                var recipeItem = (RecipeSelectItem)GetListItem();
                recipeItem.LoadBuildingItem(displayedBuilding, availableRecipe);
            }
		}

        if (lockedRecipes.Count > 0)
        {
            var divider = (SpacerLabel)GetListItem(dividerPrefab);
            divider.textLabel.text = TextDisplay.Text("MenuLockedRecipes");
            foreach (var lockedRecipe in lockedRecipes)
            {
                var recipeItem = (RecipeSelectItem)GetListItem();
                recipeItem.LoadBuildingItem(displayedBuilding, lockedRecipe);
                // Locked rows are loaded like available ones, so they still show a label and cost.
                // They are then disabled and given a locked icon that carries the recipe type.
                recipeItem.SetDisabledState(true);
                var icon = Instantiate(Menu.Instance.lockedIconPrefab, recipeItem.transform);
                icon.GetComponent<LockedIcon>().loadedObject = lockedRecipe;
            }
        }

        if (completedRecipes.Count > 0)
        {
            var divider = (SpacerLabel)GetListItem(dividerPrefab);
            divider.textLabel.text = TextDisplay.Text("MenuCompletedResearch");
            foreach (var lockedRecipe in completedRecipes)
            {
                var recipeItem = (RecipeSelectItem)GetListItem();
                recipeItem.LoadBuildingItem(displayedBuilding, lockedRecipe);
                // Completed research rows are disabled but get no locked icon.
                recipeItem.SetDisabledState(true);
            }
        }

        // The rows are synced after Show, so their selection state matches the building's current
        // assignments.
        Show();

        UpdateButtonSelection();
    }

    private void UpdateButtonSelection()
    {
        if ((listItems != null) && (displayedBuilding != null))
        {
            foreach (var item in listItems)
            {
                if (item is RecipeSelectItem)
                {
                    ((RecipeSelectItem)item).UpdateSelectionState();
                } else if (item == autoManageCheckboxItem)
                {
                    // The checkbox row is not a RecipeSelectItem, so it is matched by reference
                    // and set from the building's flag.
                    autoManageCheckboxItem.SetSelectionState(displayedBuilding.isAutoManagingRecipes);
                }
            }
        }
    }

    public void OnAutoManageToggleChanged(bool nextValue)
    {
        // Turning auto-management off only stores the flag. Turning it on also applies the
        // building's default recipes and refreshes the rows, the production states and the action
        // buttons.
        displayedBuilding.isAutoManagingRecipes = nextValue;
        if (nextValue)
        {
            displayedBuilding.SelectDefaultRecipes();
            UpdateButtonSelection();
            displayedBuilding.AssessAllRecipeProductionStates();
            Menu.Instance.actionButtonPanel.Redraw();
        }
    }

    private void LoadAvailableRecipesFromCategory(RecipeCategory category)
    {
        var availableRecipeTypes = displayedBuilding.AvailableRecipeTypes();
        var recipeList = Building.PotentialRecipeTypesForBuilding(displayedBuilding.type);
        // Any recipe in this category that the building reports as available is listed as
        // available, whether or not it is enabled. A recipe that is neither available nor enabled
        // never appears.
        foreach (var potentialRecipeType in recipeList)
        {
            var testRecipe = Crafting.GetRecipe(potentialRecipeType);
            if (testRecipe.category == category)
            {
                if (availableRecipeTypes.Contains(potentialRecipeType))
                {
                    availableRecipes.Add(potentialRecipeType);
                }
                else if (testRecipe.enabled)
                {
                    // For research that is enabled but not available, completed research goes to
                    // completedRecipes. Unfinished infinite research, or research with
                    // hideWhenLocked, is left out, and any other unfinished research is listed as
                    // locked.
                    if (testRecipe.category == RecipeCategory.Research)
                    {
                        if (Research.IsCompleted(potentialRecipeType))
                        {
                            completedRecipes.Add(potentialRecipeType);
                        }
                        else if (!testRecipe.isInfiniteResearch && !testRecipe.hideWhenLocked)
                        {
                            lockedRecipes.Add(potentialRecipeType);
                        }
                    }
                    else
                    {
                        lockedRecipes.Add(potentialRecipeType);
                    }
                }
            }
        }
    }

    public override void CheckModalHotkeys()
    {
        // Pressing the recipe select menu action while this overlay is open closes it.
        if (CustomCursor.Instance.userInput.gameActionSet.RecipeSelectMenu.WasPressed)
        {
            this.Hide();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }

    public void OnToggledRecipeItem(RecipeSelectItem recipeSelectItem)
    {
        // A manual toggle clears auto-management before the rows are re-synced, so the checkbox
        // row shows as unchecked.
        displayedBuilding.isAutoManagingRecipes = false;
        UpdateButtonSelection();
        displayedBuilding.AssessAllRecipeProductionStates();
        Menu.Instance.actionButtonPanel.Redraw();
    }

    public override void OnSelectedItem(ListButton selectedItem)
    {
        // Clicks on the checkbox or on dividers are ignored here, and so is any click when no
        // building is displayed.
        if (!(selectedItem is RecipeSelectItem) || null == displayedBuilding) return;
        
        displayedBuilding.isAutoManagingRecipes = false;

        RecipeSelectItem item = (RecipeSelectItem)selectedItem;
        // Shift is honoured only on buildings that allow auto-management. A shift-click flips only
        // this recipe's assignment and refreshes only this row.
        if (CustomCursor.Instance.userInput.isShiftButtonDown && displayedBuilding.allowAutoManageRecipes)
        {
            // shift toggles active/inactive for multiple recipes
            bool isRecipeAssigned = displayedBuilding.IsRecipeTypeAssigned(item.recipe.type);
            displayedBuilding.SetActiveRecipe(item.recipe.type, !isRecipeAssigned);
            item.UpdateSelectionState();
        }
        else
        {
            // all other clicks select the pressed recipe
            displayedBuilding.SetActiveRecipe(item.recipe.type);
            // Every row is re-synced because each row reads its assignment back from the building
            // after the single-recipe selection.
            UpdateButtonSelection();
        }

        // Both click paths end by reassessing production states and redrawing the action buttons,
        // so those reflect the new assignment.
        displayedBuilding.AssessAllRecipeProductionStates();
        Menu.Instance.actionButtonPanel.Redraw();
    }
}
