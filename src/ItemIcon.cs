/*
 * Shows the sprite for the loaded item type and disables the image for None. Hovering over a real
 * item opens the shared item tooltip, and hovering out hides it, even when None was loaded.
 */
using UnityEngine.UI;

/// <summary>
/// An item's icon; hovering shows the item's tooltip.
/// </summary>
public class ItemIcon : InteractiveMenuElement
{
    public Image itemIcon;
    public ItemType loadedItem;

    public virtual void LoadItem(ItemType t)
    {
        loadedItem = t;
        itemIcon.sprite = IconManager.SpriteForItem(t);
        itemIcon.enabled = (t != ItemType.None);
    }

    public override void OnHover()
    {
        base.OnHover();
        if (loadedItem != ItemType.None)
        {
            Menu.Instance.itemTooltipPanel.ShowItem(loadedItem);
        }
    }

    public override void OnHoverOut()
    {
        base.OnHoverOut();
        Menu.Instance.itemTooltipPanel.Hide();
    }
}
