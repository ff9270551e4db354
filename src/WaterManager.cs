using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the water columns (added water, ducts, overflow) and steps their flow each game frame:
/// active columns load their neighbours, compute outflow, then all take their inflow. The sea
/// itself is not simulated: terrain below BlockManager.seaLevel is an infinite sink.
/// </summary>
public class WaterManager : MonoBehaviour
{
    public const int flowDirMax = GridData.cardinalMax;
    public const int neighborMax = GridData.waterSourceMax;

    public GameObject waterColumnPrefab;
    public Dictionary<GridPos, WaterColumn> waterColumnDict;
    public List<WaterColumn> waterColumnList;
    private List<WaterColumn> activeColumns;

    private static WaterManager instance;
    public static WaterManager Instance { get { return instance; } }

    void Awake()
    {
        instance = this;
        waterColumnDict = new Dictionary<GridPos, WaterColumn>();
        waterColumnList = new List<WaterColumn>();
        activeColumns = new List<WaterColumn>();
    }

    void Update()
    {
        float deltaTime = TimeManager.deltaGameTime;
        if (deltaTime <= 0f || GameManager.isLoading || GameManager.isClearing)
        {
            return;
        }
        activeColumns.Clear();
        foreach (WaterColumn w in waterColumnList)
        {
            if (w.isActive)
            {
                activeColumns.Add(w);
            }
        }
        foreach (WaterColumn w in activeColumns)
        {
            w.LoadNeighbors();
        }
        foreach (WaterColumn w in activeColumns)
        {
            w.CalcFlowOut(deltaTime);
        }
        for (int i = 0; i < waterColumnList.Count; i++)
        {
            WaterColumn w = waterColumnList[i];
            if (w.isActive || w.frameFlowIn > 0f)
            {
                w.Flow();
                UpdateMeshFromCorners(w);
            }
        }
        for (int i = waterColumnList.Count - 1; i >= 0; i--)
        {
            WaterColumn w = waterColumnList[i];
            if (!w.isSource && w.fillAmount < WaterColumn.minFill)
            {
                w.RemoveFromGame(true);
            }
        }
    }

    /// <summary>
    /// Forgets every column; their objects go with their blocks (BlockManager.ClearGridData).
    /// </summary>
    public void Clear()
    {
        waterColumnList.Clear();
        waterColumnDict.Clear();
    }

    public WaterColumn GetWater(GridPos p)
    {
        WaterColumn w;
        waterColumnDict.TryGetValue(p, out w);
        return w;
    }

    /// <summary>
    /// The highest water in column (x, z) at or below y.
    /// </summary>
    public WaterColumn GetHighestWater(int x, int y, int z)
    {
        int minY = BlockManager.Instance.GetTerrainGlobalMinY(x, z) - 1;
        for (int i = y; i >= minY; i--)
        {
            WaterColumn w = GetWater(new GridPos(x, i, z));
            if (null != w)
            {
                return w;
            }
        }
        return null;
    }

    /// <summary>
    /// The lowest water in column (x, z) at or above y.
    /// </summary>
    public WaterColumn GetLowestWater(int x, int y, int z)
    {
        BlockColumn column = BlockManager.Instance.GetBlockColumn(x, z);
        if (null == column)
        {
            return null;
        }
        WaterColumn lowest = null;
        foreach (KeyValuePair<int, Block> kvp in column.blocks)
        {
            if (kvp.Key >= y && null != kvp.Value.waterColumn && (null == lowest || kvp.Key < lowest.Position.y))
            {
                lowest = kvp.Value.waterColumn;
            }
        }
        return lowest;
    }

    /// <summary>
    /// The height water must pass to flow into the empty cell p through its side dirInt: the higher
    /// terrain corner of that side. Cells without terrain, or with a solid structure, never take
    /// water.
    /// </summary>
    public float HighestNeighborEdge(GridPos p, int dirInt)
    {
        TerrainColumn column = BlockManager.Instance.GetTerrain(p);
        if (null == column)
        {
            return WaterColumn.upperHeight;
        }
        Block b = BlockManager.Instance.GetBlock(p);
        if (null != b && null != b.structure && WaterPermeability.Solid == b.structure.waterPermeability)
        {
            return WaterColumn.upperHeight;
        }
        return Mathf.Max(column.GetGlobalCorner(GridPos.CornerIndexForSide(dirInt, true)), column.GetGlobalCorner(GridPos.CornerIndexForSide(dirInt, false)));
    }

