/*
 * Fills a modal research screen with three groups. Unlocked research that is still pending appears
 * as list items with counters, completed research as icons, and locked research as icons. Show
 * clears all three groups and rebuilds them before calling the base Show. Refresh reloads only the
 * pending list items already created, because listItems holds just those, so the completed and
 * locked icons stay as they are.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InControl;

//
// A modal panel where the player selects research to display
//
public class ResearchPanel : MenuPanel
{
    public Text completedResearchHeader;
    public Text lockedResearchHeader;
    public LayoutGroup pendingResearchGroup;
    public LayoutGroup completedResearchGroup;
    public LayoutGroup lockedResearchGroup;
    public GameObject researchListItemPrefab;
    public GameObject completedResearchIconPrefab;
    
    /// <summary>
    /// This list is kept out of serialization and created in Awake. It tracks only the pending
    /// research items.
    /// </summary>
    [NonSerialized]
    public List<ResearchListItem> listItems;
    
    public void Awake()
    {
        listItems = new List<ResearchListItem>();
    }

    public override void Show()
    {
        // The groups are cleared before rebuilding so that repeated calls to Show do not duplicate
        // entries.
        Menu.ClearGrid(pendingResearchGroup);
        Menu.ClearGrid(lockedResearchGroup);
        Menu.ClearGrid(completedResearchGroup);
        DisplayResearchList();
        
        base.Show();
    }
    
    public void DisplayResearchList()
    {
        gameObject.SetActive(true);
        // The tracking list is emptied to match the cleared pending group.
        listItems.Clear();

        foreach (RecipeType researchRecipe in Research.ResearchRecipes())
        {
            // Research that is not enabled gets no entry in any group.
            if (!Data.IsResearchEnabled(researchRecipe)) continue;
            TryDisplayResearch(researchRecipe);
        }

        SelectActiveResearch();
    }

    public void Refresh()
    {
        foreach (ResearchListItem item in listItems)
        {
            item.Refresh();
        }

        SelectActiveResearch();
    }
    
    /// <summary>
    /// An unlocked, completed recipe becomes an icon in the completed group, and an unlocked,
    /// unfinished one becomes a list item. A locked recipe becomes an icon in the locked group,
    /// built from the same icon prefab.
    /// </summary>
    private void TryDisplayResearch(RecipeType researchRecipe)
    {
        if (Research.IsRecipeUnlocked(researchRecipe))
        {
            if (Research.IsCompleted(researchRecipe))
            {
                var icon = Instantiate(completedResearchIconPrefab, completedResearchGroup.transform);
                var itemIcon = icon.GetComponent<ResearchItemIcon>();
                itemIcon.LoadItem(Research.ResearchResultFromRecipe(researchRecipe));
            }
            else
            {
                GameObject recipeObj = Instantiate(researchListItemPrefab);
                recipeObj.transform.SetParent(pendingResearchGroup.transform);
                // SetParent keeps the world transform by default, so the scale is reset to one to
                // fit the layout group.
                recipeObj.transform.localScale = Vector3.one;
                ResearchListItem listItem = recipeObj.GetComponent<ResearchListItem>();
                listItem.LoadResearch(researchRecipe);
                listItems.Add(listItem);
            }
        }
        else
        {
            var icon = Instantiate(completedResearchIconPrefab, lockedResearchGroup.transform);
            var itemIcon = icon.GetComponent<ResearchItemIcon>();
            itemIcon.LoadItem(Research.ResearchResultFromRecipe(researchRecipe));
        }
    }

    public void OnSelectedResearch(RecipeType selectedResearch)
    {
    }

    private void SelectActiveResearch()
    {
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }

    public override void CheckModalHotkeys()
    {
        if (CustomCursor.Instance.userInput.gameActionSet.ResearchMenu.WasPressed)
        {
            this.Hide();
        }
    }
}
