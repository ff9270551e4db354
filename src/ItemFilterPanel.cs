/*
 * Lets the player reserve an inventory slot for one item type, or for none. ShowFromSlot remembers
 * the slot and rebuilds the list: a None entry first, then each item type that is not a filter,
 * utility, research or upgrade type. It highlights the slot's current designation and shows the
 * panel. Picking a button assigns that type to the remembered slot, notifies any listener and
 * hides the panel, so ShowFromSlot must run before a selection arrives.
 */
using System;

/// <summary>
/// Picks the item an inventory slot is reserved for (or none); listeners hear the new item.
/// </summary>
public class ItemFilterPanel : MenuListPanel
{
    public delegate void OnChangedDelegate(ItemType nextItem);

    public OnChangedDelegate onChangedDelegate;

    [NonSerialized]
    public ItemSlot displayedSlot;

    public void ShowFromSlot(ItemSlot slot)
    {
        displayedSlot = slot;
        ClearListItems();
        AddItem(ItemType.None);
        foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
        {
            if (t != ItemType.None && !Item.IsFilter(t) && !Item.IsUtility(t) && !Item.IsResearch(t) && !Item.IsUpgrade(t))
            {
                AddItem(t);
            }
        }
        SelectItemWithObject(slot.designatedItemType);
        Show();
    }

    void AddItem(ItemType t)
    {
        ListButton item = GetListItem();
        item.loadedObject = t;
        item.buttonText.text = t == ItemType.None ? TextDisplay.Text("None") : TextDisplay.LabelForItem(t);
        // None has no sprite, so its image is turned off and the button shows only its text.
        item.iconImage.enabled = (t != ItemType.None);
        if (t != ItemType.None)
        {
            item.iconImage.sprite = IconManager.SpriteForItem(t);
        }
    }

    public override void OnSelectedItem(ListButton selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        ItemType t = (ItemType)selectedItem.loadedObject;
        displayedSlot.AssignDesignatedType(t);
        onChangedDelegate?.Invoke(t);
        Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
