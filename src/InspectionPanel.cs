using System.Collections.Generic;

/// <summary>
/// Base of the economy panels: a grid with one icon per coin type and a value under each,
/// redrawn by UpdateProductionDisplay.
/// </summary>
public class InspectionPanel : MenuPanel
{
    public CostGrid costGrid;

    protected static readonly ItemType[] coinTypes = { ItemType.Gold, ItemType.RedCoin, ItemType.BlueCoin, ItemType.PurpleCoin };

    readonly List<CostIcon> icons = new List<CostIcon>();

    public override void Show()
    {
        base.Show();
        UpdateProductionDisplay();
    }

    public virtual void UpdateProductionDisplay()
    {
        if (icons.Count == 0)
        {
            foreach (ItemType t in coinTypes)
            {
                CostIcon icon = costGrid.AddIcon();
                icon.LoadItem(t);
                icons.Add(icon);
            }
        }
        foreach (CostIcon icon in icons)
        {
            icon.textLabel.text = ValueText(icon.loadedItem);
        }
    }

    protected virtual string ValueText(ItemType t)
    {
        return TextDisplay.CompressedNumber(GameManager.Instance.sharedInventory.Count(t));
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
