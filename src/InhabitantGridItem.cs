/// <summary>
/// Grid cell for an inhabitant of a house; it shows what its icon and label are given.
/// </summary>
public class InhabitantGridItem : GridItem
{
}
