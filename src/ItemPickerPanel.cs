using System.Collections.Generic;

/// <summary>
/// Lists a set of objects by label; picking one closes the panel and hands the object back.
/// </summary>
public class ItemPickerPanel : MenuListPanel
{
    System.Action<object> onPickedDelegate;

    public void ShowList(List<object> options, System.Action<object> onPicked)
    {
        onPickedDelegate = onPicked;
        ClearListItems();
        foreach (object option in options)
        {
            ListButton item = GetListItem();
            item.loadedObject = option;
            item.buttonText.text = TextDisplay.GetLabel(option);
        }
        Show();
    }

    public override void OnSelectedItem(ListButton selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        System.Action<object> picked = onPickedDelegate;
        onPickedDelegate = null;
        Hide();
        picked?.Invoke(selectedItem.loadedObject);
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
