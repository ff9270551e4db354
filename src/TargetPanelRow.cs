using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One action row: a header icon for the action in iconGrid and item icons in itemGrid. Blank
/// spacer icons are shown but not recorded in itemList or itemIconList.
/// </summary>
public class TargetPanelRow : MonoBehaviour
{
    public GridLayoutGroup iconGrid;
    public GridLayoutGroup itemGrid;

    [System.NonSerialized]
    public BehaviorTarget displayedTarget;

    // Displayed in "left block" of panel (header)
    [System.NonSerialized]
    public TargetAction targetAction;
    
    // Concession to animation: keep track of associated buttons
    private List<TargetItemIcon> itemIconList;
    public List<ItemType> itemList;

    private void Awake ()
    {
        itemIconList = new List<TargetItemIcon>();
        itemList = new List<ItemType>();
    }

    public void InitializeRow (TargetAction action, Building displayedTarget)
    {
        Menu.ClearGrid(iconGrid);

        this.displayedTarget = displayedTarget;
        targetAction = action;

        // The header icon is loaded by action, so its itemType stays None.
        AddTarget(iconGrid).Load(action);
    }

    public void AddItem (ItemType t)
    {
        TargetItemIcon targetIcon = AddTarget(itemGrid);
        targetIcon.Load(t);
        if (t != ItemType.None)
        {
            itemList.Add(t);
            itemIconList.Add(targetIcon);
        }
    }

    private TargetItemIcon AddTarget (LayoutGroup parentGrid)
    {
        GameObject iconObject = Instantiate(Menu.Instance.targetItemIconPrefab, parentGrid.transform);
        TargetItemIcon itemIcon = iconObject.GetComponent<TargetItemIcon>();
        itemIcon.parentTargetRow = this;
        return itemIcon;
    }

    /// <summary>
    /// Pads the row with blanks up to a multiple of targetWidth, e.g. 5 items at width 4 adds 3
    /// blanks; a full row adds none, and an empty row gets a whole row of blanks (just one when the
    /// width is 1).
    /// </summary>
    public void TestForBlanks (int targetWidth)
    {
        int itemCount = itemList.Count;
        if (0 == targetWidth) return; // no inputs received yet

        if (1 == targetWidth)
        {
            if (0 == itemCount)
                AddBlanks(1);
        }
        else
        {
            int blanksMod = itemCount % targetWidth;
            if (itemCount > 0 && 0 == blanksMod) return; // exit early if no blanks are needed (already a long row)

            AddBlanks(targetWidth - blanksMod);
        }
    }

    void AddBlanks (int numBlanks)
    {
        for (int i = 0; i < numBlanks; i++)
        {
            AddItem(ItemType.None);
        }
    }

    // Current proof of concept highlights all items when we mouse over an item that can produce multiple items 
    // (intention being to demonstrate the menu concept)
    public void OnHoverItem (TargetItemIcon itemIcon)
    {
        // Only applicable to multiple item rows
        if (itemIcon.itemType != ItemType.None)
            return;

        foreach (TargetItemIcon target in itemIconList)
        {
            target.highlightAnimator.isHighlighted = true;
        }
    }

    public void OnHoverOutItem(TargetItemIcon itemIcon)
    {
        // Only applicable to multiple item rows
        if (itemIcon.itemType != ItemType.None)
            return;

        foreach (TargetItemIcon target in itemIconList)
        {
            target.highlightAnimator.isHighlighted = false;
        }
    }
}
