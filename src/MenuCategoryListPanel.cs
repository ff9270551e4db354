using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list panel with a second list of categories on the side: choosing a category fills the item
/// list through OnSelectedCategory.
/// </summary>
public class MenuCategoryListPanel : MenuListPanel
{
    public LayoutGroup categoryItemGrid;
    public GameObject categoryItemPrefab;

    [System.NonSerialized]
    public List<ListButton> categoryItems;

    [System.NonSerialized]
    public ListButton selectedCategoryButton;

    public ListButton GetCategoryItem()
    {
        if (null == categoryItems)
        {
            categoryItems = new List<ListButton>();
        }
        ListButton item = AddButton(categoryItemPrefab, categoryItemGrid.transform);
        item.onSelectedDelegate += OnSelectedCategoryElement;
        categoryItems.Add(item);
        return item;
    }

    public void ClearCategoryItems()
    {
        Menu.ClearGrid(categoryItemGrid);
        if (null != categoryItems)
        {
            categoryItems.Clear();
        }
        selectedCategoryButton = null;
    }

    /// <summary>
    /// Deselects every category, keeping the rows.
    /// </summary>
    public void ResetCategoryItems()
    {
        selectedCategoryButton = null;
        if (null == categoryItems)
        {
            return;
        }
        foreach (ListButton item in categoryItems)
        {
            item.SetSelectionState(false);
        }
    }

    void OnSelectedCategoryElement(InteractiveMenuElement element)
    {
        OnSelectedCategory((ListButton)element);
    }

    public virtual void OnSelectedCategory(ListButton selectedItem)
    {
        selectedCategoryButton = selectedItem;
        foreach (ListButton item in categoryItems)
        {
            item.SetSelectionState(item == selectedItem);
        }
    }

    public ListButton CategoryButtonWithObject(object obj)
    {
        if (null != categoryItems)
        {
            foreach (ListButton item in categoryItems)
            {
                if (Equals(item.loadedObject, obj))
                {
                    return item;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Opens the category whose loaded object equals the given one, as if it had been clicked.
    /// </summary>
    public void SelectCategoryWithObject(object obj)
    {
        ListButton item = CategoryButtonWithObject(obj);
        if (null != item)
        {
            OnSelectedCategory(item);
        }
    }
}
