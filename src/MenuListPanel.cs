using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel holding a list of buttons made from listItemPrefab under listItemGrid; a click on one
/// selects it and calls OnSelectedItem.
/// </summary>
public class MenuListPanel : MenuPanel
{
    public LayoutGroup listItemGrid;
    public GameObject listItemPrefab;

    [System.NonSerialized]
    public List<ListButton> listItems;

    public ListButton GetListItem()
    {
        return GetListItem(listItemPrefab);
    }

    public ListButton GetListItem(GameObject prefab)
    {
        if (null == listItems)
        {
            listItems = new List<ListButton>();
        }
        ListButton item = AddButton(prefab, listItemGrid.transform);
        item.onSelectedDelegate += OnSelectedListElement;
        listItems.Add(item);
        return item;
    }

    protected static ListButton AddButton(GameObject prefab, Transform parent)
    {
        GameObject go = Instantiate(prefab, parent);
        go.transform.localScale = Vector3.one;
        go.SetActive(true);
        return go.GetComponent<ListButton>();
    }

    public void ClearListItems()
    {
        ClearListItemsExcept(null);
    }

    public void ClearListItemsExcept(GameObject keepObject)
    {
        Menu.ClearGridExcept(listItemGrid, keepObject);
        if (null != listItems)
        {
            listItems.Clear();
        }
    }

    void OnSelectedListElement(InteractiveMenuElement element)
    {
        OnSelectedItem((ListButton)element);
    }

    /// <summary>
    /// Marks the chosen item as the only selected one.
    /// </summary>
    public virtual void OnSelectedItem(ListButton selectedItem)
    {
        foreach (ListButton item in listItems)
        {
            item.SetSelectionState(item == selectedItem);
        }
    }

    /// <summary>
    /// Selects the items whose loaded object equals the given one and deselects the rest.
    /// </summary>
    public void SelectItemWithObject(object obj)
    {
        if (null == listItems)
        {
            return;
        }
        foreach (ListButton item in listItems)
        {
            item.SetSelectionState(Equals(item.loadedObject, obj));
        }
    }

    /// <summary>
    /// A list menu takes the screen until dismissed, unless the panel says otherwise.
    /// </summary>
    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }

    /// <summary>
    /// After a list is refilled; the scroll extent is the layout engine's, so nothing is kept here.
    /// </summary>
    public void ResetBounds()
    {
    }
}
