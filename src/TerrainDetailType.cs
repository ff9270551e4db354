/// <summary>
/// Detail meshes drawn over the terrain.
/// </summary>
public enum TerrainDetailType
{
	Grass
}
