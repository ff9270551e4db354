using UnityEngine;

public static class TerrainUtility
{
    /// <summary>
    /// Detail value of full grass in a terrain's detail layer 0.
    /// </summary>
    public const int GrassDensity = 8;

    /// <summary>
    /// Sets the grass of every cell in the square of the given radius around (x, z) to amount
    /// (0 none, 1 full), chunk by chunk.
    /// </summary>
    public static void SetGrassAmountFromCursor(int x, int z, int radius, float amount)
    {
        int value = Mathf.RoundToInt(Mathf.Clamp01(amount) * GrassDensity);
        int n = TerrainManager.terrainSize;
        Coord minChunk = TerrainManager.ChunkCoordForPos(x - radius, z - radius);
        Coord maxChunk = TerrainManager.ChunkCoordForPos(x + radius, z + radius);
        for (int cx = minChunk.x; cx <= maxChunk.x; cx++)
        {
            for (int cz = minChunk.z; cz <= maxChunk.z; cz++)
            {
                TerrainContainer container = TerrainManager.Instance.TerrainForCoord(new Coord(cx, cz));
                if (null == container)
                {
                    continue;
                }
                int[,] layer = container.terrain.terrainData.GetDetailLayer(0, 0, n, n, 0);
                for (int gx = Mathf.Max(x - radius, container.minGridPosCoord.x); gx <= Mathf.Min(x + radius, container.maxGridPosCoord.x); gx++)
                {
                    for (int gz = Mathf.Max(z - radius, container.minGridPosCoord.z); gz <= Mathf.Min(z + radius, container.maxGridPosCoord.z); gz++)
                    {
                        layer[gz - container.minGridPosCoord.z, gx - container.minGridPosCoord.x] = value;
                    }
                }
                container.terrain.terrainData.SetDetailLayer(0, 0, 0, layer);
            }
        }
    }
}
