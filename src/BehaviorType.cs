/// <summary>
/// Kind of a worker behaviour; saved by name in behaviour records.
/// </summary>
public enum BehaviorType
{
	MoveToPosition,
	MoveToWaterSource,
	PickUpItem,
	DropOffItem,
	DeliverAll,
	DiscardItem,
	EnterBuilding,
	HarvestItem,
	FarmItem,
	PlantItem,
	HouseDeliver,
	SeekItem,
	SupplyItem
}
