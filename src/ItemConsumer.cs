/*
 * Tracks happiness bars per category for a Unity object, drains them over game time and decides
 * which inventory item to consume next. Awake creates the collections. Configure or ConfigureHouse
 * then fills resourceValues with one ProgressValueHappiness per category, and maps each concrete
 * item of a filter category to that same bar in physicalItemLookup. DepleteSupply drains the
 * unlocked bars and sets didStateChange. TryConsumeFromInventory picks an item by trying the
 * emptiest bars first and checking CanConsume, and SupplySatisfactionBars raises the bars that a
 * sold item fulfils.
 */
using System;
using System.Collections.Generic;
using CityBoard.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

public class ItemConsumer : MonoBehaviour {
    public ItemType supplyGroup;
    /// <summary>
    /// Keyed by category as configured, with each bar held here once, so depletion and consumption
    /// iterate over this map.
    /// </summary>
    public Dictionary<ItemType, ProgressValueHappiness> resourceValues;
    /// <summary>
    /// Maps both the filter category and every physical item in it to the same bar object, so a
    /// lookup by a concrete item reaches its category's bar.
    /// </summary>
    public Dictionary<ItemType, ProgressValueHappiness> physicalItemLookup;

    private float[] consumptionRates;
    private int maxConsumptionIndex;

    public bool didStateChange = false;
    public int frameHappinessCalculated = 0;
    
    /// <summary>
    /// Reused scratch set of the bar types already tried during one TryConsumeFromInventory call;
    /// it is cleared when that call starts.
    /// </summary>
    private HashSet<ItemType> consumptionAttempts;

    /// <summary>
    /// Configure, ConfigureHouse and every lookup use these collections, so Awake must run before
    /// them; all three compare ItemType keys with ItemEqualityComparer.
    /// </summary>
    void Awake() {
        resourceValues = new Dictionary<ItemType, ProgressValueHappiness>(new ItemEqualityComparer());
        physicalItemLookup = new Dictionary<ItemType, ProgressValueHappiness>(new ItemEqualityComparer());
        consumptionAttempts = new HashSet<ItemType>(new ItemEqualityComparer());
    }

    public void AssignConsumptionRates(float[] rates) {
        consumptionRates = rates;
    }

    /// <summary>
    /// Overwrites the existing array in place, so AssignConsumptionRates(float[]) or Configure must
    /// have set it first. Each entry is the previous one times (1 + scaleRate): base 2 and scale
    /// 0.5 give 2, 3, 4.5.
    /// </summary>
    public void AssignConsumptionRates(float baseRate, float scaleRate) {
        var currentRate = baseRate;
        for (int i = 0; i < consumptionRates.Length; i++) {
            consumptionRates[i] = currentRate;
            currentRate *= (1 + scaleRate);
        }
    }

    public void ConfigureHouse() {
        foreach (var item in Data.Instance.houseSatisfactionData) {
            AddHappinessProgress(item);
        }
    }

    public void Configure(ItemType groupFilter, float[] inConsumptionRates ) {
        supplyGroup = groupFilter;
        consumptionRates = inConsumptionRates;
        maxConsumptionIndex = consumptionRates.Length;

        //build all available lists
        foreach (var item in Data.ItemsInFilter(groupFilter)) {
            AddHappinessProgress(item);
        }
    }

    /// <summary>
    /// Changes every bar in resourceValues, and physicalItemLookup holds the same objects, so its
    /// entries change as well.
    /// </summary>
    public void SetMaxValue(int maxValue) {
        foreach (var item in resourceValues) {
            item.Value.maxValue = maxValue;
        }
    }

    /// <summary>
    /// Tests only the item's primary fulfillment against its bar, capped at the lower of the bar's
    /// maxValue and the item's maxHappiness. With maxValue 5, maxHappiness 3 and current 2, a
    /// primary amount of 1 gives 3 &lt;= 3 and passes, while 1.5 fails.
    /// </summary>
    public bool CanConsume(ItemType t) {
        // With infiniteMarkets on, every item is accepted before any sell data is looked up.
        if (GameManager.Instance.infiniteMarkets) {
            return true;
        }
        
        HouseSellData saleData;
        if (!Data.Instance.houseSellData.TryGetValue(t, out saleData)) {
            Debug.LogError("Tried selling item with no sell data " + t);
            return false;
        }

        var primeFulfillment = saleData.PrimaryFulfillment();
        var satisfactionBar = GetSupplyValue(primeFulfillment.Key);
        if (satisfactionBar == null) {
            Debug.LogError("Missing progress value " + t);
            return false;
        }

        var fullyContented = Mathf.Min(satisfactionBar.maxValue, saleData.maxHappiness);
        return satisfactionBar.currentValue + primeFulfillment.Value <= fullyContented;
    }

    /// <summary>
    /// Returns null when the type belongs to no configured category.
    /// </summary>
    public ProgressValueHappiness GetSupplyValue(ItemType goodsType) {
        ProgressValueHappiness retProgress;
        if (physicalItemLookup.TryGetValue(goodsType, out retProgress)) {
            return retProgress;
        }
        return null;
    }

