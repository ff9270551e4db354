/// <summary>
/// Whether water passes a structure. The default (0) lets it through.
/// </summary>
public enum WaterPermeability
{
	Solid = 1
}
