/// <summary>
/// Build menu categories.
/// </summary>
public enum BuildCategoryType
{
	None
}