    /// <summary>
    /// If a later category covers the same physical item, it replaces the earlier mapping for that
    /// item, because both writes use the indexer.
    /// </summary>
    void AddHappinessProgress(SatisfactionCategory category) {
        var happinessProgression = new ProgressValueHappiness(category);
        
        resourceValues[category.requestedGoodsCategory] = happinessProgression;

        if (Item.IsFilter(category.requestedGoodsCategory)) {
            //also fill all sub-progresses to get fast references RE: itemconsume
            physicalItemLookup[category.requestedGoodsCategory] = happinessProgression;
            var values = Data.PhysicalItemsInRecursiveFilter(category.requestedGoodsCategory);
            foreach (var item in values) {
                physicalItemLookup[item] = happinessProgression;
            }
        }
        else {
            physicalItemLookup[category.requestedGoodsCategory] = happinessProgression;
        }
    }

    /// <summary>
    /// Uses the same mapping as the category overload, but the bar starts at 0 with a fixed cap: 5
    /// when houses affect market decay and 1 otherwise.
    /// </summary>
    void AddHappinessProgress(ItemType filterType) {
        var happinessProgression = new ProgressValueHappiness(filterType);
        resourceValues[filterType] = happinessProgression;

        happinessProgression.currentValue = 0;
        if (GameManager.housesAffectMarketDecay) {
            happinessProgression.maxValue = 5;
        }
        else {
            happinessProgression.maxValue = 1;
        }


        if (Item.IsFilter(filterType)) {
            //also fill all sub-progresses to get fast references RE: itemconsume
            physicalItemLookup[filterType] = happinessProgression;
            var values = Data.PhysicalItemsInRecursiveFilter(filterType);
            foreach (var item in values) {
                physicalItemLookup[item] = happinessProgression;
            }
        }
        else {
            physicalItemLookup[filterType] = happinessProgression;
        }
    }


    /// <summary>
    /// didStateChange is cleared before the pause check, so a paused frame reports no change.
    /// Depletion then uses the game-time delta.
    /// </summary>
    public void DepleteSupply() {
        didStateChange = false;
        if (TimeManager.isPaused) {
            return;
        }
        
        frameHappinessCalculated = 0;
        DepleteHouseSupply(TimeManager.deltaGameTime);
    }

    void DepleteHouseSupply(float delta) {
        didStateChange = false;
        foreach (var item in resourceValues) {
            // Locked bars neither drain nor count toward didStateChange.
            if (item.Value.isLocked == true) {
                continue;
            }
            if (item.Value.Deplete(delta)) {
                didStateChange = true;
            }
        }
    }

    /// <summary>
    /// Removes no item and raises no bar; it only names the item to consume. Bars are tried from
    /// the lowest currentValue upward, each one once, and within a bar the inventory is scanned in
    /// its enumeration order, skipping zero counts.
    /// </summary>
    public ProductionState TryConsumeFromInventory(ItemList inventoryItemList, out ItemType consumedItem) {
        var didBlockFromFulfillment = false;
        consumptionAttempts.Clear();

        ProgressValueHappiness lowestValueProgress = null;
        // Each pass adds one type to consumptionAttempts, so the loop ends once as many bars have
        // been tried as resourceValues holds.
        while (consumptionAttempts.Count < resourceValues.Count) {
            var lowestValue = float.MaxValue;
            foreach (var pair2 in resourceValues) {
                if (consumptionAttempts.Contains(pair2.Key)) {
                    continue;
                }
                if (pair2.Value.currentValue < lowestValue) {
                    lowestValue = pair2.Value.currentValue;
                    lowestValueProgress = pair2.Value;
                }
            }
            
            if (lowestValueProgress != null) {
                consumptionAttempts.Add(lowestValueProgress.progressType);

                foreach (var item in inventoryItemList.items) {
                    if (item.Value <= 0) {
                        continue;
                    }
                    if (Item.MatchesFilterCache(item.Key, lowestValueProgress.progressType)) {
                        if (CanConsume(item.Key)) {
                            consumedItem = item.Key;
                            return ProductionState.Producing;
                        }
                        // If nothing else is found, a matching item that would overfill its bar
                        // turns the result into SatisfactionFull instead of InputStarved.
                        didBlockFromFulfillment = true;                        
                    }
                 }    
                //otherwise we continue on
            }
            else {
                Debug.LogWarning("! did not find valid lowest itemConsumer bar");
                break;
            }
        }

        consumedItem = ItemType.None;
        if (didBlockFromFulfillment == true) {
            return ProductionState.SatisfactionFull;
        }
        
        //default return is downstream, we wanted something but we just didn't find the good stuff...getting all of it is kind of the point
        return ProductionState.InputStarved;
    }
    

    /// <summary>
    /// Raises each bar named in the sale's fulfillment by its amount, capped so that the bar
    /// reaches at most maxHappiness. With maxHappiness 3, current 2.5 and amount 1, only 0.5 is
    /// added. Unknown bars are skipped, and the result is true in every case.
    /// </summary>
    public bool SupplySatisfactionBars(HouseSellData saleData) {
        foreach (var fulfillPair in saleData.fulfillment) {
            var satisfactionBar = GetSupplyValue(fulfillPair.Key);
            if (satisfactionBar != null) {
                var satisfactionToMax = saleData.maxHappiness - satisfactionBar.currentValue;
                if (satisfactionToMax > 0) {
                    var satisf = Mathf.Min(fulfillPair.Value, satisfactionToMax);
                    satisfactionBar.ModifyValue(satisf);
                }
            }
        }
        return true;
    }
}