    /// <summary>
    /// True where p is open sea: ground below sea level at or under the sea's block.
    /// </summary>
    public bool FallsIntoSea(GridPos p)
    {
        TerrainColumn column = BlockManager.Instance.GetTerrain(p);
        return null != column && p.y <= BlockManager.seaLevelBlockY && column.globalMin < BlockManager.seaLevel;
    }

    /// <summary>
    /// Water spilling into p lands on the ground there when that is lower. Gives the column already
    /// there, or null where no water can be.
    /// </summary>
    public WaterColumn CreateOverflowWater(GridPos p)
    {
        TerrainColumn column = BlockManager.Instance.GetTerrain(p);
        if (null == column || !BlockManager.Instance.InBounds(p))
        {
            return null;
        }
        GridPos landing = p.WithHeight(Mathf.Min(p.y, column.globalMinBlockY));
        WaterColumn existing = GetWater(landing);
        if (null != existing)
        {
            return existing;
        }
        if (GroundFillState.Full == BlockManager.Instance.TerrainFillStateForPos(landing).fillState)
        {
            return null;
        }
        return CreateWaterColumn(landing, 0f);
    }

    public WaterColumn CreateWaterColumn(GridPos p, float fill)
    {
        GameObject go = Instantiate(waterColumnPrefab, p.WorldVector, Quaternion.identity, GameManager.Instance.terrainParent);
        go.SetActive(true);
        WaterColumn w = go.GetComponent<WaterColumn>();
        Block b = BlockManager.Instance.GetBlock(p);
        if (null == b)
        {
            b = BlockManager.Instance.CreateEmptyBlock(p);
        }
        b.waterColumn = w;
        w.block = b;
        w.coord = p.GetCoord();
        w.parentTerrain = BlockManager.Instance.GetTerrain(p);
        w.parentDuct = b.pathStructure as WaterDuct;
        if (null != w.parentDuct)
        {
            w.parentDuct.waterColumn = w;
            w.CalcDuctData();
        }
        else
        {
            w.CalcLocalTerrainData();
        }
        w.fillAmount = fill;
        w.isActive = true;
        waterColumnList.Add(w);
        waterColumnDict[p] = w;
        UpdateMeshFromCorners(w);
        return w;
    }

    /// <summary>
    /// The water tool: adds half a block of water at p, creating a column there if needed.
    /// </summary>
    public void AddWater(GridPos p)
    {
        if (null == BlockManager.Instance.GetTerrain(p))
        {
            return;
        }
        WaterColumn w = GetWater(p);
        if (null == w)
        {
            w = CreateOverflowWater(p);
        }
        if (null == w)
        {
            return;
        }
        w.fillAmount += GridPos.blockHeight;
        w.isActive = true;
        UpdateMeshFromCorners(w);
    }

    public void OnDuctDataChanged(GridPos p)
    {
        WaterColumn w = GetWater(p);
        if (null == w)
        {
            return;
        }
        w.CalcDuctData();
        w.isActive = true;
        w.LoadNeighbors();
        foreach (WaterColumn n in w.neighbors)
        {
            if (null != n)
            {
                n.isActive = true;
            }
        }
    }

    /// <summary>
    /// The surface is flat at the column's fill, resting on its baselines where those are higher.
    /// </summary>
    public void UpdateMeshFromCorners(WaterColumn w)
    {
        float surface = w.GlobalFill();
        for (int i = 0; i < 4; i++)
        {
            w.globalCorners[i] = Mathf.Max(surface, w.globalBaselines[i]);
            w.localCorners[i] = w.globalCorners[i] - w.transform.position.y;
        }
    }
}
