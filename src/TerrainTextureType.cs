/// <summary>
/// Ground textures. Default means no override of the biome's texture.
/// </summary>
public enum TerrainTextureType
{
	Default,
	Sand
}
