/*
 * The inventory bar keeps one label icon per hotbar item and refreshes each with its
 * shared-inventory count. It shows the base section or the star count, never both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The inventory bar: the shared stock of the items on the inventory hotbar, and either the base
/// section or, once stars are earned, the star count.
/// </summary>
public class InventoryPanel : MenuPanel
{
    public const int InventoryHotbarSize = 13;

    public CostGrid hotbarGrid;
    public GameObject baseSection;
    public GameObject starSection;
    public Text starCountText;

    public bool isStale;
    public bool isShowingStarsInsteadOfBase;

    readonly List<CostIcon> hotbarIcons = new List<CostIcon>();

    public override void Show()
    {
        base.Show();
        UpdateDisplay();
    }

    /// <summary>
    /// This appends without clearing, so UpdateDisplay clears the icons before calling it.
    /// </summary>
    public void LoadHotbarIcons()
    {
        foreach (ItemType t in GameManager.Instance.inventoryHotbarItems)
        {
            CostIcon icon = hotbarGrid.AddIcon();
            icon.LoadItem(t);
            hotbarIcons.Add(icon);
        }
    }

    public void ClearHotbarIcons()
    {
        hotbarGrid.Clear();
        hotbarIcons.Clear();
    }

    public void UpdateDisplay()
    {
        isStale = false;
        GameManager gm = GameManager.Instance;
        // Icons are rebuilt only when their number differs from the hotbar's length; otherwise the
        // existing icons are relabelled.
        if (hotbarIcons.Count != gm.inventoryHotbarItems.Count)
        {
            ClearHotbarIcons();
            LoadHotbarIcons();
        }
        foreach (CostIcon icon in hotbarIcons)
        {
            // A None entry gets an empty label; any other shows its shared count in compressed
            // form.
            icon.textLabel.text = icon.loadedItem == ItemType.None ? string.Empty : TextDisplay.CompressedNumber(gm.sharedInventory.Count(icon.loadedItem));
        }
        baseSection.SetActive(!isShowingStarsInsteadOfBase);
        starSection.SetActive(isShowingStarsInsteadOfBase);
        if (isShowingStarsInsteadOfBase)
        {
            // Stars are counted in the research inventory, not the shared one.
            starCountText.text = TextDisplay.CompressedNumber(gm.researchInventory.Count(ItemType.Star));
        }
    }
}
