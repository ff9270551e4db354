using System.Linq;

/// <summary>
/// Selection panel cell for one goods category of a house or market: how many of its satisfaction
/// bars are filled. Clicking pins the category's detail panel.
/// </summary>
public class HappinessSummaryItem : GridItem
{
    public ItemType displayCategory;
    public bool isClickable;

    public void LoadHouse(House house)
    {
        LoadConsumer(house.itemConsumer);
    }

    public void LoadMarket(Market market)
    {
        LoadConsumer(market.itemConsumer);
    }

    void LoadConsumer(ItemConsumer consumer)
    {
        int total = 0;
        int satisfied = 0;
        if (null != consumer)
        {
            foreach (ProgressValueHappiness p in consumer.resourceValues.Values)
            {
                if (!IsInCategory(p.progressType, displayCategory)) { continue; }
                total++;
                if (p.HappinessValue() > 0 || p.currentValue > 0f) { satisfied++; }
            }
        }
        loadedObject = displayCategory;
        buttonText.text = string.Format("{0}/{1}", satisfied, total);
    }

    /// <summary>
    /// A goods category belongs to a display category when they share goods: a market's
    /// sub-category listed in it, or a house category that draws on it.
    /// </summary>
    public static bool IsInCategory(ItemType goodsCategory, ItemType displayCategory)
    {
        return Data.PhysicalItemsInRecursiveFilter(goodsCategory).Overlaps(Data.PhysicalItemsInRecursiveFilter(displayCategory));
    }

    public override void OnClick()
    {
        if (isClickable)
        {
            base.OnClick();
        }
    }
}
