/*
 * Rebuilds the item grid from scratch each time the panel is shown, and on the next frame after
 * other code sets isStale. Only item types with a count above zero get a cell, so used-up items
 * drop out of the grid.
 */
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Grid of every item in the shared inventory with its count.
/// </summary>
public class PlayerInventoryPanel : MenuPanel
{
    public LayoutGroup itemGrid;
    /// <summary>
    /// Other code sets this to ask for one rebuild. UpdateDisplay clears it first, so repeated
    /// requests within a frame cost a single rebuild.
    /// </summary>
    public bool isStale;

    public override void Show()
    {
        base.Show();
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        isStale = false;
        Menu.ClearGrid(itemGrid);
        foreach (KeyValuePair<ItemType, int> kvp in GameManager.Instance.sharedInventory.items)
        {
            if (kvp.Value > 0)
            {
                Menu.AddPlayerInventoryGridItem(itemGrid).LoadItem(kvp.Key, kvp.Value);
            }
        }
    }

    void Update()
    {
        if (isStale)
        {
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Pressing the inventory action again while this panel is up closes it.
    /// </summary>
    public override void CheckModalHotkeys()
    {
        if (CustomCursor.Instance.userInput.gameActionSet.InventoryMenu.WasPressed)
        {
            Hide();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
