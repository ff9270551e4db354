/// <summary>
/// Natural resources are item types (Data.naturalResources); None is the item None, which a recipe
/// needing no resource from its surroundings names.
/// </summary>
public static class NaturalResourceType
{
	public const ItemType None = ItemType.None;
}
