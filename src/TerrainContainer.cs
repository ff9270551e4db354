using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One square chunk of terrain (TerrainManager.terrainSize columns a side): its columns, its
/// heightmap of (n+1)x(n+1) corner heights (GridPos byte heights, i along x, j along z), and the
/// engine terrain holding its grass detail layer. A temporary chunk is shown for purchase but not
/// yet part of the map.
/// </summary>
public class TerrainContainer : MonoBehaviour
{
    public Coord coord;
    public Coord minGridPosCoord;
    public Coord maxGridPosCoord;
    public byte[,] heightmapCondensed;
    public Terrain terrain;
    public bool isTemporary;
    public bool isHighlighted;
    public bool isMeshStale;
    public bool hasTerrainEntities;
    public Biome biome;
    public TerrainColumn[,] columns;
    MeshCollider seaSurface;
    /// <summary>
    /// Texture weights per cell, [z, x, TerrainTextureType]; Default stands for the biome's texture.
    /// </summary>
    public float[,,] alphamap;

    public bool isPurchaseable
    {
        get { return isTemporary && GameManager.Instance.allowTerrainPurchases; }
    }

    public void Initialize(Coord chunkCoord, bool temporary)
    {
        int n = TerrainManager.terrainSize;
        coord = chunkCoord;
        isTemporary = temporary;
        minGridPosCoord = new Coord(coord.x * n, coord.z * n);
        maxGridPosCoord = new Coord(coord.x * n + n - 1, coord.z * n + n - 1);
        heightmapCondensed = new byte[n + 1, n + 1];
        alphamap = new float[n, n, System.Enum.GetValues(typeof(TerrainTextureType)).Length];
        columns = new TerrainColumn[n, n];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                columns[i, j] = new TerrainColumn(new Coord(minGridPosCoord.x + i, minGridPosCoord.z + j), this);
            }
        }
        terrain = gameObject.AddComponent<Terrain>();
        terrain.terrainData = new TerrainData();
        terrain.terrainData.SetDetailResolution(n, 8);
        terrain.detailObjectDistance = TerrainManager.Instance.isGrassEnabled ? 250 : 0;
    }

    public IEnumerable<TerrainColumn> Columns()
    {
        foreach (TerrainColumn c in columns)
        {
            yield return c;
        }
    }

    public bool Contains(int x, int z)
    {
        return x >= minGridPosCoord.x && x <= maxGridPosCoord.x && z >= minGridPosCoord.z && z <= maxGridPosCoord.z;
    }

    public TerrainColumn ColumnAt(int x, int z)
    {
        return Contains(x, z) ? columns[x - minGridPosCoord.x, z - minGridPosCoord.z] : null;
    }

    public Vector3 WorldVectorAtCenter()
    {
        if (null == columns)
        {
            return transform.position;
        }
        int n = TerrainManager.terrainSize;
        TerrainColumn center = columns[n / 2, n / 2];
        return new Vector3(minGridPosCoord.x + (n - 1) * 0.5f, center.entityHeight, minGridPosCoord.z + (n - 1) * 0.5f);
    }

    #region Heights

    /// <summary>
    /// Column corners from the heightmap: SW is (i, j), SE (i+1, j), NE (i+1, j+1), NW (i, j+1).
    /// </summary>
    public void ApplyHeightmapToAllColumns()
    {
        foreach (TerrainColumn c in columns)
        {
            int i = c.coord.x - minGridPosCoord.x;
            int j = c.coord.z - minGridPosCoord.z;
            c.globalCorners[0] = GridPos.WorldHeightFromByte(heightmapCondensed[i + 1, j + 1]);
            c.globalCorners[1] = GridPos.WorldHeightFromByte(heightmapCondensed[i + 1, j]);
            c.globalCorners[2] = GridPos.WorldHeightFromByte(heightmapCondensed[i, j]);
            c.globalCorners[3] = GridPos.WorldHeightFromByte(heightmapCondensed[i, j + 1]);
            c.CalcColumnMetadata();
            c.appliedMinBlockY = c.globalMinBlockY;
            c.appliedMaxBlockY = c.globalMaxBlockY;
        }
        isMeshStale = true;
    }

    public void WriteColumnToHeightmap(TerrainColumn c)
    {
        int i = c.coord.x - minGridPosCoord.x;
        int j = c.coord.z - minGridPosCoord.z;
        heightmapCondensed[i + 1, j + 1] = GridPos.ByteFromWorldHeight(c.globalCorners[0]);
        heightmapCondensed[i + 1, j] = GridPos.ByteFromWorldHeight(c.globalCorners[1]);
        heightmapCondensed[i, j] = GridPos.ByteFromWorldHeight(c.globalCorners[2]);
        heightmapCondensed[i, j + 1] = GridPos.ByteFromWorldHeight(c.globalCorners[3]);
        isMeshStale = true;
    }

    public void ApplyColumnsToHeightmap()
    {
        foreach (TerrainColumn c in columns)
        {
            WriteColumnToHeightmap(c);
        }
    }

    /// <summary>
    /// The stand-in terrain draws nothing: the heightmap is its mesh, two triangles a column, which
    /// the cursor hits through the chunk's collider.
    /// </summary>
    public void ApplyHeightmapToMesh()
    {
        int n = TerrainManager.terrainSize;
        Vector3[] vertices = new Vector3[(n + 1) * (n + 1)];
        int[] triangles = new int[n * n * 6];
        for (int i = 0; i <= n; i++)
        {
            for (int j = 0; j <= n; j++)
            {
                vertices[i * (n + 1) + j] = new Vector3(minGridPosCoord.x + i - 0.5f, GridPos.WorldHeightFromByte(heightmapCondensed[i, j]), minGridPosCoord.z + j - 0.5f);
            }
        }
        for (int i = 0, k = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++, k += 6)
            {
                int sw = i * (n + 1) + j;
                triangles[k] = sw;
                triangles[k + 1] = sw + 1;
                triangles[k + 2] = sw + n + 2;
                triangles[k + 3] = sw;
                triangles[k + 4] = sw + n + 2;
                triangles[k + 5] = sw + n + 1;
            }
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (null == meshCollider)
        {
            meshCollider = gameObject.AddComponent<MeshCollider>();
        }
        meshCollider.sharedMesh = mesh;
        // The open sea's surface (over ground wholly below sea level), on the layer every tool hits:
        // with an agent selected the sea plane's liquid layer is left out, and a boat's order or a
        // fish to harvest needs the sea's node, not the seabed's.
        List<Vector3> seaVertices = new List<Vector3>();
        List<int> seaTriangles = new List<int>();
        foreach (TerrainColumn c in columns)
        {
            if (c.globalMax < BlockManager.seaLevel)
            {
                int k = seaVertices.Count;
                seaVertices.Add(new Vector3(c.coord.x - 0.5f, BlockManager.seaLevel, c.coord.z - 0.5f));
                seaVertices.Add(new Vector3(c.coord.x - 0.5f, BlockManager.seaLevel, c.coord.z + 0.5f));
                seaVertices.Add(new Vector3(c.coord.x + 0.5f, BlockManager.seaLevel, c.coord.z + 0.5f));
                seaVertices.Add(new Vector3(c.coord.x + 0.5f, BlockManager.seaLevel, c.coord.z - 0.5f));
                seaTriangles.AddRange(new int[] { k, k + 1, k + 2, k, k + 2, k + 3 });
            }
        }
        if (null == seaSurface)
        {
            seaSurface = new GameObject("seaSurface") { tag = CursorTarget.waterTag }.AddComponent<MeshCollider>();
            seaSurface.transform.SetParent(transform, false);
        }
        Mesh seaMesh = new Mesh();
        seaMesh.vertices = seaVertices.ToArray();
        seaMesh.triangles = seaTriangles.ToArray();
        seaMesh.RecalculateBounds();
        seaSurface.sharedMesh = seaMesh;
        isMeshStale = false;
    }

    #endregion

    /// <summary>
    /// Paints each cell: a structure's texture override, sand on beaches, else the biome's texture.
    /// </summary>
    public void DrawProceduralTerrainTextures()
    {
        System.Array.Clear(alphamap, 0, alphamap.Length);
        foreach (TerrainColumn c in columns)
        {
            TerrainTextureType t = TerrainTextureType.Default;
            Block b = BlockManager.Instance.GetBlock(new GridPos(c.coord.x, c.globalMinBlockY, c.coord.z));
            if (null != b)
            {
                t = b.TerrainTextureOverride();
            }
            if (t == TerrainTextureType.Default && c.globalMin < BlockManager.seaLevel + GridPos.blockHeight)
            {
                t = TerrainTextureType.Sand;
            }
            if (t == TerrainTextureType.Default && null != biome)
            {
                t = biome.primaryTexture;
            }
            alphamap[c.coord.z - minGridPosCoord.z, c.coord.x - minGridPosCoord.x, (int)t] = 1f;
        }
    }

    /// <summary>
    /// Adds a quarter of the texture to the cell, taking it evenly from the others.
    /// </summary>
    public void IncrementTexture(TerrainTextureType type, int x, int z)
    {
        if (!Contains(x, z))
        {
            return;
        }
        int zi = z - minGridPosCoord.z;
        int xi = x - minGridPosCoord.x;
        int layers = alphamap.GetLength(2);
        alphamap[zi, xi, (int)type] = Mathf.Min(1f, alphamap[zi, xi, (int)type] + 0.25f);
        float rest = 0f;
        for (int k = 0; k < layers; k++)
        {
            if (k != (int)type)
            {
                rest += alphamap[zi, xi, k];
            }
        }
        float scale = rest > 0f ? (1f - alphamap[zi, xi, (int)type]) / rest : 0f;
        for (int k = 0; k < layers; k++)
        {
            if (k != (int)type)
            {
                alphamap[zi, xi, k] *= scale;
            }
        }
    }

    public void OnHighlightStateChanged(bool nextState)
    {
        isHighlighted = nextState;
    }

    /// <summary>
    /// Builds or clears the nav node of every cell that can hold one: from just under the ground to
    /// just over it, sea level, and every block in the column.
    /// </summary>
    public void ScanLocalNavData()
    {
        BlockManager bm = BlockManager.Instance;
        foreach (TerrainColumn c in columns)
        {
            foreach (GridPos p in bm.NavCandidatePositions(c))
            {
                NavManager.Instance.UpdateLocalNavDataAtPosition(p);
            }
        }
    }

    /// <summary>
    /// The chunk joins the map: it gets its natural resources and nav nodes, the nodes around it
    /// link to them, and new chunks are offered beyond it.
    /// </summary>
    public void ConvertToPurchased()
    {
        isTemporary = false;
        isHighlighted = false;
        BlockManager bm = BlockManager.Instance;
        bm.AddTerrainEntities(this);
        bm.CalcMetadataForContainer(this);
        ScanLocalNavData();
        bm.RecalcNavNeighborsForContainer(this);
        DrawProceduralTerrainTextures();
        TerrainManager.Instance.CreateRevealTriggersForMissingTerrain();
        GameManager.Instance.isSaveFileStale = true;
    }
}
