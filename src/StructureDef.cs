/// <summary>
/// A structure definition as written to a game definition file.
/// </summary>
[System.Serializable]
public class StructureDef
{
	public StructureType type;
	public bool enabled;
}
