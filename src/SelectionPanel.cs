/*
 * Builds the side panel that describes whichever world entity the cursor has selected.
 * Show(CursorTarget) picks one entity, then Show(WorldEntity) clears the previous contents with
 * ResetToDefault. It then draws inventory sections for behavior targets, followed by config
 * controls chosen by the target's concrete type. Every section is a StatusGroup created under
 * rootLayoutGroup by AddStatusGroup. Widgets made for the current target go into gridItems so
 * selection can be tracked. Delegate subscriptions go into delegateUnsubscribers so the next
 * rebuild detaches them. The happiness group is built once and kept across rebuilds; it is only
 * hidden, refilled and moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SelectionPanel : MenuPanel
{
    public GameObject headerSection;
    public Text headerText;
    public GameObject triggerTypeGridItemPrefab;
    public GameObject inventoryGridItemPrefab;
    public GameObject chargeProgressItemPrefab;
    public GameObject happinessSummaryItemPrefab;
    public GameObject labelGridItemPrefab;
    public GameObject powerConsumerListItemPrefab;
    public GameObject workerAssignmentButtonPrefab;
    /// <summary>
    /// Widgets created for the current target; emptied by every rebuild and scanned by
    /// SelectedGridItem and SelectGridItem.
    /// </summary>
    List<GridItem> gridItems;
    /// <summary>
    /// Happiness summary items that belong to the persistent happiness group, so ResetToDefault
    /// never clears this list.
    /// </summary>
    List<GridItem> cachedGridItems;
    /// <summary>
    /// Removes delegate subscriptions made by widgets of the current target; run on each rebuild.
    /// </summary>
    List<Action> delegateUnsubscribers = new List<Action>();
    /// <summary>
    /// Parent of every status group; on each rebuild all its children are destroyed except the
    /// header section and the cached happiness group.
    /// </summary>
    public LayoutGroup rootLayoutGroup;
    public GameObject gridInventoryStatusGroup;
    public GameObject statusGroupPrefab;
    public GameObject statusGroupGridPrefab;


    /// <summary>
    /// Entity currently described; Show with an unassigned cursor target sets it to null, which
    /// turns Refresh into a no-op.
    /// </summary>
    public WorldEntity target;
    /// <summary>
    /// Both lists are created here, and the rebuild and selection methods rely on them existing.
    /// </summary>
    void Awake()
    {
        gridItems = new List<GridItem>();
        cachedGridItems = new List<GridItem>();
    }

    /// <summary>
    /// True only when there is a target, it is the same entity, and the panel is active in the
    /// hierarchy; a hidden panel that still holds the entity returns false.
    /// </summary>
    public bool IsShowing(WorldEntity otherObject)
    {
        return null != target && target == otherObject && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Redraws every section from scratch for the same target rather than updating widgets in
    /// place.
    /// </summary>
    public void Refresh()
    {
        if (null != target)
        {
            Show(target);
        }

    }

    public override void Hide()
    {
        base.Hide();
    }



    /// <summary>
    /// Priority order is behavior target, then overlay structure, then the underlying structure. An
    /// assigned cursor target with none of the three leaves the panel unchanged.
    /// </summary>
    public void Show(CursorTarget targetToShow)
    {
        // A missing or unassigned cursor target clears target before hiding, so IsShowing and
        // Refresh stop referring to the old entity.
        if (null == targetToShow || true != targetToShow.isAssigned)
        {


            target = null;
            Hide();
            return;
        }

        if (null != targetToShow.behaviorTarget)
        {
            Show(targetToShow.behaviorTarget);
        }
        else if (null != targetToShow.overlayStructure)
        {
            Show(targetToShow.overlayStructure);
        }
        else if (null != targetToShow.structure)
        {
            Show(targetToShow.structure);
        }
    }

    /// <summary>
    /// Clears everything built for the previous target. Unity's Destroy takes effect at the end of
    /// the frame, so the old children stay under the layout group until then.
    /// </summary>
    private void ResetToDefault()
    {
        foreach (Transform child in rootLayoutGroup.transform)
        {
            // The header section lives under the same layout group and is reused for every target.
            if (child.gameObject == headerSection) { continue; }
            // The happiness group is reused across targets, and its items are still referenced
            // from cachedGridItems.
            if (null != cachedHappinessGroup && child.gameObject == cachedHappinessGroup.gameObject) { continue; }
            Destroy(child.gameObject);
        }

        // Detach the old widgets from the slot and growth delegates before they are dropped, so
        // model changes stop calling Refresh on them.
        foreach (Action unsubscribe in delegateUnsubscribers) { unsubscribe(); }
        delegateUnsubscribers.Clear();

        gridItems.Clear();
    }


    /// <summary>
    /// Configures panel contents to describe the requested target
    /// </summary>
    public void Show(WorldEntity targetToShow)
    {
        // A null entity only hides the panel; target is not reassigned here.
        if (targetToShow == null)
        {
            Hide(); return;
        }

        // Hidden up front; only the Market and House paths of the Building config grid switch it
        // back on.
        if (null!=cachedHappinessGroup)
        {
            cachedHappinessGroup.gameObject.SetActive(false);
        }

        target = targetToShow;

        // Order: show the panel, set the title, then clear the old sections before any new group
        // is added.
        Show();
        headerText.text = targetToShow.Title();
        ResetToDefault();

        // Inventory sections are drawn first. Control then falls through to the config checks
        // below, so a target that is also a Building or Structure gets its config sections
        // underneath the inventory.
        if (target is BehaviorTarget)
        {
            BehaviorTarget b = (BehaviorTarget)target;
            if (b is Base)
            {
                DrawInventoryAsIconGrid(b);
                
            }
            else if (b is Market)
            {
                DrawMarketInventory(b);
                
            }
            else if (b is ItemSource)
            {
                ItemSource s = (ItemSource)b;
                // A fully grown source, or one harvestable while empty, shows its slots; otherwise
                // a single growth-progress row is shown instead.
                if (s.IsGrown() || s.isHarvestableWhenEmpty)
                {
                    DrawInventoryAsSlots(b);
                }
                else
                {
                    DrawItemSourceGrowth(s);
                }

                // An item source standing on a farm tile also shows the tile's water and
                // fertilizer bars below its own section.
                if (null!=s.block.structure && s.block.structure.type==StructureType.FarmTile)
                {
                    ShowFarmTileDetails((FarmTile)s.block.structure);
                }
            }
            else if (b is House)
            {
                DrawInventoryAsIconGrid(b);
            }
            else
            {
                DrawInventoryAsSlots(b);
            }
        }

        // Each matching branch returns, so the first type that fits here decides the config
        // section, and the later checks are skipped.
        if (target is Building)
        {
            ShowConfigGrid((Building)target);
            return;
        }

        if (target is ItemConveyor)
        {
            ShowConfigGrid((ItemConveyor)target);
            return; 
        }

        if (target is FarmTile)
        {
            ShowFarmTileDetails((FarmTile)target);
            return;
        }

        if (target is Structure)
        {
            ShowConfigGrid((Structure)target);
        }


    }

    /// <summary>
    /// One list group headed with the farm tile label, holding a water bar and then a fertilizer
    /// bar.
    /// </summary>
    void ShowFarmTileDetails(FarmTile farmTile)
    {
        StatusGroup farmGroup = AddStatusGroup(TextDisplay.LabelForStructureType(StructureType.FarmTile), false);
        AddChargeProgress(farmTile.waterAmount, farmGroup);
        AddChargeProgress(farmTile.fertilizerAmount, farmGroup);
    }

    /// <summary>
    /// Shows only filled slots, then pads with empty icons up to four. For example, two filled
    /// slots give two item icons plus two empty ones, while six filled slots give six icons and no
    /// padding.
    /// </summary>
    void DrawMarketInventory(BehaviorTarget b)
    {
        StatusGroup invGroup = AddStatusGroup(TextDisplay.Text("Inventory"), true);
        int slotsWithItems = 0;
        for (int i = 0; i < b.inventory.SlotCount(); i++)
        {
            ItemSlot slot = b.inventory.SlotAtIndex(i);
            if (slot.filledItemType == ItemType.None) { continue; }
            PlayerInventoryItem item = (PlayerInventoryItem)Menu.AddPlayerInventoryGridItem(invGroup.layoutGroup);
            item.LoadItem(slot.filledItemType, slot.itemCount);
            gridItems.Add(item);
            ++slotsWithItems;

        }

        // Continues the count from the filled slots, so nothing is added once four or more icons
        // exist.
        for (; slotsWithItems < 4; ++slotsWithItems)
        {
            PlayerInventoryItem item = (PlayerInventoryItem)Menu.AddPlayerInventoryGridItem(invGroup.layoutGroup);
            item.LoadEmpty();
            gridItems.Add(item);
        }
    }



    /// <summary>
    /// Unlike the market view, every slot gets an icon in slot order, including empty ones;
    /// LoadSlot decides how each is drawn.
    /// </summary>
    void DrawInventoryAsIconGrid(BehaviorTarget b)
    {
        StatusGroup invGroup = AddStatusGroup(TextDisplay.Text("Inventory"), true);

        for (int i = 0; i < b.inventory.SlotCount(); i++)
        {
            ItemSlot slot = b.inventory.SlotAtIndex(i);

            PlayerInventoryItem item = (PlayerInventoryItem)Menu.AddPlayerInventoryGridItem(invGroup.layoutGroup);
            gridItems.Add(item);
            item.LoadSlot(slot);

        }
    }


    /// <summary>
    /// Single list row showing growth for a source that is not yet ready to harvest.
    /// </summary>
    void DrawItemSourceGrowth(ItemSource s)
    {
        StatusGroup invGroup = AddStatusGroup(TextDisplay.Text("GrowthProgress"), false);
        GridItem itemObject = Menu.InstantiatedGridItem(inventoryGridItemPrefab, invGroup);
        
        InventoryGridItem newItem = (InventoryGridItem)itemObject;
        gridItems.Add(newItem);
        newItem.LoadGrowthProgress(s);
        // The growth widget subscribes to the source here; the subscription is removed on the next
        // rebuild.
        s.onGrowthChangedDelegate += itemObject.Refresh;
        // Both lambdas capture the same itemObject, and delegates built from the same method group
        // on the same instance compare equal, so the -= in the unsubscriber removes exactly this
        // subscription.
        delegateUnsubscribers.Add(() => s.onGrowthChangedDelegate -= itemObject.Refresh);



    }
    /// <summary>
    /// Separate BehaviorTarget inventory into slots by type and display as grids, or directly
    /// </summary>
    void DrawInventoryAsSlots(BehaviorTarget b)
    {
      

        // Groups appear in this fixed order; a slot type with no slots is skipped inside
        // DrawSlotGroup, so only populated types get a header.
        DrawSlotGroup(b, SlotType.Input);

        DrawSlotGroup(b, SlotType.Output);

        DrawSlotGroup(b, SlotType.Storage);

        DrawSlotGroup(b, SlotType.Resource);

        DrawSlotGroup(b, SlotType.Utility);

        DrawSlotGroup(b, SlotType.WorkerTransport);
        DrawSlotGroup(b, SlotType.WorkerTransportDedicated);

    }

    /// <summary>
    /// Makes two passes over the slot list: the first counts slots of this type to choose a layout,
    /// and the second builds one widget per slot.
    /// </summary>
    void DrawSlotGroup(BehaviorTarget b, SlotType itemSlotType)
    {
        int slotCount = 0;
        foreach (ItemSlot i in b.inventory.itemSlotList.itemSlots)
        {
            if (i.baseSlotType == itemSlotType)
            {
                ++slotCount;
            }
        }

        if (slotCount == 0) { return; }//no draw

        // Item agents always use list rows; otherwise the inventory's own flag forces a grid, and
        // failing that more than four slots switch to a grid. For example, three storage slots
        // give list rows, and five give a grid.
        bool drawAsGrid;
        if (b is ItemAgent)
        {
            drawAsGrid = false;
        }
        else if (b.inventory.drawAsGrid == true)
        {
            drawAsGrid = true;
        }
        else if (slotCount > 4)
        {
            drawAsGrid = true;
        }
        else
        {
            drawAsGrid = false;
        }


        StatusGroup invGroup;
        if (drawAsGrid)
        {
            invGroup = AddStatusGroup(TextDisplay.LabelForSlotType(itemSlotType), true);
        }
        else
        {
            invGroup = AddStatusGroup(TextDisplay.LabelForSlotType(itemSlotType), false);
        }

        // AddStatusGroup returns null when the instantiated prefab has no StatusGroup; the slots
        // are then left undrawn.
        if (null == invGroup) { return; }//invalid

        foreach (ItemSlot s in b.inventory.itemSlotList.itemSlots)
        {
            if (s.baseSlotType == itemSlotType)
            {



                if (drawAsGrid)
                {
                    PlayerInventoryItem gridItem = (PlayerInventoryItem)Menu.AddPlayerInventoryGridItem(invGroup.layoutGroup);
                    // Prefers the item actually in the slot and falls back to the slot's
                    // designated type, so an empty designated slot still shows an icon.
                    ItemType displayItem = s.filledItemType != ItemType.None ? s.filledItemType : s.designatedItemType;

                    gridItems.Add(gridItem);

                    // Output slots in a grid show the item and count directly; every other slot
                    // type goes through LoadSlot.
                    if (s.baseSlotType == SlotType.Output)
                    {
                        gridItem.LoadItem(displayItem, s.itemCount);
                    }
                    else
                    {
                        gridItem.LoadSlot(s);
                    }

                }
                else
                {
                    InventoryGridItem newItem = (InventoryGridItem)Menu.InstantiatedGridItem(inventoryGridItemPrefab, invGroup);

                    gridItems.Add(newItem);

                    // GetComponent returns null when the behavior target has no Building
                    // component, so the row's parentBuilding may be null.
                    newItem.parentBuilding = b.GetComponent<Building>();
                    newItem.LoadItemSlot(s);
                    // Row items follow slot changes through this delegate; the subscription is
                    // removed on the next rebuild.
                    s.onChangedDelegate += newItem.Refresh;
                    delegateUnsubscribers.Add(() => s.onChangedDelegate -= newItem.Refresh);

                }
            }
        }
    }

    /// <summary>
    /// Checks the current target's widgets first. It then checks the happiness items, counting only
    /// those active in the hierarchy, because hidden happiness items can still carry a selection
    /// flag.
    /// </summary>
    public GridItem SelectedGridItem()
    {
        if (null==this.gridItems) { return null; }
        foreach (GridItem gridItem in this.gridItems)
        {
            if (gridItem.isSelected) { return gridItem; }
        }

        foreach (GridItem gridItem in cachedGridItems)
        {
            if (gridItem.gameObject.activeInHierarchy && gridItem.isSelected) { return gridItem; }
        }

        return null;
    }

    /// <summary>
    /// Marks exactly one widget as selected across both lists and deselects the rest. An element
    /// found in neither list clears every selection. Cached happiness items are updated even while
    /// hidden.
    /// </summary>
    public void SelectGridItem(InteractiveMenuElement g)
    {
        if (null==this.gridItems) { return; }

        foreach (GridItem gridItem in this.gridItems)
        {
            gridItem.SetSelectionState(gridItem == g);
        }

        foreach (GridItem gridItem in cachedGridItems)
        {
            gridItem.SetSelectionState(gridItem == g);
        }
    }

    
    /// <summary>
    /// Determines which config controls to show and instantiates them in the correct container
    /// </summary>
    void ShowConfigGrid(Building b)
    {
        // Sections are added in a fixed order: item filter, workers, temple toggle, mana power,
        // mana boosts, steam, market links and happiness, market status or house happiness, then
        // power use and production. Market types never get the filter control.
        if (b.itemFilter != null && !Building.IsMarket(b.type))
        {
            StatusGroup progressGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, progressGroup);

            gridItems.Add(item);

            ConfigurableItem triggerWrapper = new ConfigurableItem();
            item.Load(b.itemFilter, triggerWrapper);

            // The flag is set after Load, on the same wrapper instance that Load was given.
            if (b.itemFilter.isFixed)
            {
                triggerWrapper.overrideToEconomyPanel = true;
            }
        }

        if (Building.WorkerCapMax(b.type) > 0)
        {
            // Passing a null header hides the group's header, so the worker control sits in an
            // untitled section.
            WorkerAssignmentButton workerButton = Instantiate(workerAssignmentButtonPrefab, AddStatusGroup(null).transform).GetComponent<WorkerAssignmentButton>();
            workerButton.parentBuilding = b;
            workerButton.addButton.onClick.AddListener(workerButton.OnAddButtonPressed);
            workerButton.removeButton.onClick.AddListener(workerButton.OnRemoveButtonPressed);
            workerButton.UpdateDisplay();
        }

        if (b is OmniTemple)
        {
            OmniTemple temple = (OmniTemple)b;
            AddActiveToggle(temple.autoCollect, TextDisplay.LabelForRecipeType(RecipeType.CollectOmniTempleBonus));
        }

        StatusGroup manaPowerGroup = null;
        // The mana power group is created lazily on the first visible value, so a building with no
        // visible mana values gets no empty header.
        foreach (ItemType t in Data.ItemsInFilter(ItemType.FilterLinkableManaPower))
        {
            ProgressValue value = b.ProgressValueForElement(t);
            if (null == value || Research.IsProgressValueVisible(value) == false) { continue; }
            if (null == manaPowerGroup) { manaPowerGroup = AddStatusGroup(TextDisplay.Text("MenuManaPower")); }

            ProgressValue p = (ProgressValue)b.ProgressValueForElement(t);
            AddChargeProgress(p, manaPowerGroup);
        }

        StatusGroup boostGroup = null ;
        // Same lazy pattern as mana power: the boost group appears only if at least one boost
        // value exists and is visible.
        foreach (ItemType t in Data.ItemsInFilter(ItemType.FilterLinkableManaBoosts))
        {
            ProgressValue value = b.ProgressValueForElement(t);
            if (null == value || Research.IsProgressValueVisible(value) == false) { continue; }
            if (null == boostGroup) { boostGroup = AddStatusGroup(TextDisplay.Text("MenuManaBoosters")); }

            AddChargeProgress(b.ProgressValueForElement(t), boostGroup);
        }

        StatusGroup steamGroup = null;
        if (null!=b.progressValueSteam)
        {
            steamGroup = AddStatusGroup(TextDisplay.Text("MenuSteamPower"));
            AddChargeProgress(b.progressValueSteam, steamGroup);
        }

        // The market view shows a linked-house count label, then the shared happiness group. That
        // group is filtered to the categories this market type supplies, and each shown item is
        // loaded with the market.
        if (b is Market)
        {
            Market market = (Market)b;
            StatusGroup marketGroup = AddStatusGroup(TextDisplay.Text("LinkedTo"));
            GridItem gridItem = Menu.InstantiatedGridItem(labelGridItemPrefab, marketGroup);
            gridItems.Add(gridItem);
            gridItem.iconImage.sprite = IconManager.Instance.house;
            gridItem.buttonText.text = market.linkedHouses.Count().ToString();


            // Builds the happiness group the first time any market or house is shown; later calls
            // reuse it.
            ConfirmCachedHappinessGroup();

            foreach (HappinessSummaryItem summaryItem in cachedHappinessGroup.childGridItems)
            {
                if (Data.IsCategorySuppliedByMarketType(summaryItem.displayCategory, b.type))
                {
                    summaryItem.gameObject.SetActive(true);
                    summaryItem.LoadMarket(market);
                }
                else
                {
                    summaryItem.gameObject.SetActive(false);
                }
            }

            // The persistent group keeps its old sibling position, so it is moved below the groups
            // just created before being shown again.
            cachedHappinessGroup.transform.SetAsLastSibling();
            cachedHappinessGroup.gameObject.SetActive(true);
        }

        if (null!=b.itemConsumer)
        {
            if (b is Market)
            {
                StatusGroup marketGroup = AddStatusGroup(TextDisplay.Text("MarketStatus"), false);
                Market market = (Market)b;
                ChargeProgressItem chargeProgressItem = Menu.InstantiatedGridItem(chargeProgressItemPrefab, marketGroup) as ChargeProgressItem;
                chargeProgressItem.LoadProgress(market.tierProgress);

                // Below tier 5 the bar text reads current upgrades over the next requirement,
                // taken at index tier minus one. For example, at tier 2 with 3 upgrades and
                // marketTierRequirements[1] equal to 6, it shows "3/6". At tier 5 or more only the
                // count is shown.
                int marketTier = market.MaxTier();
                if (marketTier < 5)
                {
                    int reqIndex = marketTier - 1;
                    int requiredUpgrades = Data.Instance.marketTierRequirements[reqIndex];

                    chargeProgressItem.buttonText.text = string.Format("{0}/{1}", market.derivedLinkedHouseUpgrades, requiredUpgrades);
                }
                else
                {
                    chargeProgressItem.buttonText.text = market.derivedLinkedHouseUpgrades.ToString();
                }

                GridItem maxTierLabel = Menu.InstantiatedGridItem(labelGridItemPrefab, marketGroup);
                maxTierLabel.iconImage.sprite = IconManager.SpriteForItemTier(marketTier, false);
                maxTierLabel.buttonText.text = TextDisplay.FormattedKeyValue("MaxTier", marketTier.ToString());

                // Bare object with a 4-unit minimum height that separates the tier rows from the
                // per-resource bars below.
                GameObject spacer = new GameObject();
                spacer.transform.SetParent(marketGroup.layoutGroup.transform);
                LayoutElement le = spacer.AddComponent<LayoutElement>();
                le.minHeight = 4f;


                // One bar per consumed resource, split into as many segments as its max value and
                // kept unfaded when empty.
                foreach (var kvp in b.itemConsumer.resourceValues)
                {
                    ChargeProgressItem chargeProgressItem2 = Menu.InstantiatedGridItem(chargeProgressItemPrefab, marketGroup) as ChargeProgressItem;
                    chargeProgressItem2.fadeItemWhenEmpty = false;
                    chargeProgressItem2.LoadProgress(kvp.Value);
                    chargeProgressItem2.SetNumSegments(kvp.Value.maxValue);
                }


            }
            else if (b is House)
            {
                // Houses show all five happiness categories, each loaded with the house, unlike
                // markets, which hide unsupplied ones.
                ConfirmCachedHappinessGroup();

                foreach (HappinessSummaryItem summaryItem in cachedHappinessGroup.childGridItems)
                {
                    summaryItem.gameObject.SetActive(true);
                    summaryItem.LoadHouse((House)b);
                }

                cachedHappinessGroup.transform.SetAsLastSibling();
                cachedHappinessGroup.gameObject.SetActive(true);
               
            }

        }

        if (null != b.powerConsumer)
        {
            StatusGroup power = AddStatusGroup(TextDisplay.Text("Power"));
            AddPowerProgress(b.powerConsumer, power);
        }

        if (null != b.powerProducer)
        {
            StatusGroup power = AddStatusGroup(TextDisplay.Text("Production"));
            AddPowerProgress(b.powerProducer, power);
        }

    }

    /// <summary>
    /// Created lazily under rootLayoutGroup and skipped by ResetToDefault, so it outlives
    /// individual targets; Show hides it at the start of each rebuild.
    /// </summary>
    StatusGroup cachedHappinessGroup;

    /// <summary>
    /// Fills the group once with five category items in a fixed order. Later calls only confirm
    /// that it exists.
    /// </summary>
    void ConfirmCachedHappinessGroup()
    {
        if (null == cachedHappinessGroup)
        {
            cachedHappinessGroup= AddStatusGroup(TextDisplay.Text("Happiness"), false);
            AddHappinessForCategory(ItemType.FilterMarketFood, cachedHappinessGroup);
            AddHappinessForCategory(ItemType.FilterMarketGeneralGoods, cachedHappinessGroup);
            AddHappinessForCategory(ItemType.FilterMarketHospital, cachedHappinessGroup);
            AddHappinessForCategory(ItemType.FilterCategorySpecialtyGourmet, cachedHappinessGroup);
            AddHappinessForCategory(ItemType.FilterMarketSpecialtyGoods, cachedHappinessGroup);
        }

    }




    /// <summary>
    /// Subscription order matters: SelectGridItem runs before the happiness display recalculation,
    /// because delegates fire in the order they were added. The item is tracked in cachedGridItems,
    /// not gridItems, and these subscriptions are not recorded for removal on rebuild.
    /// </summary>
    void AddHappinessForCategory(ItemType t, StatusGroup parentGroup)
    {
        HappinessSummaryItem item = Menu.InstantiatedGridItem(happinessSummaryItemPrefab, parentGroup) as HappinessSummaryItem;
        item.iconImage.sprite = IconManager.SpriteForItem(t);
        item.isClickable = true;
        item.displayCategory = t;
        item.onSelectedDelegate += SelectGridItem;
        item.onSelectedDelegate += Menu.Instance.CalcHappinessDisplayState;
        item.onHoverDelegate += Menu.Instance.CalcHappinessDisplayState;
        item.onHoverOutDelegate += Menu.Instance.CalcHappinessDisplayState;
        cachedGridItems.Add(item);
    }





    /// <summary>
    /// Determines which config controls to show and instantiates them in the correct container
    /// </summary>
    void ShowConfigGrid(ItemConveyor c)
    {
        if (c.itemFilter != null)
        {
            StatusGroup f = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, f);
            gridItems.Add(item);
            item.Load(c.itemFilter, new ConfigurableItem());
        }
    }

    /// <summary>
    /// Determines which config controls to show and instantiates them in the correct container
    /// </summary>
    void ShowConfigGrid(Structure s)
    {
        if (s is LogicStructure)
        {
            LogicStructure ls = s as LogicStructure;
            if (null != ls.activeState)
            {
                // AddActiveToggle localizes the key itself, so the raw key is passed here.
                AddActiveToggle(ls.activeState, "ActiveState");
            }

            if (null != ls.boolValue)
            {
                AddActiveToggle(ls.boolValue, "MenuSetValue");
            }
        }


        // A logic gate's type selector is loaded with the gate itself rather than one of its
        // properties.
        if (s.type == StructureType.LogicGate)
        {
            LogicGate gate = s as LogicGate;


            StatusGroup triggerGroup = AddStatusGroup(TextDisplay.Text("LogicType"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, triggerGroup);
            gridItems.Add(item);
            item.Load(gate, new ConfigurableLogicType());
            return;
        }

        if (s.type == StructureType.LogicFunctionCounter)
        {
            LogicFunctionCounter counter = (LogicFunctionCounter)s;
          
            StatusGroup triggerGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, triggerGroup);
            gridItems.Add(item);
            item.Load(counter.floatValue, new ConfigurableFloat());
            return;
        }

        if (s is LogicFunctionNumber)
        {
            LogicFunctionNumber i = (LogicFunctionNumber)s;

            StatusGroup triggerGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, triggerGroup);
            gridItems.Add(item);
            item.Load(i.floatValue, new ConfigurableFloat());
            return;
        }

        if (s is LogicFunctionGate)
        {
            LogicFunctionGate gate = (LogicFunctionGate)s;
            AddActiveToggle(gate.isGateOpen, "MenuSetValue");
            return;
        }

        // Math functions get two sections: the operation selector, then the comparison value.
        if (s.type == StructureType.LogicFunctionMath)
        {
            LogicFunctionMath op = (LogicFunctionMath)s;
            StatusGroup comparisonGroup = AddStatusGroup(TextDisplay.Text("MathFunction"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, comparisonGroup);
            gridItems.Add(item);
            item.Load(op, new ConfigurableMathFunction());


            StatusGroup valueGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
            TriggerTypeGridItem valueItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, valueGroup);
            gridItems.Add(valueItem);
            valueItem.Load(op.comparatorValue, new ConfigurableFloat());

            return;


        }


        if (s.type == StructureType.LogicFunctionTimer)
        {
            LogicFunctionTimer timer = (LogicFunctionTimer)s;

            StatusGroup triggerGroup = AddStatusGroup(TextDisplay.Text("MenuTimerDuration"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, triggerGroup);
            gridItems.Add(item);
            item.Load(timer.maxTime, new ConfigurableFloat());
            return;
        }

        // Sensors get three sections in order: threshold value, grid offset, and item filter.
        if (s.type == StructureType.InventorySensor)
        {
            InventorySensor sensor = (InventorySensor)s;



            StatusGroup valueGroup = AddStatusGroup(TextDisplay.Text("MenuSetValue"));
            TriggerTypeGridItem valueItem2 = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, valueGroup);
            gridItems.Add(valueItem2);
            valueItem2.Load(sensor.floatValue, new ConfigurableFloat());


            StatusGroup offsetGroup = AddStatusGroup(TextDisplay.Text("Offset"));
            TriggerTypeGridItem offsetItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, offsetGroup);
            gridItems.Add(offsetItem);
            offsetItem.Load(sensor, new ConfigurableGridPos());

            StatusGroup sensorItemGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem itemGridItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, sensorItemGroup);
            gridItems.Add(itemGridItem);
            itemGridItem.Load(sensor.itemFilter, new ConfigurableItem());
            return;
        }

        // Agent triggers get trigger type, grid offset, and item filter, with the trigger object
        // backing the first two.
        if (s.type == StructureType.AgentTrigger)
        {
            AgentTrigger trigger = (AgentTrigger)s;
            StatusGroup comparisonGroup = AddStatusGroup(TextDisplay.Text("Trigger"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, comparisonGroup);
            gridItems.Add(item);
            item.Load(trigger, new ConfigurableTriggerType());

            StatusGroup offsetGroup = AddStatusGroup(TextDisplay.Text("Offset"));
            TriggerTypeGridItem valueItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, offsetGroup);
            gridItems.Add(valueItem);
            valueItem.Load(trigger,new ConfigurableGridPos());

            StatusGroup triggerItemGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem triggerItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, triggerItemGroup);
            gridItems.Add(triggerItem);
            triggerItem.Load(trigger.itemFilter, new ConfigurableItem());
            return;
        }


        if (s is PathLogicStructure)
        {
            StatusGroup filterGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, filterGroup);
            gridItems.Add(item);
            item.Load(((PathLogicStructure)s).itemFilter, new ConfigurableItem());
            return;
        }

        if (s is OmniConnector)
        {
            StatusGroup filterGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, filterGroup);
            gridItems.Add(item);
            item.Load(((OmniConnector)s).itemFilter, new ConfigurableItem());

            StatusGroup accessGroup = AddStatusGroup(TextDisplay.Text("AccessType"));
            TriggerTypeGridItem accessItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, accessGroup);
            gridItems.Add(accessItem);
            accessItem.Load(((OmniConnector)s).accessType, new ConfigurableAccess());
            return;
        }


        if (s is ManaConnector)
        {
            StatusGroup accessGroup = AddStatusGroup(TextDisplay.Text("AccessType"));
            TriggerTypeGridItem accessItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, accessGroup);
            gridItems.Add(accessItem);
            accessItem.Load(((ManaConnector)s).accessType, new ConfigurableAccess());
            return;
        }

        if (s.type == StructureType.Grabber)
        {
            StatusGroup filterGroup = AddStatusGroup(TextDisplay.Text("ItemFilter"));
            TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, filterGroup);
            gridItems.Add(item);
            item.Load(((Grabber)s).itemFilter, new ConfigurableItem());
            return;
        }

        if (s.type == StructureType.RailStop)
        {
            RailStop stop = (RailStop)s;
            StatusGroup accessGroup = AddStatusGroup(TextDisplay.Text("AccessType"));
            TriggerTypeGridItem accessItem = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, accessGroup);
            gridItems.Add(accessItem);
            accessItem.Load(stop.accessType, new ConfigurableAccess());
            return;
        }
       
    }

    /// <summary>
    /// Wraps one boolean property in a titled list group with an active-state toggle.
    /// </summary>
    void AddActiveToggle(PropertyItem<bool> propertyItem, string headerLocalizationKey)
    {
        StatusGroup triggerGroup = AddStatusGroup(TextDisplay.Text(headerLocalizationKey));
        TriggerTypeGridItem item = (TriggerTypeGridItem)Menu.InstantiatedGridItem(triggerTypeGridItemPrefab, triggerGroup);
        gridItems.Add(item);
        item.Load(propertyItem, new ConfigurableActiveState());
    }

    /// <summary>
    /// Default layout is the list prefab, not the grid.
    /// </summary>
    StatusGroup AddStatusGroup(string header)
    {
        return AddStatusGroup(header, false);
    }

    /// <summary>
    /// Instantiates the grid or list prefab under rootLayoutGroup. A null or empty header hides the
    /// header section and leaves the object's default name; any other header is used both as the
    /// title and in the object name. When the prefab lacks a StatusGroup it logs the target and
    /// returns null.
    /// </summary>
    StatusGroup AddStatusGroup(string header, bool isGrid)
    {
        StatusGroup p = Instantiate<GameObject>(isGrid ? statusGroupGridPrefab : statusGroupPrefab, rootLayoutGroup.transform).GetComponent<StatusGroup>();
        if (null == p)
        {
            Debug.LogError("Null status group when updating building " + target);
            return null;
        }
        if (null == header || header.Length == 0)
        {
            p.headerSection.SetActive(false);
        }
        else
        {
            p.name = "Status Group " + header;
            p.headerText.text = header;
        }

        return p;
    }

    void AddChargeProgress(ProgressValue p, StatusGroup parentGroup)
    {
        ChargeProgressItem item = Menu.InstantiatedGridItem(chargeProgressItemPrefab, parentGroup) as ChargeProgressItem;
        item.LoadProgress(p);
    }

    void AddPowerProgress(PowerConsumer c, StatusGroup parentGroup)
    {
        PowerConsumerListItem item = Menu.InstantiatedGridItem(powerConsumerListItemPrefab, parentGroup) as PowerConsumerListItem;
        item.LoadPowerConsumer(c);
    }

    void AddPowerProgress(PowerProducer p, StatusGroup parentGroup)
    {
        PowerConsumerListItem item = Menu.InstantiatedGridItem(powerConsumerListItemPrefab, parentGroup) as PowerConsumerListItem;
        item.LoadPowerProducer(p);
    }

    /// <summary>
    /// Classifies the panel as a background overlay.
    /// </summary>
    public override MenuClassification IsModal()
    {
        return MenuClassification.BackgroundOverlay;
    }




}
