/// <summary>
/// Icon cell with a count, for an item, an inventory slot or an empty place in a grid.
/// </summary>
public class PlayerInventoryItem : GridItem
{
    [System.NonSerialized] public ItemSlot displayedSlot;

    public void LoadItem(ItemType t, int count)
    {
        displayedSlot = null;
        loadedObject = t;
        iconImage.enabled = (t != ItemType.None);
        if (t != ItemType.None)
        {
            iconImage.sprite = IconManager.SpriteForItem(t);
        }
        buttonText.text = count > 0 ? TextDisplay.CompressedNumber(count) : string.Empty;
    }

    public void LoadEmpty()
    {
        LoadItem(ItemType.None, 0);
    }

    /// <summary>
    /// An empty slot shows the item it is reserved for.
    /// </summary>
    public void LoadSlot(ItemSlot s)
    {
        ItemType t = s.filledItemType != ItemType.None ? s.filledItemType : s.designatedItemType;
        LoadItem(t, s.itemCount);
        displayedSlot = s;
    }

    public override void Refresh()
    {
        if (null != displayedSlot)
        {
            LoadSlot(displayedSlot);
        }
    }

    public override void OnHover()
    {
        base.OnHover();
        if (loadedObject is ItemType t && t != ItemType.None)
        {
            Menu.Instance.itemTooltipPanel.ShowItem(t);
        }
    }

    public override void OnHoverOut()
    {
        base.OnHoverOut();
        Menu.Instance.itemTooltipPanel.Hide();
    }
}
