/*
 * Shows one ItemSlot as an editable row and lets the player change it. ShowSlot stores the slot,
 * and UpdateDisplay redraws every widget from the slot's fields. The button handlers wired in
 * Awake change the slot and then redraw it. A filter press is passed to the detail panel on
 * Menu.Instance, which opens the filter panel for this slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slot Detail Item that facilitates both view and editing.
/// </summary>
public class ItemSlotDetailItem : InteractiveMenuElement
{


    public Text itemLabel;
    public Text itemCount;
    public Image itemIcon;
    public Image itemFill;
    public Image itemFrame;

    public DynamicItemIcon filterButton;
    public DynamicItemIcon activeToggleButton;
    public DynamicItemIcon trashButton;

    /// <summary>
    /// Set only through ShowSlot. UpdateDisplay and all button handlers read it without a null
    /// check, so ShowSlot must run before any redraw or press.
    /// </summary>
    [System.NonSerialized] public ItemSlot displayedSlot;

    /// <summary>
    /// Wires the three button handlers and their tooltips once. UpdateDisplay later overwrites the
    /// toggle button's tooltip to name the slot's current mode.
    /// </summary>
    protected override void Awake()
    {
        filterButton.onSelectedDelegate += OnFilterPressed;
        filterButton.defaultHoverText = TextDisplay.Text("TooltipItemFilter");

        trashButton.onSelectedDelegate += OnTrashPressed;
        trashButton.defaultHoverText = TextDisplay.Text("TooltipTrashItem");

        activeToggleButton.onSelectedDelegate = OnActiveTogglePressed;
        activeToggleButton.defaultHoverText = TextDisplay.Text("TooltipSlotMode");
    }

    public void ShowSlot(ItemSlot s) {
        displayedSlot = s;
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        // The filter button shows only the designated type, even when the slot holds a different
        // item.
        if (displayedSlot.designatedItemType != ItemType.None)
        {
            filterButton.iconImage.enabled = true;
            filterButton.iconImage.sprite = IconManager.SpriteForItem(displayedSlot.designatedItemType);
        }
        else
        {
            filterButton.iconImage.enabled = false;
        }

        // Chooses label and icon in this order: filled type, then designated type, then the text
        // "Empty" with the icon hidden. For example, an empty slot designated for some type still
        // shows that type's label and icon.
        if (displayedSlot.filledItemType != ItemType.None)
        {
            itemLabel.text = TextDisplay.GetLabel(displayedSlot.filledItemType);
            itemIcon.enabled = true;
            itemIcon.sprite = IconManager.SpriteForItem(displayedSlot.filledItemType);
        }
        else
        {
            // This label is overwritten with "Empty" when there is no designated type either.
            itemLabel.text = TextDisplay.GetLabel(displayedSlot.designatedItemType);
            if (displayedSlot.designatedItemType == ItemType.None)
            {
                itemIcon.enabled = false;
                itemLabel.text = TextDisplay.Text("Empty");
            }
            else
            {
                itemIcon.enabled = true;
                itemIcon.sprite = IconManager.SpriteForItem(displayedSlot.designatedItemType);
            }

        }


        // Shows count over capacity, e.g. "3/10" for itemCount 3 and rawCapacity 10, while the
        // fill image takes FillPercent.
        itemCount.text = string.Format("{0}/{1}", displayedSlot.itemCount, displayedSlot.rawCapacity);
        itemFill.fillAmount = displayedSlot.FillPercent();

        // An active slot shows its base slot type as the sprite and tooltip. An inactive slot
        // shows the off sprite and "Off".
        if (displayedSlot.active)
        {
            activeToggleButton.iconImage.sprite = IconManager.SpriteForSlot(displayedSlot.baseSlotType);
            activeToggleButton.defaultHoverText = TextDisplay.LabelForSlotType(displayedSlot.baseSlotType);
        }
        else
        {
            activeToggleButton.iconImage.sprite = IconManager.Instance.activeStateOff;
            activeToggleButton.defaultHoverText = TextDisplay.Text("Off");
        }

        // Inactive slots grey out their label, count and frame.
        itemLabel.color = displayedSlot.active ? Color.white : Color.gray;
        itemCount.color = displayedSlot.active ? Color.white : Color.gray;
        itemFrame.color = displayedSlot.active ? Color.white : Color.gray;

        // The filter button stays visible but disabled when not assignable, whereas the trash and
        // toggle buttons are hidden entirely.
        filterButton.SetDisabledState(!displayedSlot.IsFilterAssignable());

        trashButton.gameObject.SetActive(displayedSlot.IsDeleteable());
        activeToggleButton.gameObject.SetActive(displayedSlot.IsSlotTypeAssignable());
    }

    /// <summary>
    /// Cycles Off, Storage, Input, Output, then back to Off. An active slot with any base type
    /// other than Storage or Input turns off.
    /// </summary>
    public void OnActiveTogglePressed(InteractiveMenuElement menuElement)
    {
        if (displayedSlot.active == false)
        {
            displayedSlot.active = true;
            displayedSlot.baseSlotType = SlotType.Storage;
        }
        else if (displayedSlot.baseSlotType == SlotType.Storage)
        {
            displayedSlot.active = true;
            displayedSlot.baseSlotType = SlotType.Input;
        }
        else if (displayedSlot.baseSlotType == SlotType.Input)
        {
            displayedSlot.active = true;
            displayedSlot.baseSlotType = SlotType.Output;
        }
        else
        {
            displayedSlot.active = false;
        }

        // Redraws the row before firing the slot's change delegates.
        UpdateDisplay();
        displayedSlot.ActivateChangeDelegates();
    }

    /// <summary>
    /// Empties the slot, then notifies every BehaviorTarget among the cursor's selected world
    /// entities with a Remove change.
    /// </summary>
    public void OnTrashPressed(InteractiveMenuElement menuElement) {
        displayedSlot.Empty();
        foreach (var e in CustomCursor.Instance.selectedWorldEntities.worldEntities)
        {
            if (e is BehaviorTarget)
            {
                ((BehaviorTarget)e).OnInventoryChanged(InventoryChangeMode.Remove);
            }
        }

        UpdateDisplay();
    }

    /// <summary>
    /// Passes the slot to the shared detail panel, which opens the filter picker.
    /// </summary>
    public void OnFilterPressed(InteractiveMenuElement menuElement) {
        Menu.Instance.itemSlotDetailPanel.OnSlotFilterPressed(displayedSlot);

    }
}
