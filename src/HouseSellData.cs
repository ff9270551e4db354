using System.Collections.Generic;

/// <summary>
/// What one good is worth when a house consumes it: the coins paid, the satisfaction bars it fills
/// and how fast that satisfaction drains again.
/// </summary>
[System.Serializable]
public class HouseSellData
{
	public ItemType coinType;
	public int goldValue;
	public int maxHappiness;
	public float consumptionRate;
	public float happinessDecayRate;
	// satisfaction category -> amount added to its bar
	public Dictionary<ItemType, float> fulfillment = new Dictionary<ItemType, float>();

	/// <summary>
	/// The category this good fills most; ties go to the first listed.
	/// </summary>
	public KeyValuePair<ItemType, float> PrimaryFulfillment()
	{
		KeyValuePair<ItemType, float> best = new KeyValuePair<ItemType, float>(ItemType.None, 0f);
		foreach (KeyValuePair<ItemType, float> kvp in fulfillment)
		{
			if (best.Key == ItemType.None || kvp.Value > best.Value)
				best = kvp;
		}
		return best;
	}

	/// <summary>
	/// The market type that supplies the primary category, or None.
	/// </summary>
	public BuildingType SellableBuilding()
	{
		ItemType category = PrimaryFulfillment().Key;
		if (category == ItemType.None)
			return BuildingType.None;
		foreach (BuildingType t in Data.Instance.marketTypes)
		{
			if (Data.IsCategorySuppliedByMarketType(category, t))
				return t;
		}
		return BuildingType.None;
	}
}
