/*
 * A tooltip that follows the mouse and describes an item, building or other object with an icon,
 * label, description and rows below. Every Show method first calls ResetDisplay, which reactivates
 * the root, moves it to the mouse, picks a pivot by screen region, hides the market grid and
 * destroys the previous rows. Rows and headers are instantiated from prefabs under the panel, or
 * under gridGroup for market cells, and recorded in listItems so the next reset removes them.
 * ItemTooltipListItem is the row component with the formatting helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// A tooltip row with a main image and label, a secondary currency image and text, a value text,
/// and a tertiary image and text.
/// </summary>
public class ItemTooltipListItem : MonoBehaviour
{
    public Image image;
    public Text label;
    public Image currencyImage;
    public Text currencyText;
    public Text valueText;
    public Image tertiaryImage;
    public Text tertiaryText;

    /// <summary>
    /// Sets the main image and label and hides or blanks every other part of the row.
    /// </summary>
    public void FormatBasic(Sprite sprite, string labelText)
    {
        image.sprite = sprite;
        label.text = labelText;
        currencyImage.enabled = false;
        currencyText.text = string.Empty;
        valueText.text = string.Empty;
        tertiaryImage.enabled = false;
        tertiaryText.enabled = false;
    }

    /// <summary>
    /// Touches only the currency part, so it is called after FormatBasic to add a status or amount.
    /// </summary>
    public void FormatSecondary(Sprite sprite, string text) {
        currencyImage.enabled = true;
        currencyImage.sprite = sprite;
        currencyText.text = text;
    }

    public void ClearSaleValue() {
        currencyImage.enabled = false;
        currencyText.text = string.Empty;
    }

    /// <summary>
    /// Shows a price as the coin item's icon plus the compressed count, and clears the value and
    /// tertiary parts. Callers that want a tertiary icon must enable it after this call.
    /// </summary>
    public void LoadSaleValue(ItemCount c) {
        currencyImage.enabled = true;
        currencyImage.sprite = IconManager.SpriteForItem(c.itemType);
        currencyText.text = TextDisplay.CompressedNumber(c.count);
        valueText.text = string.Empty;
        tertiaryImage.enabled = false;
        tertiaryText.enabled = false;
    }
}


public class ItemTooltipPanel : MenuPanel
{
    public Transform rootTransform;
    public RectTransform layoutGroupAnchorRect;
    public ItemType displayedItem;

    public Image itemIcon;
    public Text itemLabel;
    public Text itemDescription;

    public GameObject headerPrefab;
    public GameObject listItemPrefab;

    public GridLayoutGroup gridGroup;
    /// <summary>
    /// Every header and row created since the last ResetDisplay, including grid cells.
    /// </summary>
    public List<ItemTooltipListItem> listItems;

    private void Update()
    {
        AdjustPosition();
    }

    private void AdjustPosition()
    {
        // Copies the mouse pixel position straight into the root's world position every frame.
        rootTransform.position = Input.mousePosition;
    }

    /// <summary>
    /// Takes the root's local position. When x is below -100, the pivot goes to the left edge with
    /// a +10 offset, so the box extends rightward; otherwise it extends leftward with a -10 offset.
    /// When y is above 0, the pivot goes to the top with a -10 offset, so the box extends downward;
    /// otherwise it extends upward with a +20 offset. For example, (-300, 150) gives pivot (0, 1)
    /// and offset (10, -10).
    /// </summary>
    public void SetPivot(Vector3 position)
    {
        //settings root pivot
        float horizontalValue;
        float xOffset;
        if (position.x < -100f)
        {
            horizontalValue = 0.00f;
            xOffset = 10f;
        }
        else
        {
            horizontalValue = 1f;
            xOffset = -10f;
        }

        float verticalValue;
        float yOffset;
        if (position.y > 0f)
        {
            verticalValue = 1f;
            yOffset = -10f;
        }
        else
        {
            verticalValue = 0f;
            yOffset = 20f;
        }

        layoutGroupAnchorRect.pivot = new Vector2(horizontalValue, verticalValue);
        layoutGroupAnchorRect.anchoredPosition = new Vector2(xOffset, yOffset);
    }

    public override void Hide()
    {
        // The root is deactivated as well, since ResetDisplay activates it separately from Show.
        base.Hide();
        rootTransform.gameObject.SetActive(false);
    }

    public void ShowItem(ItemType item)
    {
        ShowItem(item, null);
    }

    /// <summary>
    /// Does nothing when key item tooltips are turned off in preferences. A filter lists each
    /// physical item it recursively contains; any other item lists only itself.
    /// </summary>
    public void ShowSatisfactionCategory(ItemType item) {
        if (Preferences.GetBoolValue("PrefInterfaceKeyItemTooltips") == false)
        {
            return;
        }

        ResetDisplay();
        Show();
        displayedItem = item;
        itemIcon.sprite = IconManager.SpriteForItem(displayedItem);
        itemLabel.text = TextDisplay.LabelForItem(displayedItem);
        itemDescription.enabled = true;
        itemDescription.text = TextDisplay.DescriptionForItem(displayedItem);

        if (Item.IsFilter(displayedItem)) {
            foreach (ItemType t in Data.PhysicalItemsInRecursiveFilter(displayedItem))
            {
                AddConsumptionItem(t);
            }
        } else {
            AddConsumptionItem(displayedItem);
        }
    }

    /// <summary>
    /// Items without house sell data get no price, only an icon and label.
    /// </summary>
    private void AddConsumptionItem(ItemType t) {
        ItemTooltipListItem il = GetNewItem();
        il.image.sprite = IconManager.SpriteForItem(t);
        il.label.text = TextDisplay.LabelForItem(t);
        HouseSellData d;
        if (Data.Instance.houseSellData.TryGetValue(t, out d))
        {
            il.LoadSaleValue(new ItemCount(d.coinType, d.goldValue));
        }
        il.tertiaryImage.enabled = false;
        il.tertiaryText.enabled = false;
    }

    /// <summary>
    /// The root must be active and moved to the mouse before SetPivot reads its local position. The
    /// grid starts hidden, and only the market-category branch of ShowItem re-enables it.
    /// </summary>
    private void ResetDisplay() {
        //after resetting the display may need to set position 
        rootTransform.gameObject.SetActive(true);
        AdjustPosition();

        gridGroup.gameObject.SetActive(false);

        SetPivot(rootTransform.localPosition);

        if (listItems == null)
        {
            listItems = new List<ItemTooltipListItem>();
        }
        else
        {
            foreach (ItemTooltipListItem il in listItems)
            {
                Destroy(il.gameObject);
            }

            listItems.Clear();
        }
    }

    /// <summary>
    /// Returns early, leaving the previous tooltip untouched, for None or when tooltips are off in
    /// preferences. Otherwise adds sections in this order: harvest source, producing buildings,
    /// filter contents, sellable row, research unlocks.
    /// </summary>
    public void ShowItem(ItemType item, BehaviorTarget parentBehaviorTarget)
    {
        if (item == ItemType.None)
        {
            return;
        }

        if (Preferences.GetBoolValue("PrefInterfaceKeyItemTooltips") == false)
        {
            return;
        }

        ResetDisplay();
        Show();
        displayedItem = item;
        itemIcon.sprite = IconManager.SpriteForItem(displayedItem);
        itemLabel.text = TextDisplay.LabelForItem(displayedItem);

        // enable the description text
        itemDescription.enabled = true;

        if (Item.IsResearch(displayedItem))
        {
            itemDescription.text = string.Format("[{0}] {1}", TextDisplay.Text("Research"), TextDisplay.DescriptionForItem(displayedItem));
        }
        else
        {
            itemDescription.text = TextDisplay.DescriptionForItem(displayedItem);
        }

        if (Data.Instance.naturalResources.Contains(displayedItem))
        {
            AddTooltipHeader(IconManager.Instance.itemTooltipHarvestSource, TextDisplay.Text("TooltipHarvestedFrom"));
            AddTooltipItem(IconManager.SpriteForNaturalResource(displayedItem), TextDisplay.LabelForNaturalResource(displayedItem));
        }

        var buildings = Crafting.BuildingsProviding(displayedItem);
        HouseSellData ed;
        // Research items never get a produced-by section.
        if (buildings != null && buildings.Count > 0 && !Item.IsResearch(displayedItem))
        {
            AddTooltipHeader(IconManager.Instance.itemTooltipProducingBuilding, TextDisplay.Text("TooltipProducedBy"));

            foreach (BuildingType t in buildings)
            {
                AddTooltipItem(t);
            }


        }

        // The broad filters Anything, Packable, Sellable and Package list no contents.
        if (Item.IsFilter(displayedItem) &&
            displayedItem != ItemType.FilterAnything &&
            displayedItem != ItemType.FilterPackable &&
            displayedItem != ItemType.FilterSellable &&
            displayedItem != ItemType.FilterPackage)
        {
            // House or market category filters become a grid of items that have sale data.
            if (displayedItem == ItemType.FilterHouseCategories ||
                Item.MatchesFilter(displayedItem, ItemType.FilterMarketCategories))
            {
                HashSet<ItemType> ml = Data.PhysicalItemsInRecursiveFilter(displayedItem);

                if (ml != null && ml.Count > 0)
                {
                    gridGroup.gameObject.SetActive(true);
                    foreach (ItemType t in ml)
                    {
                        AddTooltipMarketItem(t);
                    }

                    // The count includes every row created so far, headers and earlier sections
                    // too, not just grid cells. For example, 7 cells after a produced-by header
                    // and 2 building rows make 10, which gives 10 columns.
                    if (listItems.Count < 10){
                        gridGroup.constraintCount = 5;
                    }
                    else {
                        gridGroup.constraintCount = 10;
                    }
                }
            }
            else if (displayedItem == ItemType.FilterHouseFood || 
                     Item.MatchesFilter(displayedItem, ItemType.FilterMarketFood) ||
                     Item.MatchesFilter(displayedItem, ItemType.FilterMarketGeneralGoods) ||
                     Item.MatchesFilter(displayedItem, ItemType.FilterMarketHospital) ||
                     Item.MatchesFilter(displayedItem, ItemType.FilterMarketSpecialtyGoods))
            {
                // Food and goods categories are listed grouped by happiness tier.
                AddTooltipSatisfactionCategory(displayedItem);
            }
            else
            {
                // Other filters list their items in ascending order of converted value, and the
                // value is recomputed for each row's display.
                HashSet<ItemType> hl = Data.PhysicalItemsInRecursiveFilter(displayedItem);
                if (hl != null)
                {
                    foreach (ItemType t in hl.OrderBy<ItemType, int>((ItemType x) => Item.ConvertedFilterValue(x, displayedItem)).ToList<ItemType>())
                    {
                        var val = Item.ConvertedFilterValue(t, displayedItem);
                        AddTooltipItemIngredient(t, val);
                    }
                }
            }
        }

        if (Data.Instance.houseSellData.TryGetValue(displayedItem, out ed)) {
            AddHouseSupplyRow(ed);
        }

        if (Item.IsResearch(displayedItem))
        {
            List<object> unlocks = Data.UnlocksForResearch(displayedItem);
            if (unlocks.Count > 0)
            {
                AddTooltipHeader(IconManager.Instance.itemTooltipResearchUnlock, TextDisplay.Text("TooltipUnlocks"));
                foreach (object o in unlocks)
                {
                    AddTooltipItem(o);
                }
            }
        }
    }

    public void ShowBuilding(BuildingType buildingType) {
        ResetDisplay();
        Show();
        itemIcon.sprite = IconManager.SpriteForBuilding(buildingType);
        itemLabel.text = TextDisplay.LabelForBuilding(buildingType);

        // enable the description text
        itemDescription.enabled = true;

        itemDescription.text = TextDisplay.DescriptionForBuilding(buildingType);
    }

    public void ShowObject(object obj) {
        ResetDisplay();
        Show();
        itemIcon.sprite = IconManager.GetSprite(obj);
        itemLabel.text = TextDisplay.GetLabel(obj);

        // enable the description text
        itemDescription.enabled = true;

        itemDescription.text = TextDisplay.GetDescription(obj);
    }

    /// <summary>
    /// Hides the description and lists requirements. The exact-type checks mean only boxed
    /// BuildingType, StructureType, ItemType, FarmingAction or RecipeType values get requirement
    /// rows; any other type shows just its icon and label.
    /// </summary>
    public void ShowLockedRequirements(object obj) {
        ResetDisplay();
        Show();
        itemIcon.sprite = IconManager.GetSprite(obj);
        itemLabel.text = TextDisplay.GetLabel(obj);
        itemDescription.enabled = false;

        if (obj.GetType() == typeof(BuildingType)) {
            ShowRequirements(Research.RequirementsForBuilding((BuildingType)obj));
        } else if (obj.GetType() == typeof(StructureType)) {
            ShowRequirements(Research.RequirementsForStructure((StructureType)obj));
        } else if (obj.GetType() == typeof(ItemType)) {
            ShowRequirements(Research.RequirementsForItemCreation((ItemType)obj));
        } else if (obj.GetType() == typeof(FarmingAction)) {
            ShowRequirements(Research.RequirementsForItemFarming((FarmingAction)obj));
        } else if (obj.GetType() == typeof(RecipeType)) {
            Recipe r = Crafting.GetRecipe((RecipeType)obj);
            ShowRequirements(r.requirements);
        }
    }

    /// <summary>
    /// Makes two passes so that base-level and building-count requirements sit under one header
    /// before research requirements under another. Each header appears only if at least one
    /// requirement of its kind exists, and other requirement kinds are ignored.
    /// </summary>
    private void ShowRequirements(List<Requirement> requirementList) {
        bool createdHeader = false;
        foreach (Requirement r in requirementList)
        {
            if (r is RequiredMinBaseLevel ||
                r is RequiredMinBuildingCount)
            {
                if (!createdHeader)
                {
                    AddTooltipHeader(IconManager.Instance.baseBuilding, TextDisplay.Text("TooltipRequiredBuildings"));
                    createdHeader = true;
                }

                AddTooltipItemRequirement(r);
            }
        }

        createdHeader = false;

        foreach (Requirement r in requirementList)
        {
            if (r is RequiredResearch)
            {
                if (!createdHeader)
                {
                    AddTooltipHeader(IconManager.Instance.filterSchoolKnowledge, TextDisplay.Text("TooltipRequiredResearch"));
                    createdHeader = true;
                }

                AddTooltipItemRequirement(r);
            }
        }
    }

    /// <summary>
    /// Headers use a separate prefab but still go into listItems so ResetDisplay destroys them.
    /// </summary>
    public void AddTooltipHeader(Sprite sprite, string text)
    {
        GameObject go;
        go = Instantiate(headerPrefab, transform);
        ItemTooltipListItem il = go.GetComponent<ItemTooltipListItem>();
        il.image.sprite = sprite;
        il.label.text = text;
        listItems.Add(il);
    }

    public void AddTooltipItem(object obj)
    {
        AddTooltipItem(IconManager.GetSprite(obj), TextDisplay.GetLabel(obj));
    }

    public void AddTooltipLabel(ItemType type, string labelText)
    {
        AddTooltipItem(IconManager.SpriteForItem(type), labelText);
    }

    public void AddTooltipItem(Sprite sprite, string labelText)
    {
        ItemTooltipListItem il = GetNewItem();
        il.FormatBasic(sprite, labelText);
    }

    /// <summary>
    /// Shows whether a requirement is met by placing the on or off sprite in the currency slot.
    /// Requirement kinds other than the three handled here add no row.
    /// </summary>
    public void AddTooltipItemRequirement(Requirement r)
    {
        bool isMet = r.IsMet();

        ItemTooltipListItem il;

        if (r is RequiredMinBaseLevel)
        {
            il = GetNewItem();
            il.FormatBasic(IconManager.Instance.baseBuilding, TextDisplay.FormattedString("MenuBuildingLevel", TextDisplay.LabelForBuilding(BuildingType.Base), ((RequiredMinBaseLevel)r).DisplayedLevel()));
            il.FormatSecondary(isMet ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff, string.Empty);
        }
        else if (r is RequiredResearch)
        {
            il = GetNewItem();
            ItemType r1 = ((RequiredResearch)r).requiredResearch;
            il.FormatBasic(IconManager.SpriteForItem(r1), TextDisplay.GetLabel(r1));
            il.currencyImage.enabled = true;
            il.currencyImage.sprite = isMet ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
        }
        else if(r is RequiredMinBuildingCount) {
            il = GetNewItem();
            RequiredMinBuildingCount rr = (RequiredMinBuildingCount)r;
            il.FormatBasic(IconManager.SpriteForBuilding(rr.buildingType), TextDisplay.GetLabel(rr.buildingType));
            il.currencyImage.enabled = true;
            il.currencyImage.sprite = isMet ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
        }
    }

    private ItemTooltipListItem GetNewItem() {
        return GetNewItem(transform);
    }

    /// <summary>
    /// The parent is the panel itself for ordinary rows or gridGroup for market cells.
    /// </summary>
    private ItemTooltipListItem GetNewItem(Transform parent) {
        GameObject go;
        go = Instantiate(listItemPrefab, parent);
        ItemTooltipListItem il = go.GetComponent<ItemTooltipListItem>();
        listItems.Add(il);
        return il;
    }

    public void AddTooltipItemIngredient(ItemType type, int conversionValue)
    {
        ItemTooltipListItem il = GetNewItem();
        il.FormatBasic(IconManager.SpriteForItem(type), TextDisplay.LabelForItem(type));

        // do not append costs with 0 value.
        if (conversionValue > 0)
        {
            il.valueText.text = conversionValue.ToString();
        }
    }

    public void AddTooltipSatisfactionCategory(ItemType satisfactionCategory) {
        // Tiers 1 to 5 are scanned in turn over the recursive item set of displayedItem, so rows
        // come out ordered by maxHappiness. Items without sale data, or with a tier outside 1 to
        // 5, are skipped.
        for (int i = 1; i <= 5; i++) {
            HashSet<ItemType> hl = Data.PhysicalItemsInRecursiveFilter(displayedItem);
            if (hl != null) {
                foreach (ItemType t in hl)
                {
                    HouseSellData d;
                    if (Data.Instance.houseSellData.TryGetValue(t, out d) && d.maxHappiness == i)
                    {
                        ItemTooltipListItem il = GetNewItem();
                        il.image.sprite = IconManager.SpriteForItem(t);
                        il.label.text = TextDisplay.LabelForItem(t);
                        il.LoadSaleValue(new ItemCount(d.coinType, d.goldValue));
                        // Enabled after LoadSaleValue, because that call disables the tertiary
                        // image.
                        il.tertiaryImage.enabled = true;
                        il.tertiaryImage.sprite = IconManager.SpriteForItemTier(i, false);
                        il.tertiaryText.enabled = false;
                    }
                }
            }
        }
    }

    public void AddTooltipMarketItem(ItemType type)
    {
        HouseSellData d;
        // Items without house sell data get no cell, so the grid can hold fewer cells than the
        // filter has items.
        if (Data.Instance.houseSellData.TryGetValue(type, out d))
        {
            ItemTooltipListItem il = GetNewItem(gridGroup.transform);
            il.image.sprite = IconManager.SpriteForItem(type);
            il.label.text = TextDisplay.LabelForItem(type);
            il.LoadSaleValue(new ItemCount(d.coinType, d.goldValue));
        }
    }

    public void AddHouseSupplyRow(HouseSellData d) {
        BuildingType t = d.SellableBuilding();
        // Adds the sellable header and row only when SellableBuilding returns something other than
        // None.
        if (t != BuildingType.None)
        {
            AddTooltipHeader(IconManager.Instance.itemTooltipSellableValue, TextDisplay.Text("TooltipSellable"));
            ItemTooltipListItem il = GetNewItem();
            il.label.text = TextDisplay.LabelForBuilding(t);
            il.image.sprite = IconManager.SpriteForBuilding(t);
            il.LoadSaleValue(new ItemCount(d.coinType, d.goldValue));
        }
    }

    public void AddSellableAtRow(SaleData d) {
        ItemTooltipListItem il = GetNewItem();

        // A category matching none of the five branches stays None, yet the row is still added
        // with None's label and icon.
        BuildingType buildingType = BuildingType.None;
        if (d.sellCategory == ItemType.FilterMarketFood) {
            buildingType = BuildingType.Market;
        }
        else if (d.sellCategory == ItemType.FilterMarketGeneralGoods)
        {
            buildingType = BuildingType.GeneralGoods;
        }
        else if (d.sellCategory == ItemType.FilterMarketHospital)
        {
            buildingType = BuildingType.Hospital;
        }
        else if (d.sellCategory == ItemType.FilterMarketSpecialtyGoods)
        {
            buildingType = BuildingType.SpecialtyGoods;
        }
        else if (d.sellCategory == ItemType.FilterCategorySpecialtyGourmet)
        {
            buildingType = BuildingType.FancyFoods;
        }

        il.label.text = TextDisplay.LabelForBuilding(buildingType);
        il.image.sprite = IconManager.SpriteForBuilding(buildingType);
        il.LoadSaleValue(new ItemCount(d.currencyType, d.currencyAmount));
    }
}
