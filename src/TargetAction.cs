/// <summary>
/// What a row of a target's inventory panel lets the selected workers do with that target.
/// </summary>
public enum TargetAction
{
	DropOffHeldItems,
	PickUpOutputs,
	PickUpStorage,
	Supply
}
