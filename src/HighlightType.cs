/// <summary>
/// Look of a highlighted tile; MaterialManager picks the material for each.
/// </summary>
public enum HighlightType
{
	Default,
	Solid,
	Glowing,
	Hydrated,
	Input,
	Output
}
