using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the terrain chunks (containers) by chunk coordinate, which of them are purchased, the
/// chunks offered for purchase around them, and pending terrain modifications.
/// </summary>
public class TerrainManager : MonoBehaviour
{
    public static int terrainSize = 16;

    public Dictionary<Coord, TerrainContainer> terrainDictionary;
    public int chunksPurchased;
    public bool isGrassEnabled = true;
    public bool logicPlaneState;
    public bool logicPlaneColliderState;
    public bool waterPlaneState;
    public bool useShadows = true;
    public bool useHighRes = true;
    public GameObject waterPlane;
    public GameObject logicPlane;

    private HashSet<TerrainColumn> modifiedColumns;

    private static TerrainManager instance;
    public static TerrainManager Instance { get { return instance; } }

    void Awake()
    {
        instance = this;
        terrainDictionary = new Dictionary<Coord, TerrainContainer>();
        modifiedColumns = new HashSet<TerrainColumn>();
        // the sea plane the cursor hits carries the water tag
        waterPlane.tag = CursorTarget.waterTag;
        // and the pipe/logic layer's plane the grid overlay tag
        logicPlane.tag = CursorTarget.gridOverlayTag;
        // each is a plane over the whole map that the cursor hits: the sea on the liquid layer (12),
        // the logic plane, under the ground, on the highlight layer (11) that overlays hit
        waterPlane.layer = 12;
        waterPlane.transform.position = new Vector3(0f, BlockManager.seaLevel, 0f);
        waterPlane.AddComponent<BoxCollider>().size = new Vector3(10000f, 0f, 10000f);
        logicPlane.layer = 11;
        logicPlane.transform.position = new GridPos(0, GridPos.manaLayer, 0).WorldVector;
        logicPlane.AddComponent<BoxCollider>().size = new Vector3(10000f, 0f, 10000f);
        SetLogicPlaneColliderState(logicPlaneColliderState);
    }

    public static Coord ChunkCoordForPos(int x, int z)
    {
        return new Coord(Mathf.FloorToInt((float)x / terrainSize), Mathf.FloorToInt((float)z / terrainSize));
    }

    public TerrainContainer TerrainForCoord(Coord chunkCoord)
    {
        TerrainContainer t;
        terrainDictionary.TryGetValue(chunkCoord, out t);
        return t;
    }

    public static TerrainContainer GetContainerForGlobalCoord(int x, int z)
    {
        return Instance.TerrainForCoord(ChunkCoordForPos(x, z));
    }

    public static bool HasPurchased(int x, int z)
    {
        TerrainContainer t = GetContainerForGlobalCoord(x, z);
        return null != t && !t.isTemporary;
    }

    /// <summary>
    /// Makes the chunk at chunkCoord with generated ground (a saved chunk overwrites it after). A
    /// chunk already there is returned as it is.
    /// </summary>
    public TerrainContainer Create(Coord chunkCoord, bool isTemporary)
    {
        TerrainContainer container = TerrainForCoord(chunkCoord);
        if (null != container)
        {
            return container;
        }
        GameObject go = new GameObject("Terrain " + chunkCoord);
        // the terrain the cursor hits carries the terrain tag
        go.tag = CursorTarget.terrainTag;
        go.transform.SetParent(GameManager.Instance.terrainParent);
        container = go.AddComponent<TerrainContainer>();
        container.Initialize(chunkCoord, isTemporary);
        terrainDictionary[chunkCoord] = container;
        BlockManager.Instance.AddTerrainColumns(container);
        BlockManager.Instance.GenerateHeightmap(container);
        return container;
    }

    public void Remove(TerrainContainer container)
    {
        terrainDictionary.Remove(container.coord);
        BlockManager.Instance.RemoveTerrainColumns(container);
        Destroy(container.gameObject);
    }

    public void Clear()
    {
        foreach (TerrainContainer container in new List<TerrainContainer>(terrainDictionary.Values))
        {
            Remove(container);
        }
        modifiedColumns.Clear();
    }

    /// <summary>
    /// Offers every missing chunk beside a purchased one, within the map's chunk radius (0 for no
    /// limit), as a temporary chunk.
    /// </summary>
    public void CreateRevealTriggersForMissingTerrain()
    {
        if (!GameManager.Instance.allowTerrainPurchases)
        {
            return;
        }
        int radius = BlockManager.Instance.maxChunkRadius;
        HashSet<Coord> missing = new HashSet<Coord>();
        foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
        {
            if (kvp.Value.isTemporary)
            {
                continue;
            }
            for (int i = 0; i < GridData.cardinalMax; i++)
            {
                Coord c = kvp.Key.Offset(i);
                if (!terrainDictionary.ContainsKey(c) && (radius <= 0 || (Mathf.Abs(c.x) <= radius && Mathf.Abs(c.z) <= radius)))
                {
                    missing.Add(c);
                }
            }
        }
        foreach (Coord c in missing)
        {
            Create(c, true).DrawProceduralTerrainTextures();
        }
    }

    public static void QueueModifiedColumn(TerrainColumn column)
    {
        Instance.modifiedColumns.Add(column);
    }

    /// <summary>
    /// Brings the chunks of modified columns up to date and queues the cells each column's ground
    /// passed through for a metadata update (not while loading, which recalculates everything).
    /// </summary>
    public static void ApplyTerrainModification()
    {
        TerrainManager tm = Instance;
        if (tm.modifiedColumns.Count == 0)
        {
            return;
        }
        BlockManager bm = BlockManager.Instance;
        foreach (TerrainColumn column in tm.modifiedColumns)
        {
            if (null != column.container)
            {
                column.container.ApplyHeightmapToMesh();
            }
            if (!GameManager.isLoading && column.appliedMinBlockY != int.MaxValue)
            {
                int minY = Mathf.Min(column.appliedMinBlockY, column.globalMinBlockY) - 1;
                int maxY = Mathf.Max(column.appliedMaxBlockY, column.globalMaxBlockY) + 1;
                for (int y = minY; y <= maxY; y++)
                {
                    bm.TryQueueMetadata(new GridPos(column.coord.x, y, column.coord.z));
                }
            }
            column.appliedMinBlockY = column.globalMinBlockY;
            column.appliedMaxBlockY = column.globalMaxBlockY;
        }
        tm.modifiedColumns.Clear();
    }

    public static void IncrementTerrainTexture(TerrainTextureType type, GridPos p)
    {
        TerrainContainer container = GetContainerForGlobalCoord(p.x, p.z);
        if (null != container)
        {
            container.IncrementTexture(type, p.x, p.z);
        }
    }

    public static void SetWaterPlaneState(bool state)
    {
        Instance.waterPlaneState = state;
        if (null != Instance.waterPlane)
        {
            Instance.waterPlane.SetActive(state);
        }
    }

    public static void SetLogicPlaneState(bool state)
    {
        Instance.logicPlaneState = state;
        if (null != Instance.logicPlane)
        {
            Instance.logicPlane.SetActive(state);
        }
    }

    public static void SetLogicPlaneColliderState(bool state)
    {
        Instance.logicPlaneColliderState = state;
        Instance.logicPlane.GetComponent<BoxCollider>().enabled = state;
    }

    public void SetGrassVisibility(bool visible)
    {
        isGrassEnabled = visible;
        foreach (TerrainContainer container in terrainDictionary.Values)
        {
            container.terrain.detailObjectDistance = visible ? 250 : 0;
        }
    }

    public void SetShadows(bool shadows)
    {
        useShadows = shadows;
    }

    public void SetHighRes(bool highRes)
    {
        useHighRes = highRes;
    }
}
