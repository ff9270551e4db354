/*
 * Displays one icon in a TargetPanelRow, showing either the row's action or a single item, with
 * ItemType.None as a hidden blank. Hover events go to the parent row. ActionPreviewType maps the
 * icon's action to a preview kind. Load(ItemType) reads the action from parentTargetRow, so the
 * parent must be set and initialized before items load.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using InControl;
using UnityEngine.UI;

public class TargetItemIcon : InteractiveMenuElement
{
    public ItemType itemType;
    public TargetAction targetAction;
    public TargetPanelRow parentTargetRow;

    public Image itemIcon;

    public void Load (TargetAction action)
    {
        targetAction = action;
        // Action icons carry no item, and the row uses ItemType.None to tell them apart.
        itemType = ItemType.None;

        gameObject.name = "Action " + action.ToString();

        itemIcon.sprite = IconManager.SpriteForAction(action);
    }

    public void Load (ItemType item)
    {
        if (ItemType.None != item)
            itemIcon.sprite = IconManager.SpriteForItem(item);
        else
            itemIcon.enabled = false;

        itemType = item;
        // Item icons inherit their action from the row.
        targetAction = parentTargetRow.targetAction;
    }

    public override void OnHover()
    {
        // A blank icon has its image disabled and ignores hover, but hover-out is still forwarded.
        if (!itemIcon.enabled)
            return;

        base.OnHover();
        parentTargetRow.OnHoverItem(this);
    }

    public override void OnHoverOut ()
    {
        base.OnHoverOut();
        parentTargetRow.OnHoverOutItem(this);
    }

    /// <summary>
    /// Both pickup actions map to ItemPickup; any action not listed yields None.
    /// </summary>
    public PreviewType ActionPreviewType ()
    {
        switch (targetAction)
        {
            // These types are available when the player takes a target action
            case TargetAction.DropOffHeldItems:
                return PreviewType.ItemDropoff;
            case TargetAction.PickUpOutputs:
                return PreviewType.ItemPickup;
            case TargetAction.PickUpStorage:
                return PreviewType.ItemPickup;
            case TargetAction.Supply:
                return PreviewType.Supply;
        }

        // Could do this with default case, but it's safer to check each command intentionally
        return PreviewType.None;
    }
}
