/*
 * A modal overlay panel that lists one ItemSlotDetailItem row per slot, instantiated from
 * listItemPrefab under layoutGroup. ShowSlot shows a single slot and forgets any remembered list.
 * ShowSlots rebuilds rows only when handed a different list instance and otherwise just refreshes
 * the existing rows. Choosing a filter in the filter panel refreshes every row. Hide clears the
 * remembered list so the next ShowSlots rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*
 * Ability to provide a list of itemslots to display in this panel
 */

public class ItemSlotDetailPanel : MenuPanel
{

    public LayoutGroup layoutGroup;
    public GameObject listItemPrefab;
    /// <summary>
    /// Created lazily by GetListItem. Holds the row components, whose GameObjects ClearListItems
    /// destroys through the grid.
    /// </summary>
    protected List<InteractiveMenuElement> listItems;

    private List<ItemSlot> displayedSlotList = null;

    public void ShowSlot(ItemSlot s)
    {
        // Erase any knowledge of a slot list, if we are switching to 
        // a single slot display.
        displayedSlotList = null;

        ClearListItems();
        ItemSlotDetailItem si = (ItemSlotDetailItem)GetListItem(listItemPrefab);
        si.ShowSlot(s);
        Show();
    }

    public void ShowSlots(List<ItemSlot> slots) {
        // Compares list references, not contents. Passing the same List instance after it has
        // changed only refreshes the rows, while a new list with identical slots rebuilds them.
        if (slots == displayedSlotList) {
            UpdateDisplay();
        } else {
            ClearListItems();
            displayedSlotList = slots;

            foreach (ItemSlot s in slots) { 
                ItemSlotDetailItem si = (ItemSlotDetailItem)GetListItem(listItemPrefab);
                si.ShowSlot(s);
            }
        }

        Show();
    }

    public void UpdateDisplay()
    {
        if (listItems == null) {
            return;
        }
        // The foreach casts each element to ItemSlotDetailItem, which holds because every row
        // comes from listItemPrefab.
        foreach (ItemSlotDetailItem si in listItems)
        {
            si.UpdateDisplay();
        }
    }

    /// <summary>
    /// Parents the new row under layoutGroup so the layout positions it, and records the row for
    /// later refreshes.
    /// </summary>
    public InteractiveMenuElement GetListItem(GameObject prefab)
    {
        if (listItems == null)
        {
            listItems = new List<InteractiveMenuElement>();
        }

        GameObject go;
        go = Instantiate(prefab, layoutGroup.transform);
        InteractiveMenuElement imenu = go.GetComponent<InteractiveMenuElement>();
        listItems.Add(imenu);

        return imenu;
    }

    /// <summary>
    /// Opens the filter panel for the slot and subscribes OnFilterChanged so the rows redraw after
    /// a choice.
    /// </summary>
    public void OnSlotFilterPressed(ItemSlot slot)
    {
        Menu.Instance.itemFilterPanel.ShowFromSlot(slot);
        Menu.Instance.itemFilterPanel.onChangedDelegate += OnFilterChanged;
    }

    public void OnFilterChanged(ItemType nextItem)
    {
        UpdateDisplay();
    }

    /// <summary>
    /// Clears the grid's children and drops the stale row references together, so UpdateDisplay
    /// never touches destroyed rows.
    /// </summary>
    protected void ClearListItems()
    {
        Menu.ClearGrid(layoutGroup);
        if (listItems != null)
        {
            listItems.Clear();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }

    public void OnClosePressed()
    {
        Hide();
    }

    public override void Hide()
    {
        // Forgets the list so that showing the same instance again rebuilds the rows.
        displayedSlotList = null;
        base.Hide();
    }
}
