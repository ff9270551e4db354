/// <summary>
/// A direction on the grid, by its GridData direction number (cast to int).
/// </summary>
public enum BlockDir
{
}
