// ProTip
using UnityEngine;

/// <summary>
/// Thirty-two tips follow None, numbered by position from Welcome at 1; adding one anywhere but the
/// end renumbers every tip after it.
/// </summary>
public enum ProTip
{
	None,
	Welcome,
	WorkerDrag,
	Chutes,
	Belts,
	ClearChutes,
	SharedInventory,
	Happiness,
	Scaffolds,
	WorkerAllocation,
	Farming,
	Rails,
	RailStops,
	Logistics,
	SteamPower,
	ManaTransmission,
	ManaPower,
	TerrainTools,
	MoveTool,
	RotateTool,
	CopyCursor,
	ItemFilter,
	HouseCapacity,
	AddItemToHotbar,
	SelectHotbarPresets,
	MultipleActiveRecipes,
	CostRefund,
	Omnistones,
	MarketRoadNetwork,
	MarketLinkClosest,
	ItemQualityTiers,
	MarketUpgrades,
	/// <summary>
	/// MarketCenters is 32, the highest value; a tip appended after it becomes 33 and leaves
	/// earlier numbers unchanged.
	/// </summary>
	MarketCenters
}
