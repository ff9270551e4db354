/// <summary>
/// Why a behaviour cannot run; Behavior.IsPermanentlyInvalid sorts them into ones that clear by
/// themselves and ones that never will.
/// </summary>
public enum InvalidBehaviorReason
{
	None,
	MissingTarget,
	InvalidTargetNode,
	WaitForInventoryChange,
	InventoryFullAndWontChange,
	TemporarilyCanNotHarvestItem,
	ItemTransferFailed,
	IncompatibleItemType,
	ShouldNotBeCurrent,
	PermanentInventoryError,
	PermanentFailure,
	PermanentlyRanOutOfHarvestTarget
}
