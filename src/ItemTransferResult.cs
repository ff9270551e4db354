/// <summary>
/// Outcome of moving items from one inventory to another.
/// </summary>
public enum ItemTransferResult
{
	Success,
	Partial,
	NotEnoughSpace,
	InsufficientSourceItem,
	IncompatibleType,
	NoItemSpecified
}
