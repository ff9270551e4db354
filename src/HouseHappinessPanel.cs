/*
 * Builds a header row, then one row for each satisfaction bar of the house whose goods overlap the
 * chosen category. The rows are kept in a list so Update can redraw every one each frame the
 * component runs. ShowForHouse clears both the grid and the list each time, so showing another
 * house or category replaces the rows rather than adding to them. Bars without a satisfaction
 * category are left out. Hiding the panel also clears isPinned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A house's consumption table for one goods category: per satisfaction bar the goods that fill
/// it, which one is being consumed and the happiness it gives, kept live while shown.
/// </summary>
public class HouseHappinessPanel : MenuPanel
{
    public Text headerText;
    public LayoutGroup rowGrid;
    public GameObject consumptionStatusItemPrefab;

    public bool isPinned;
    public ItemType currentDisplayGroup;

    [System.NonSerialized]
    public House displayedHouse;

    readonly List<ConsumptionStatusItem> rows = new List<ConsumptionStatusItem>();

    public void ShowForHouse(House house, ItemType displayCategory)
    {
        displayedHouse = house;
        currentDisplayGroup = displayCategory;
        headerText.text = TextDisplay.LabelForItem(displayCategory);
        Menu.ClearGrid(rowGrid);
        rows.Clear();
        // The header row goes into rows too, so Update calls UpdateDisplay on it just as on the
        // bar rows.
        AddRow().LoadHeader();
        // A house without an item consumer gets only the header row.
        if (null != house.itemConsumer)
        {
            foreach (ProgressValueHappiness p in house.itemConsumer.resourceValues.Values)
            {
                if (null == p.satisfactionCategory || !HappinessSummaryItem.IsInCategory(p.progressType, displayCategory))
                {
                    continue;
                }
                ConsumptionStatusItem row = AddRow();
                row.ConfigureCategory(p.satisfactionCategory);
                row.LoadProgressValue(p);
            }
        }
        Show();
    }

    ConsumptionStatusItem AddRow()
    {
        GameObject go = Instantiate(consumptionStatusItemPrefab, rowGrid.transform);
        go.transform.localScale = Vector3.one;
        go.SetActive(true);
        ConsumptionStatusItem row = go.GetComponent<ConsumptionStatusItem>();
        rows.Add(row);
        return row;
    }

    void Update()
    {
        foreach (ConsumptionStatusItem row in rows)
        {
            row.UpdateDisplay();
        }
    }

    public override void Hide()
    {
        isPinned = false;
        base.Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
