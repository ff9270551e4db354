/// <summary>
/// Result of checking whether a recipe can be paid for; Valid means it can.
/// </summary>
public enum CraftResult
{
	Valid,
	MissingBuildingItems,
	MissingPlayerItems,
	NotEnoughGold,
	NotEnoughHappiness,
	NotEnoughHouses
}
