using System.Globalization;
using UnityEngine;

/// <summary>
/// The ground of one grid column: four corner heights in world units (0 NE, 1 SE, 2 SW, 3 NW, as
/// in GroundFillData), kept on whole blocks. Neighbouring columns each hold their own copy of a
/// shared corner; the terrain tools change both. The chunk's heightmap is written from here.
/// </summary>
public class TerrainColumn
{
    public const int cornerCount = 4;

    public Coord coord;
    public TerrainContainer container;
    public float[] globalCorners;

    // derived by CalcColumnMetadata
    public float globalMax;
    public float globalMin;
    public float entityHeight;
    public int globalMinBlockY;
    public int globalMaxBlockY;

    // the block range last pushed to the grid, so a change can requeue what it uncovered
    public int appliedMinBlockY;
    public int appliedMaxBlockY;

    public TerrainColumn(Coord coord, TerrainContainer container)
    {
        this.coord = coord;
        this.container = container;
        globalCorners = new float[cornerCount];
        appliedMinBlockY = int.MaxValue;
        appliedMaxBlockY = int.MinValue;
    }

    /// <summary>
    /// globalMinBlockY is the block the lowest corner rests in (the surface block); entityHeight is
    /// the mean of the corners.
    /// </summary>
    public void CalcColumnMetadata()
    {
        globalMax = float.NegativeInfinity;
        globalMin = float.PositiveInfinity;
        float sum = 0f;
        for (int i = 0; i < cornerCount; i++)
        {
            globalMax = Mathf.Max(globalMax, globalCorners[i]);
            globalMin = Mathf.Min(globalMin, globalCorners[i]);
            sum += globalCorners[i];
        }
        entityHeight = sum / cornerCount;
        globalMinBlockY = GridData.GridPlacementForWorldHeight(globalMin + 0.001f);
        globalMaxBlockY = GridData.GridPlacementForWorldHeight(globalMax + 0.001f);
    }

    public float GetGlobalCorner(int cornerIndex)
    {
        return globalCorners[cornerIndex];
    }

    /// <summary>
    /// Height of a side (0-3) at its middle.
    /// </summary>
    public float GlobalEdgeHeight(int dirInt)
    {
        return (globalCorners[GridPos.CornerIndexForSide(dirInt, true)] + globalCorners[GridPos.CornerIndexForSide(dirInt, false)]) * 0.5f;
    }

    public float GlobalEdgeMin(int dirInt)
    {
        return Mathf.Min(globalCorners[GridPos.CornerIndexForSide(dirInt, true)], globalCorners[GridPos.CornerIndexForSide(dirInt, false)]);
    }

    public string DataString()
    {
        string[] s = new string[cornerCount];
        for (int i = 0; i < cornerCount; i++)
        {
            s[i] = globalCorners[i].ToString(CultureInfo.InvariantCulture);
        }
        return string.Join(",", s);
    }

    /// <summary>
    /// The surface block, when it is not above the height being tested.
    /// </summary>
    public bool TryGetPreviewActionPos(int y, out GridPos actionPos)
    {
        actionPos = new GridPos(coord.x, globalMinBlockY, coord.z);
        return globalMinBlockY <= y;
    }

    #region Terrain tools

    /// <summary>
    /// Blocks of ground one corner gains or loses to reach h, summed over the corners and counted
    /// per column (a flat column raised one block costs 1).
    /// </summary>
    private int Units(float h, int sign)
    {
        float target = Snap(h);
        float total = 0f;
        for (int i = 0; i < cornerCount; i++)
        {
            float diff = target - globalCorners[i];
            total += sign == 0 ? Mathf.Abs(diff) : Mathf.Max(0f, diff * sign);
        }
        return Mathf.CeilToInt(total / cornerCount / GridPos.blockHeight - 0.001f);
    }

    public int AmountToFillToGlobalHeight(float h) { return Units(h, 1); }
    public int AmountToClampToGlobalHeight(float h) { return Units(h, -1); }
    public int AbsDiffFromGlobalHeight(float h) { return Units(h, 0); }

    public static float Snap(float h)
    {
        return Mathf.Round(h / GridPos.blockHeight) * GridPos.blockHeight;
    }

    public void SetCorner(int cornerIndex, float h, bool snapToBlock)
    {
        globalCorners[cornerIndex] = snapToBlock ? Snap(h) : h;
    }

    public void RaiseCorner(int cornerIndex, float h)
    {
        globalCorners[cornerIndex] = Mathf.Max(globalCorners[cornerIndex], Snap(h));
    }

    public void LowerCorner(int cornerIndex, float h)
    {
        globalCorners[cornerIndex] = Mathf.Min(globalCorners[cornerIndex], Snap(h));
    }

    public void SetCornersToGlobalHeight(float h, bool snapToBlock)
    {
        for (int i = 0; i < cornerCount; i++)
        {
            SetCorner(i, h, snapToBlock);
        }
    }

    public void FillToGlobalHeight(float h)
    {
        for (int i = 0; i < cornerCount; i++)
        {
            RaiseCorner(i, h);
        }
    }

    public void ClampToGlobalHeight(float h)
    {
        for (int i = 0; i < cornerCount; i++)
        {
            LowerCorner(i, h);
        }
    }

    public void SetHeightForCornersOnSide(int dirInt, float h, bool snapToBlock)
    {
        SetCorner(GridPos.CornerIndexForSide(dirInt, true), h, snapToBlock);
        SetCorner(GridPos.CornerIndexForSide(dirInt, false), h, snapToBlock);
    }

    public void RaiseHeightForCornersOnSide(int dirInt, float h)
    {
        RaiseCorner(GridPos.CornerIndexForSide(dirInt, true), h);
        RaiseCorner(GridPos.CornerIndexForSide(dirInt, false), h);
    }

    public void LowerHeightForCornersOnSide(int dirInt, float h)
    {
        LowerCorner(GridPos.CornerIndexForSide(dirInt, true), h);
        LowerCorner(GridPos.CornerIndexForSide(dirInt, false), h);
    }

    #endregion

    /// <summary>
    /// Writes the corners into the chunk heightmap and recomputes the column. Deferred changes wait
    /// for TerrainManager.ApplyTerrainModification; otherwise it runs at once.
    /// </summary>
    public void ApplyHeightsToMesh(bool deferred)
    {
        CalcColumnMetadata();
        if (null != container)
        {
            container.WriteColumnToHeightmap(this);
        }
        TerrainManager.QueueModifiedColumn(this);
        if (!deferred)
        {
            TerrainManager.ApplyTerrainModification();
        }
    }
}
