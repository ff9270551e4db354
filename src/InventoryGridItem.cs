/*
 * Each row displays either one slot or one source's growth. The two loaders set one of the display
 * fields, clear the other and call Refresh. Refresh draws whichever field is set, and ShowItem
 * sets the icon and label.
 */
using UnityEngine.UI;

/// <summary>
/// Selection panel row for one inventory slot or for the growth of an item source: icon, label,
/// count and a fill bar. Clicking a slot row opens the slot's detail panel.
/// </summary>
public class InventoryGridItem : GridItem
{
    public Text countText;
    public Slider progressSlider;

    [System.NonSerialized] public Building parentBuilding;
    [System.NonSerialized] public ItemSlot displayedSlot;
    [System.NonSerialized] public ItemSource displayedSource;

    public void LoadItemSlot(ItemSlot s)
    {
        displayedSlot = s;
        displayedSource = null;
        Refresh();
    }

    public void LoadGrowthProgress(ItemSource s)
    {
        displayedSource = s;
        displayedSlot = null;
        Refresh();
    }

    public override void Refresh()
    {
        if (null != displayedSlot)
        {
            // An empty slot shows the item it is designated for, and a slot with neither shows the
            // Empty label without an icon.
            ItemType t = displayedSlot.filledItemType != ItemType.None ? displayedSlot.filledItemType : displayedSlot.designatedItemType;
            ShowItem(t);
            // The count is shown against the raw capacity, such as 3/10.
            countText.text = string.Format("{0}/{1}", displayedSlot.itemCount, displayedSlot.rawCapacity);
            progressSlider.value = displayedSlot.FillPercent();
        }
        else if (null != displayedSource)
        {
            ShowItem(displayedSource.item);
            // Progress is clamped to 0..1, so a grown source reads 100% with a full bar.
            float p = UnityEngine.Mathf.Clamp01(displayedSource.growProgress);
            countText.text = TextDisplay.Percent(p);
            progressSlider.value = p;
        }
    }

    void ShowItem(ItemType t)
    {
        loadedObject = t;
        iconImage.enabled = (t != ItemType.None);
        if (t != ItemType.None)
        {
            iconImage.sprite = IconManager.SpriteForItem(t);
        }
        buttonText.text = t == ItemType.None ? TextDisplay.Text("Empty") : TextDisplay.LabelForItem(t);
    }

    public override void OnClick()
    {
        base.OnClick();
        // Growth rows have no detail panel, so only slot rows open one.
        if (null != displayedSlot)
        {
            Menu.Instance.itemSlotDetailPanel.ShowSlot(displayedSlot);
        }
    }
}
