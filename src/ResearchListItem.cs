/*
 * Displays one unfinished research entry with its label, the count of collected research items
 * against the required maximum, an icon and a progress bar. Refresh reloads everything from the
 * stored recipe type, and a click passes that type to the research panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ResearchListItem : ListItem
{
    public Text counter;
    public Slider progressSlider;

    public RecipeType loadedResearch;
    
    public void LoadResearch(RecipeType researchRecipe)
    {
        loadedResearch = researchRecipe;
        ItemType researchItem = Research.ResearchResultFromRecipe(researchRecipe);

        // setup button label
        buttonText.text = TextDisplay.LabelForRecipeType(researchRecipe);

        // setup counter text
        int currentCount = GameManager.Instance.researchInventory.Count(researchItem);
        int max = Research.MaxCountForResearchType(researchItem);
        // Clamping keeps the counter and slider within 0..max. With 12 items collected against a
        // max of 10, the counter reads complete and the slider sits at 10/10 = 1.
        currentCount = Mathf.Clamp(currentCount, 0, max);
        
		// Once the clamped count reaches the maximum, the counter shows the completion text
		// instead of the fraction.
		if (currentCount >= max)
        {
            counter.text = TextDisplay.Text("ResearchComplete");
        }
        else
        {
            counter.text = currentCount + " / " + max;
        }

        // setup icon
        iconImage.sprite = IconManager.SpriteForItem(
            Research.ResearchResultFromRecipe(researchRecipe));
        
        // setup progress slider
        progressSlider.value = (float)currentCount / (float)max;
    }

    public void Refresh()
    {
        LoadResearch(loadedResearch);
    }

    public override void OnClick()
    {
        Menu.Instance.researchPanel.OnSelectedResearch(loadedResearch);
    }
}
