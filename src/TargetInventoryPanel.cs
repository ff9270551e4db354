/*
 * Shows a panel that floats over a building and fills it with rows of action and item icons for
 * that building. LoadTarget shows the panel and rebuilds the rows only when the building changes.
 * Hide clears the target and deactivates the panel. ReloadDisplay empties the grid and targetRows,
 * then adds rows in a fixed order: first a row for items held by the selected agents, then rows
 * chosen by building type. It ends by giving every row's item grid the same column count. Every
 * row goes through AddRow, which records it in targetRows so that the final width pass sees it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TargetInventoryPanel : MonoBehaviour
{
    public Building displayedTarget;
    public RectTransform rectTransform;

    public VerticalLayoutGroup verticalActionGrid;

    private List<TargetPanelRow> targetRows;

    public void Update ()
    {
        // Hide sets the target to null, so a hidden panel skips positioning here.
        if (null == displayedTarget) return;

        // The screen position is recomputed every frame from a point one unit above the building,
        // so the panel follows camera and building movement.
        rectTransform.localPosition = Menu.GetScreenPosition(displayedTarget.transform.position + Vector3.up);
    }

    public void LoadTarget (Building b)
    {
        gameObject.SetActive(true);
        // The panel is activated even when the same building is loaded again, and then it keeps
        // its existing rows; because Hide nulls the target, loading after a hide always rebuilds.
        if (b == displayedTarget) return;
        
        displayedTarget = b;

        ReloadDisplay();
    }

    public void Hide ()
    {
        displayedTarget = null;
        gameObject.SetActive(false);
    }

    public void ReloadDisplay ()
    {
        if (null == displayedTarget) return;

        Menu.ClearGrid(verticalActionGrid);

        // AddRow appends to targetRows, so the list must exist before any row is added.
        if (null == targetRows)
            targetRows = new List<TargetPanelRow>();
        else
            targetRows.Clear();

        // First thing: try to add an offload action for held items, as needed
        TargetPanelRow offloadHeldItemsRow = null;
        // One shared offload row collects the union of item types across all selected ItemAgents
        // with non-empty inventories, and it is created only when the first such agent is found;
        // for example, A holding wood and stone plus B holding wood gives wood, stone.
        foreach (WorldEntity w in CustomCursor.Instance.selectedWorldEntities.worldEntities)
        {
            if (!(w is ItemAgent))
                continue;

            ItemAgent itemAgent = (ItemAgent)w;
            if (0 == itemAgent.inventory.totalItemCount)
                continue;

            if (null == offloadHeldItemsRow)
            {
                offloadHeldItemsRow = AddRow();
                offloadHeldItemsRow.InitializeRow(TargetAction.DropOffHeldItems, displayedTarget);
            }

            foreach (System.Collections.Generic.KeyValuePair<ItemType, int> pair in itemAgent.inventory.itemList.items)
            {
                if (!offloadHeldItemsRow.itemList.Contains(pair.Key))
                    offloadHeldItemsRow.AddItem(pair.Key);
            }
        }

        // Lodges only get a supplies row
        if (BuildingType.Lodge == displayedTarget.type)
        { 
            // A Lodge-typed building is cast to House and gets only the offload and supply rows.
            House house = (House)displayedTarget;
            TargetPanelRow suppliesRow = AddRow();
            suppliesRow.InitializeRow(TargetAction.Supply, house);

            foreach (ItemType i in house.ItemsAccepted())
            {
                suppliesRow.AddItem(i);
            }
        }
        // Special case: markets only show their storage
        else if (Building.IsMarket(displayedTarget.type))
        {
            // Markets get no supply or output rows.
            ConfigureMarketRows();
        }
        else
        {
            // Add Supplies rows
            List<ItemType> accepted = new List<ItemType>(displayedTarget.ItemsAccepted());
            // The supplies row is created on the first accepted item; the count check means an
            // empty accepted list adds no row.
            if (accepted.Count > 0)
            {
                TargetPanelRow suppliesRow = null;
                foreach (ItemType a in accepted)
                {
                    if (null == suppliesRow)
                    {
                        suppliesRow = AddRow();
                        suppliesRow.InitializeRow(TargetAction.Supply, displayedTarget);
                    }

                    suppliesRow.AddItem(a);
                }
            }

            // Add Output rows: building may have more than one possible output
            List<ItemType> combinedRecipeOutputs = displayedTarget.combinedRecipeOutputs;
            if (combinedRecipeOutputs.Count > 0)
            {
                TargetPanelRow outputRow = null;
                foreach (ItemType o in combinedRecipeOutputs)
                {
                    if (null == outputRow)
                    {
                        outputRow = AddRow();
                        outputRow.InitializeRow(TargetAction.PickUpOutputs, displayedTarget);
                    }

                    outputRow.AddItem(o);
                }
            }

            // Configure storage and item filter
            TryAddStorage();
        }

        // NOTE: To keep the size of item icons from oscillating during an outlines animation 
        // we find the largest row, then ensure all rows are the same width
        int highestItemRowCount = 1;
        foreach (TargetPanelRow row in targetRows)
        {
            if (row.itemList.Count > highestItemRowCount)
                highestItemRowCount = row.itemList.Count;
        }

        // Starting at 1 keeps the column count at least 1 when all rows are empty; rows of 2, 6
        // and 0 items give a maximum of 6, clamped to 4 columns for every row.
        highestItemRowCount = Mathf.Clamp(highestItemRowCount, 1, 4);
        foreach (TargetPanelRow row in targetRows)
        {
            row.itemGrid.constraintCount = highestItemRowCount;
        }
    }

    void ConfigureMarketRows()
    {
        // The market storage row is added even when storage is empty.
        TargetPanelRow row = AddStorage(); // yay re use!

        List<ItemType> itemsInStorage = displayedTarget.ItemsInStorage();
        foreach (ItemType i in itemsInStorage)
        {
            row.AddItem(i);
        }
    }

    /// <summary>
    /// A storage row appears if the inventory is storage, a filter item is set, or anything is
    /// stored; the filter item is listed first, so filter X with X and Y stored gives X, Y.
    /// </summary>
    void TryAddStorage ()
    {
        TargetPanelRow storageRow = null;
        if (displayedTarget.inventory.isStorage)
            storageRow = AddStorage();

        ItemType filterItem = ItemType.None;
        if (null != displayedTarget.itemFilter && ItemType.None != displayedTarget.itemFilter.value)
        {
            filterItem = displayedTarget.itemFilter.value;
            if (null == storageRow)
                storageRow = AddStorage();

            storageRow.AddItem(filterItem);
        }

        List<ItemType> itemsInStorage = displayedTarget.ItemsInStorage();
        foreach (ItemType s in itemsInStorage)
        {
            if (s == filterItem) continue; // careful not to list item filter twice

            if (null == storageRow)
                storageRow = AddStorage();

            storageRow.AddItem(s);
        }

    }

    TargetPanelRow AddStorage ()
    {
        TargetPanelRow row = AddRow();
        row.InitializeRow(TargetAction.PickUpStorage, displayedTarget);
        return row;
    }
    
    public TargetPanelRow AddRow ()
    {
        // The row is parented under the vertical grid, so ClearGrid on that grid removes it on the
        // next reload.
        GameObject panelObject = Instantiate(Menu.Instance.targetPanelRowPrefab, verticalActionGrid.transform);
        TargetPanelRow row = panelObject.GetComponent<TargetPanelRow>();
        targetRows.Add(row);
        return row;
    }

    public void OnPressedItem(TargetItemIcon itemIcon)
    {
    }

}
