using UnityEngine.UI;

/// <summary>
/// A message with a grid of item icons, such as the items that can go down a chute.
/// </summary>
public class ItemListMessagePanel : MenuPanel
{
    public Text messageText;
    public CostGrid itemGrid;

    public void ShowChuteItemList()
    {
        messageText.text = TextDisplay.LabelForInvalidReason(InvalidReason.NotRollableItem);
        itemGrid.Clear();
        foreach (ItemType t in Data.PhysicalItemsInRecursiveFilter(ItemType.FilterRollable))
        {
            CostIcon icon = itemGrid.AddIcon();
            icon.LoadItem(t);
            icon.textLabel.text = string.Empty;
        }
        Show();
    }

    public void OnClosePressed()
    {
        Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
