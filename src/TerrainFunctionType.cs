/// <summary>
/// The kinds of terrain function the generator menu can add to a stack or a mask.
/// </summary>
public enum TerrainFunctionType
{
	Stack,
	Noise,
	Comparator
}
