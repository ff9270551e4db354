using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress toward the displayed base recipe (the next base level): each input with the amount
/// held in the shared inventory over the amount needed.
/// </summary>
public class BaseLevelPanel : MonoBehaviour
{
    public Text titleText;
    public CostGrid costGrid;

    public void UpdateProgress()
    {
        Recipe recipe = GameManager.Instance.recipeToDisplay;
        if (null == recipe)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        titleText.text = TextDisplay.LabelForRecipe(recipe);
        costGrid.Clear();
        foreach (KeyValuePair<ItemType, int> input in recipe.inputs.items)
        {
            CostIcon icon = costGrid.AddItemCount(new ItemCount(input.Key, input.Value));
            int held = Mathf.Min(GameManager.Instance.sharedInventory.Count(input.Key), input.Value);
            icon.textLabel.text = string.Format("{0}/{1}", held, input.Value);
        }
        costGrid.UpdatePlayerAffordability();
    }
}
