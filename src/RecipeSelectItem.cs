/*
 * Fills one row of a building's recipe selection list with a label, a cost grid, an optional
 * multi-recipe toggle and an indicator for a natural resource the recipe draws from resources
 * linked to the building. LoadBuildingItem sets the recipe and building that every later call
 * reads, so it must run before UpdateSelectionState, the toggle handler or the hover handler. A
 * toggle change goes to the building first and then to the recipe select panel, which re-syncs
 * every row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using InControl;

//
// Recipe selection items dynamically load themselves into a 
// recipe select panel when a building requests it to be shown.
//
public class RecipeSelectItem : ListItem
{
    //
    // Fields
    //
    public Recipe recipe;

    public ToggleClickDetector toggle;

    public Building building;

    public HoverListener externalResourceHoverListener;

    public GameObject externalResourceIndicator;

    public Image externalResourceItemType;

    public Text externalResourceItemCount;

    //
    // Methods
    //
    public void LoadBuildingItem(Building b, RecipeType recipeType)
	{
        // If the base recipe is missing, the method returns early and leaves recipe, building and
        // the row's visuals as they were.
        var baseRecipe = Crafting.GetRecipe(recipeType);
        if (baseRecipe == null)
        {
            Debug.LogWarning("Could not find base recipe " + recipeType);
            return;
        }

        recipe = baseRecipe;
        building = b;
        // Infinite research shows its next level. If knowledge of the first output item is at
        // level 2, both the label and a fresh Recipe's dynamic input use level 3, so the cost grid
        // shows that level's cost and not the base recipe's.
        if (baseRecipe.isInfiniteResearch)
        {
            var itemType = baseRecipe.cachedOutput[0].itemType;
            var level = Research.LevelOfKnowledge(itemType) + 1;
            buttonText.text = TextDisplay.LabelForLeveledKnowledge(itemType, level);

            var newRecipe = new Recipe(recipeType);
            newRecipe.LoadDynamicInput(Research.CostForLeveledResearch(recipeType, level));
            recipe = newRecipe;
        }
        else
        {
            buttonText.text = TextDisplay.LabelForRecipe(recipe);
        }

        costGrid.clickResponder = this;
        costGrid.LoadBuildingRecipe(recipe, b);

        // The toggle is shown only for buildings that allow several recipes at once, but its
        // handlers are attached in either case.
        toggle.gameObject.SetActive(b.allowMultipleRecipes);
		toggle.toggleChangeDelete += this.OnRecipeToggleChanged;
        toggle.onHoverDelegate += OnHoveredChildElement;

        if (recipe.externallyRequiredResource == NaturalResourceType.None)
        {
            externalResourceIndicator.SetActive(false);
        }
        else
        {
            externalResourceIndicator.SetActive(true);
            externalResourceHoverListener.onHoverDelegate += OnHoveredExternalResource;
            var resourceCount = b.linkedResources.Count(recipe.externallyRequiredResource);
            externalResourceItemCount.text = TextDisplay.CompressedNumber(resourceCount);
            externalResourceItemType.sprite = IconManager.SpriteForNaturalResource(recipe.externallyRequiredResource);

            // When no resource is linked, the row's hidden-state background colour and the
            // resource icon are greyed out, and the count text shows the zero.
            if (resourceCount == 0)
            {
                backgroundAnimator.hideColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                externalResourceItemType.color = new Color(0.6f, 0.6f, 0.6f, 0.6f);
            }
            else
            {
                externalResourceItemType.color = Color.white;
            }
        }
    }

    public void UpdateSelectionState()
    {
        if (recipe != null)
        {
            // The state is read back from the building, so the row reflects the building's
            // assignments and not the last click.
            bool isRecipeAssigned = building.IsRecipeTypeAssigned(recipe.type);
            this.SetSelectionState(isRecipeAssigned);
        }
    }

    public override void SetSelectionState(bool nextState)
    {
        base.SetSelectionState(nextState);
        toggle.SetToggleState(nextState);
    }

    public override void SetDisabledState(bool nextState)
    {
        base.SetDisabledState(nextState);
        // The toggle follows whatever isDisabled holds after the base call, so a disabled row has
        // no visible toggle.
        toggle.SetVisible(!isDisabled);
    }

    public void OnRecipeToggleChanged(bool nextState)
    {
        // The building is updated before the panel is told, so the panel's re-sync of all rows
        // reads the new assignment.
        building.SetActiveRecipe(recipe.type, nextState);

        Menu.Instance.recipeSelectPanel.OnToggledRecipeItem(this);
    }

    public void OnHoveredExternalResource(bool state)
    {
        if (state)
        {
            // The count is read again when the pointer hovers, so the tooltip reflects links that
            // changed after the row was loaded.
            var resourceCount = building.linkedResources.Count(recipe.externallyRequiredResource);
            if (resourceCount == 0)
            {
                Menu.Instance.ShowTooltip(TextDisplay.Text("MessageNoLinkedResources"));
            }
            else
            {
                var text = TextDisplay.FormattedKeyValue("LinkedResourceCount", TextDisplay.LocalizedNumber(resourceCount));
                Menu.Instance.ShowTooltip(text);
            }
        }
        else
        {
            Menu.Instance.HideTooltip();
        }
    }
}
