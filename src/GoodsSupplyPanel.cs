/*
 * Counts shared inventory items per goods category into a cost grid. ShowOverall sets no category
 * so the five market categories are all listed, and ShowMarket narrows the grid to one category.
 * UpdateDisplay rebuilds the grid from scratch and clears isStale, and Hide unpins the panel.
 */
using UnityEngine.UI;

/// <summary>
/// The town's stock of market goods, per goods category: all market categories, or the one a
/// market's happiness cell points at.
/// </summary>
public class GoodsSupplyPanel : MenuPanel
{
    public Text headerText;
    public CostGrid costGrid;

    public bool isPinned;
    public bool isStale;
    public ItemType filterDisplayCategory;

    [System.NonSerialized]
    public Market displayedMarket;

    static readonly ItemType[] marketCategories = {
        ItemType.FilterMarketFood, ItemType.FilterMarketGeneralGoods, ItemType.FilterMarketHospital,
        ItemType.FilterCategorySpecialtyGourmet, ItemType.FilterMarketSpecialtyGoods };

    public void ShowOverall()
    {
        isPinned = false;
        displayedMarket = null;
        // ItemType.None is the value UpdateDisplay reads as showing all categories.
        filterDisplayCategory = ItemType.None;
        UpdateDisplay();
        Show();
    }

    public void ShowMarket(Market market, ItemType displayCategory)
    {
        // Leaves isPinned as it is, unlike ShowOverall, which unpins.
        displayedMarket = market;
        filterDisplayCategory = displayCategory;
        UpdateDisplay();
        Show();
    }

    public void UpdateDisplay()
    {
        isStale = false;
        // Cleared first so each call rebuilds the icons rather than appending to them.
        costGrid.Clear();
        if (filterDisplayCategory == ItemType.None)
        {
            headerText.text = TextDisplay.LabelForPlayerActionMode(PlayerActionMode.GoodsSupply);
            foreach (ItemType category in marketCategories)
            {
                AddCategory(category);
            }
        }
        else
        {
            headerText.text = TextDisplay.LabelForItem(filterDisplayCategory);
            AddCategory(filterDisplayCategory);
        }
    }

    void AddCategory(ItemType displayCategory)
    {
        // Each entry of the category's filter becomes one icon, even when its count is 0.
        foreach (ItemType goods in Data.ItemsInFilter(displayCategory))
        {
            int count = 0;
            // A goods entry that is itself a filter totals every physical item under it
            // recursively, so a filter over items with 3 and 4 in stock shows 7.
            if (Item.IsFilter(goods))
            {
                foreach (ItemType item in Data.PhysicalItemsInRecursiveFilter(goods))
                {
                    count += GameManager.Instance.sharedInventory.Count(item);
                }
            }
            else
            {
                count = GameManager.Instance.sharedInventory.Count(goods);
            }
            CostIcon icon = costGrid.AddIcon();
            icon.LoadItem(goods);
            icon.textLabel.text = TextDisplay.CompressedNumber(count);
        }
    }

    public override void Hide()
    {
        // Every hide clears the pin, so a pin never outlasts the panel being shown.
        isPinned = false;
        base.Hide();
    }

    public override void CheckModalHotkeys()
    {
        if (CustomCursor.Instance.userInput.gameActionSet.GoodsSupplyMenu.WasPressed)
        {
            Hide();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
