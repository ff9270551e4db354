/// <summary>
/// Two kinds of ground surface: dirt or grass.
/// </summary>
public enum GroundType
{
	Dirt,
	Grass
}
