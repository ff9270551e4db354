/// <summary>
/// How an inventory changed, passed to OnInventoryChanged.
/// </summary>
public enum InventoryChangeMode
{
	Add,
	Remove,
	AddAndRemove
}
