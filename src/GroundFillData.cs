/*
 * Holds one grid cell's ground fill: a fill state, a ramp direction and four absolute corner
 * heights ordered clockwise from NE (0) to NW (3). Every query reads corners through
 * GetGlobalCornerHeight, so the min/max, edge and direction helpers all share that index order.
 * Edge lookups turn a side direction into its two corners through GridPos.CornerIndexForSide.
 * FullSupportFill builds a flat cell with all corners at one height.
 */
using UnityEngine;

[System.Serializable]
public struct GroundFillData {
    public GroundFillState fillState;
    public int rampDir;
    public float corner0_NE;
    public float corner1_SE;
    public float corner2_SW;
    public float corner3_NW;

    /// <summary>
    /// Builds a level EmptyButSupported fill with rampDir -1; e.g. FullSupportFill(3f) gives
    /// corners 3, 3, 3, 3.
    /// </summary>
    public static GroundFillData FullSupportFill(float globalY) {
        return new GroundFillData(GroundFillState.EmptyButSupported, -1,
            globalY, globalY, globalY, globalY);
    }
    
    /// <summary>
    /// The array is read in NE, SE, SW, NW order and needs at least four entries, or indexing
    /// throws IndexOutOfRangeException.
    /// </summary>
    public GroundFillData(GroundFillState state, int dir, float[] foundationCornerHeights) {
        fillState = state;
        rampDir = dir;
        corner0_NE = foundationCornerHeights[0];
        corner1_SE = foundationCornerHeights[1];
        corner2_SW = foundationCornerHeights[2];
        corner3_NW = foundationCornerHeights[3];
    }
    
    public GroundFillData(GroundFillState state, int dir, float c0, float c1, float c2, float c3) {
        fillState = state;
        rampDir = dir;
        corner0_NE = c0;
        corner1_SE = c1;
        corner2_SW = c2;
        corner3_NW = c3;
    }

    /// <summary>
    /// True only for the two cliff states and the two uneven states; every other state counts as
    /// regular.
    /// </summary>
    public bool IsIrregular() {
        return (fillState == GroundFillState.CliffBase || fillState == GroundFillState.CliffSide || fillState == GroundFillState.PartialUneven
            || fillState == GroundFillState.SteepUneven);
    }

    public float GetGlobalMax () {
		float globalMax = float.NegativeInfinity;
		// Scans all four corners; e.g. corners 1, 4, 2, 3 yield 4.
		for (int i = 0; i < 4; i++) {
			float heightAtCorner = GetGlobalCornerHeight(i);
			if (heightAtCorner > globalMax) {
				globalMax = heightAtCorner;
			}
		}
		return globalMax;
	}

	public float GetGlobalMin () {
		float moundMin = float.MaxValue;
		for (int i = 0; i < 4; i++) {
			float heightAtCorner = GetGlobalCornerHeight(i);
			if (heightAtCorner < moundMin) {
				moundMin = heightAtCorner;
			}
		}
		return moundMin;
	}

    /// <summary>
    /// Corner indexes:
    /// 0: NE
    /// 1: SE
    /// 2: SW
    /// 3: NW
    /// </summary>
	public float GetGlobalCornerHeight(int cornerIndex) {
        switch (cornerIndex) {
            case 0:
                return corner0_NE;
            case 1:
                return corner1_SE;
            case 2:
                return corner2_SW;
            case 3:
                return corner3_NW;
            default:
                // An out-of-range index logs an error and reads as height 0 instead of throwing,
                // so min and max callers would see a 0 corner.
                Debug.LogError("Corner index out of bounds " + cornerIndex);
                return 0;
        }
	}

	/// <summary>
	/// clockwiseOffset chooses which of the two corners on that side is read.
	/// </summary>
	public float GetGlobalCornerHeightForEdge (int dirInt, bool clockwiseOffset) {
		return GetGlobalCornerHeight(GridPos.CornerIndexForSide(dirInt, clockwiseOffset));
    }

    public bool AnyCornerHighOrHigherThan(float globalCompareValue) {
        for (int i = 0; i < 4; ++i) {
            if (GetGlobalCornerHeight(i) >= globalCompareValue) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Highest of the two corners on the given side; e.g. side corners 2 and 5 give 5.
    /// </summary>
    public float MaxCornerInDirection(int dirInt) {
        return Mathf.Max(GetGlobalCornerHeightForEdge(dirInt, true), GetGlobalCornerHeightForEdge(dirInt, false));
    }

    public float MinCornerInDirection(int dirInt) {
        return Mathf.Min(GetGlobalCornerHeightForEdge(dirInt, true), GetGlobalCornerHeightForEdge(dirInt, false));
    }

	public override string ToString () {
        return string.Format("c1:{0} c2:{1} c3:{2} c3:{3} rd:{4} fs:{5}", corner0_NE, corner1_SE, corner2_SW, corner3_NW, rampDir, fillState);
	}

	/// <summary>
	/// True when both corners on that side equal the cell's lowest corner; e.g. corners 1, 1, 3, 3
	/// pass on the side holding both 1s. Exact float equality is used.
	/// </summary>
	public bool HasLowerEdgeInDir(int gridDir) {
		float globalMin = GetGlobalMin();
		return GetGlobalCornerHeightForEdge(gridDir, true) == globalMin && GetGlobalCornerHeightForEdge(gridDir, false) == globalMin;
	}

	/// <summary>
	/// Classification is left to Block.IsBaseFillState.
	/// </summary>
	public bool IsFoundationFill() {
		return Block.IsBaseFillState(fillState);
	}

}
