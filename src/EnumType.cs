/// <summary>
/// Which enum an EnumObject holds.
/// </summary>
public enum EnumType
{
	None,
	Item,
	Building,
	Structure,
	CursorTool,
	FarmingTool,
	NaturalResource
}
