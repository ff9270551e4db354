/*
 * Tracks a household need as two values: a stock of consumed goods in currentValue and a happiness
 * level. Consume fills both to 1 and loads drain rates for the item from
 * Data.Instance.houseSellData. Deplete then drains the stock first and lets happiness decay only
 * once the stock is gone. SerializedValue and LoadFromSerialized persist the item type plus, while
 * anything remains, both values and both rates.
 */
using System;
using UnityEngine;

public class ProgressValueHappiness : ProgressValue
{
    public float consumptionRate;
    public float happinessDecayRate;

    public int maxValue;
    public ItemType consumedItemType;
    public SatisfactionCategory satisfactionCategory;
    public bool isLocked;

    public ProgressValueHappiness() : base()
    {
    }

    public ProgressValueHappiness(SatisfactionCategory category)
    {
        satisfactionCategory = category;
        progressType = category.requestedGoodsCategory;
        currentValue = 0;
        happinessValue = 0;
        // Category needs use a capacity of 1, matching what Consume fills. The ItemType
        // constructor leaves maxValue at 0, so GetProgress there returns the raw value.
        maxValue = 1;
    }

    public ProgressValueHappiness(ItemType type)
    {
        progressType = type;
        currentValue = 0;
    }
    
    public override float GetProgress()
    {
        if (maxValue > 0)
        {
            return Mathf.Clamp01(currentValue / maxValue);
        }
        return currentValue;
    }

    public override float RemainingCapacity()
    {
        return maxValue - currentValue;
    }

    public override bool IsFull()
    {
        return currentValue >= maxValue;
    }

    // Returns true if any goods were consumed or happiness ran out.
    public bool Deplete(float delta)
    {
        float remainingDelta = delta;

        if (delta <= 0) return false;
        
        bool anyConsumption = false;
        
        // While stock remains, this step absorbs the whole delta and happiness is left untouched.
        if (currentValue > 0.0f)
        {
            anyConsumption = true;
            remainingDelta = 0f;
            // Example: stock 0.1, consumptionRate 1 and delta 0.3 drop the stock to -0.2, leaving
            // remainingDelta 0.2 / 0.3 ≈ 0.67, so happiness decay also runs in this call.
            currentValue -= consumptionRate * delta;

            // Consume the resource
            if (currentValue <= 0)
            {
                // Record the delta, in case the happiness value is above zero.
                remainingDelta = -currentValue / delta;
                currentValue = 0.0f;
            }
        }

        // If there's remaining time in the delta AND happiness isn't already zero
        if (remainingDelta > 0 && happinessValue > 0)
        {
            // Decay uses the full delta; remainingDelta only decides whether decay happens.
            // Reaching zero clears the consumed item and returns true even if no goods were
            // consumed.
            happinessValue -= happinessDecayRate * delta;
            if (happinessValue <= 0)
            {
                consumedItemType = ItemType.None;
                happinessValue = 0;
                return true;
            }
        }
        return anyConsumption;
    }

    /// <summary>
    /// Collapses happiness to 1 while any remains and to 0 once it is spent.
    /// </summary>
    public int HappinessValue()
    {
        if (happinessValue > 0)
        {
            return 1;
        }

        return 0;
    }

    public void Consume(ItemType fulfillmentItem)
    {
        consumedItemType = fulfillmentItem;
        currentValue = 1.0f;
        happinessValue = 1f;

        LoadDecayRatesFromItem(fulfillmentItem);
    }
    
    private void LoadDecayRatesFromItem(ItemType t)
    {
        if (Data.Instance.houseSellData.TryGetValue(t, out var p))
        {
            consumptionRate = p.consumptionRate;
            happinessDecayRate = p.happinessDecayRate;
        }
    }

    public string SerializedValue()
    {
        // A fully spent need stores only the item type's integer. Otherwise the four floats follow
        // after a comma.
        if (currentValue <= 0 && happinessValue <= 0)
        {
            return ((int)consumedItemType).ToString();
        }
        float[] data = {currentValue, happinessValue, consumptionRate, happinessDecayRate};
        return (int) consumedItemType + "," + GameUtility.ToBase64String(data);
    }
    
    public void LoadFromSerialized(string storedValue)
    {
        var pieces = storedValue.Split(',');
        if (pieces.Length == 0) return;
        
        if (int.TryParse(pieces[0], out var value)) {
            consumedItemType = (ItemType) value;
        }

        if (pieces.Length == 2) {
            // Bytes are block-copied into floats four at a time. Two floats restore the values,
            // and four also restore the rates. With fewer than four, rates are reloaded from the
            // item's sale data.
            var bytes = Convert.FromBase64String(pieces[1]);
            var totalFloats = bytes.Length / 4;
            var assembledValues = new float[totalFloats];
            Buffer.BlockCopy(bytes, 0, assembledValues, 0, bytes.Length);

            if (totalFloats >= 2)
            {
                currentValue = assembledValues[0];
                happinessValue = assembledValues[1];
            }

            if (totalFloats >= 4)
            {
                consumptionRate = assembledValues[2];
                happinessDecayRate = assembledValues[3];
            }
            else if (consumedItemType != ItemType.None)
            {
                LoadDecayRatesFromItem(consumedItemType);
            }
        }
    }

    public override void ModifyValue(float amount)
    {
        // Unlike the counter, only the lower bound is enforced here, so the stock can exceed
        // maxValue.
        currentValue += amount;
        if (currentValue < 0.0f)
        {
            currentValue = 0.0f;
        }

        if (onChangedDelegate != null)
        {
            onChangedDelegate();
        }
    }
}
