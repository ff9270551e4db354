/// <summary>
/// Why a cursor action can not be carried out at the target.
/// </summary>
public enum InvalidReason
{
	None,
	Ignore,
	AgentCanNotHarvest,
	AlreadyFull,
	BuildingBlocked,
	CanNotAfford,
	CanNotNavigate,
	CanNotTargetResource,
	InvalidPath,
	IsSupportingOtherEntity,
	NoChuteDropoff,
	NotEnoughPopulation,
	NotRollableItem,
	Occupied,
	RequiredSupportsAreOccupied,
	RequiresFarmTile,
	RequiresSeaLevel,
	RequiresTerrain,
	RequiresTreePlanter,
	RequiresTriggerTarget,
	SteepTerrain,
	TargetBlockedByWater,
	TargetNotCompatibleWithAction,
	TerrainNotPurchasedYet,
	UnevenTerrain
}
