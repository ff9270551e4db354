using System.Collections.Generic;

/// <summary>
/// One satisfaction bar of a house: the goods category it asks for, the goods that fill it, and the
/// house upgrades needed before it counts.
/// </summary>
[System.Serializable]
public class SatisfactionCategory
{
	public ItemType requestedGoodsCategory;
	public List<ItemType> componentItems = new List<ItemType>();
	public int minHouseUpgrades;
}
