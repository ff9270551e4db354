/// <summary>
/// Price of a good at the market that sells the given category.
/// </summary>
[System.Serializable]
public class SaleData
{
	public ItemType sellCategory;
	public ItemType currencyType;
	public int currencyAmount;
}
