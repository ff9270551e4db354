/*
 * Immutable integer grid coordinate with value equality, used as a set and dictionary key.
 * Ordinary y values are block levels turned into world height by blockHeight, while the y values
 * 1000, 1100 and 1200 mark the mana, steam and omni overlay layers and map to fixed world vectors
 * instead. The rest covers neighbour offsets by direction index, rotation, distance tests, finding
 * the direction between positions, one-axis path filling and a byte encoding of heights.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public readonly struct GridPos : System.IEquatable<GridPos>
{
    public static GridPos Zero = new GridPos(0, 0, 0);

    public int x { get; }
    public int y { get; }
    public int z { get; }

    public static float CornerMax = 0.5f;
    public static float CornerMid = CornerMax / 2;
    public static float CornerMin = 0;

    /// <summary>
    /// World units per grid y step; x and z are not scaled.
    /// </summary>
    public static float blockHeight = 0.5f;

    public static float logicHeight = -blockHeight * 4;
    public static float steamHeight = -blockHeight * 4;

    public static int minOverlayLayer = 1000;
    public static int manaLayer = minOverlayLayer;
    public static int steamLayer = minOverlayLayer + 100;
    public static int omniLayer = minOverlayLayer + 200;

    public GridPos(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public GridPos(Vector3 v)
    {
        // Casts truncate toward zero and y is taken as a grid level, unlike
        // RoundedPosFromWorldVector, which rounds and divides y by blockHeight; (1.9, -0.5, 2.2)
        // gives (1, 0, 2).
        this.x = (int) v.x;
        this.y = (int)v.y;
        this.z = (int)v.z;
    }

    public float WorldY
    {
        get
        {
            // A mana-layer y of 1000 gives LogicVector's height, logicHeight + 1 = -1; a plain y
            // of 4 gives 4 * 0.5 = 2.
            if (y == manaLayer)
            {
                return LogicVector.y;
            }

            if (y == steamLayer)
            {
                return SteamVector.y;
            }

            if (y == omniLayer)
            {
                return OmniVector.y;
            }

            return y * blockHeight;
        }
    }

    public static int GridHeightForOverlayLayer(StructureOverlayLayer layer)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Mana:
                return GridPos.manaLayer;
            case StructureOverlayLayer.Steam:
                return GridPos.steamLayer;
            case StructureOverlayLayer.Omni:
                return GridPos.omniLayer;
            default:
                // Unknown layers give level 0.
                return 0;
        }
    }

    public Vector3 WorldVector
    {
        get
        {
            if (y == manaLayer)
            {
                return LogicVector;
            }

            if (y == steamLayer)
            {
                return SteamVector;
            }
            
            if (y == omniLayer)
            {
                return OmniVector;
            }

            // Only y is scaled, so (3, 4, 5) maps to world (3, 2, 5).
            return new Vector3(x, y * blockHeight, z);
        }
    }

    public GridPos OverlayLayerPos(StructureOverlayLayer layer) {
        int height = GridHeightForOverlayLayer(layer);
        return new GridPos(this.x, height, this.z);
    }

    public GridPos OverlayLayerPos(int layerHeight)
    {
        return new GridPos(this.x, layerHeight, this.z);
    }

    public GridPos LogicPos
    {
        get
        {
            return new GridPos(x, manaLayer, z);
        }
    }

    public GridPos SteamPos
    {
        get
        {
            return new GridPos(x, steamLayer, z);
        }
    }

    public GridPos OmniPos
    {
        get
        {
            return new GridPos(x, omniLayer, z);
        }
    }

    public Vector3 LogicVector
    {
        get
        {
            // have to add one here to make the pipe visible
            return new Vector3(x, logicHeight + 1, z);
        }
    }

    public Vector3 SteamVector
    {
        get
        {
            // have to add one here to make the pipe visible
            return new Vector3(x, steamHeight + 1, z);
        }
    }

    public Vector3 OmniVector
    {
        get
        {
            return new Vector3(x, logicHeight + 1, z);
        }
    }

    public Vector3 Vector
    {
        get
        {
            // Raw unscaled components, unlike WorldVector; the direction helpers use it for unit
            // offsets.
            return new Vector3(x, y, z);
        }
    }

    public GridPos Offset(GridPos offset)
    {
        return new GridPos(x + offset.x, y + offset.y, z + offset.z);
    }

    public GridPos WithHeight(int gridY)
    {
        return new GridPos(x, gridY, z);
    }

    public GridPos OffsetWithHeight(int offsetDir, int gridY)
    {
        GridPos offsetPos = Offset(offsetDir);
        // Takes one step in the direction, then replaces y with gridY.
        return new GridPos(offsetPos.x, gridY, offsetPos.z);
    }

    public GridPos Offset(MoveDir moveDir)
    {
        // MoveDir is first mapped to its direction index so both overloads share
        // OffsetForBlockDir.
        GridPos offset = OffsetForBlockDir(GlobalDirForMoveDir(moveDir));
        return Offset(offset);
    }

    public GridPos Offset(int dirInt)
    {
        GridPos offset = OffsetForBlockDir(dirInt);
        return Offset(offset);
    }

    public GridPos Rotated(int numClockwiseRotations)
    {
        // Clockwise quarter turns about the y axis map (x, z) to (z, -x): north (0, 0, 1) becomes
        // east (1, 0, 0). Counts other than 1, 2 and 3, including negatives and 4, return the
        // position unchanged.
        if (numClockwiseRotations == 1)
        {
            return new GridPos(z, y, x * -1);
        }
        else if (numClockwiseRotations == 2)
        {
            return new GridPos(x * -1, y, z * -1);
        }
        else if (numClockwiseRotations == 3)
        {
            return new GridPos(z * -1, y, x);
        }

        return this;
    }

    public static Vector3 VectorForBlockDir(int dirInt)
    {
        return OffsetForBlockDir(dirInt).Vector;
    }

    public static Vector3 VectorForBlockDir(MoveDir d)
    {
        return OffsetForBlockDir(GlobalDirForMoveDir(d)).Vector;
    }

    public int CalcDir()
    {
        // Reads unit offsets with y checked before z and x, so (1, 1, 0) gives dirUp, and a
        // position with no component of 1 or -1, such as (2, 0, 0), gives dirSelf.
        if (y == 1)
        {
            return GridData.dirUp;
        }
        else if (y == -1)
        {
            return GridData.dirDown;
        }
        else if (z == 1)
        {
            return GridData.dirN;
        }
        else if (z == -1)
        {
            return GridData.dirS;
        }
        else if (x == 1)
        {
            return GridData.dirE;
        }
        else if (x == -1)
        {
            return GridData.dirW;
        }

        return GridData.dirSelf;
    }

    public static int CardinalIndexForMoveDir(MoveDir dir)
    {
        int cardinalDir = (int)dir;
        // Values 0 to 3 are the cardinals; anything else logs an error and falls back to 0
        // (north).
        if (cardinalDir >= 0 && cardinalDir < GridData.cardinalMax)
        {
            return (int)dir;
        }

        Debug.LogError("Can't get cardinal dir for move dir " + dir);
        return 0;
    }

    public static MoveDir MoveDirForGlobalDir(int dir)
    {
        switch (dir)
        {
            case GridData.dirUp:
                return MoveDir.Up;
            case GridData.dirDown:
                return MoveDir.Down;
            default:
                return (MoveDir) dir;
        }
    }

    public static int GlobalDirForMoveDir(MoveDir d)
    {
        switch (d)
        {
            case MoveDir.Up:
                return GridData.dirUp;
            case MoveDir.Down:
                return GridData.dirDown;
            default:
                return (int)d; // e.g. N == dirN
        }
    }

    public static GridPos OffsetForBlockDir(int dirInt)
    {
        // North is +z and east is +x; dirNone and unknown indices give a zero offset.
        switch (dirInt)
        {
            case GridData.dirN:
                return new GridPos(0, 0, 1);
            case GridData.dirNE:
                return new GridPos(1, 0, 1);
            case GridData.dirE:
                return new GridPos(1, 0, 0);
            case GridData.dirSE:
                return new GridPos(1, 0, -1);
            case GridData.dirS:
                return new GridPos(0, 0, -1);
            case GridData.dirSW:
                return new GridPos(-1, 0, -1);
            case GridData.dirW:
                return new GridPos(-1, 0, 0);
            case GridData.dirNW:
                return new GridPos(-1, 0, 1);

            case GridData.dirUp:
                return new GridPos(0, 1, 0);
            case GridData.dirDown:
                return new GridPos(0, -1, 0);
            case GridData.dirSelf:
                return GridPos.Zero;
            default:
                return GridPos.Zero;
        }
    }

    public GridPos Left
    {
        get
        {
            return new GridPos(x - 1, y, z);
        }
    }

    public GridPos Right
    {
        get
        {
            return new GridPos(x + 1, y, z);
        }
    }

    public GridPos Up
    {
        get
        {
            return new GridPos(x, y + 1, z);
        }
    }

    public GridPos Down
    {
        get
        {
            return new GridPos(x, y - 1, z);
        }
    }

    /// <summary>
    /// Forward is +z, the same step as dirN, and Left above is -x (west).
    /// </summary>
    public GridPos Forward
    {
        get
        {
            return new GridPos(x, y, z + 1);
        }
    }

    public GridPos Back
    {
        get
        {
            return new GridPos(x, y, z - 1);
        }
    }

    // Don't afraid of object creation costs, relax
    public bool Matches(int otherX, int otherY, int otherZ)
	{
		return otherX == this.x && otherY == this.y && otherZ == this.z;
	}

	public bool Matches(GridPos other)
	{
		return other.x == this.x && other.y == this.y && other.z == this.z;
	}

	public bool IsAtPos(int x, int y, int z)
	{
		return this.x == x && this.y == y && this.z == z;
	}

	public override string ToString()
	{
		return string.Format("({0},{1},{2})", x, y, z);
	}

	public override int GetHashCode()
	{
		// Unchecked lets the multiply-add wrap on overflow; (1, 2, 3) gives 17*31+1 = 528, then
		// 528*31+2 = 16370, then 16370*31+3 = 507473.
		unchecked
		{
			int hash = 17;
			hash = hash * 31 + x;
			hash = hash * 31 + y;
			hash = hash * 31 + z;
			return hash;
		}
	}

	public override bool Equals (object obj)
	{
		// Null or any other type is unequal.
		if (!(obj is GridPos))
		{
			return false;
		}

		return Equals((GridPos)obj);
	}

	public bool Equals (GridPos other)
	{
		return this.x == other.x && this.y == other.y && this.z == other.z;
	}

	public Vector3 VectorWithHeight(float h)
	{
		return new Vector3(x, h, z);
	}

	public bool IsInSqrRadius(GridPos other, int sqrRadius)
	{
		// Compares squared horizontal distance, ignoring y: deltas (3, 4) give 9 + 16 = 25, inside
		// a sqrRadius of 25.
		int xDelta = this.x - other.x;
		int zDelta = this.z - other.z;

		if (xDelta > sqrRadius || zDelta > sqrRadius)
		{
			return false;
		}

		int sqrMagnitude = xDelta * xDelta + zDelta * zDelta;

		return sqrMagnitude <= sqrRadius;
	}

	public bool IsInRadius(GridPos other, int radius)
	{
		// Square (Chebyshev) test ignoring y: offset (3, -3) is inside radius 3.
		return Mathf.Abs(this.x - other.x) <= radius && Mathf.Abs(this.z - other.z) <= radius;
	}

	public bool IsInBlockDistance(GridPos other, int distance)
	{
		return this.BlockDistance(other) <= distance;
	}

	public int BlockDistance(GridPos other)
	{
		// Manhattan distance ignoring y: offset (3, -4) gives 7.
		return Mathf.Abs(other.x - this.x) + Mathf.Abs(other.z - this.z);  
	}


    public bool IsInWorldDistance(GridPos other, float distance)
	{
		// Euclidean distance ignoring y, compared squared so no square root is taken.
		float delta = Vector2.SqrMagnitude(new Vector2(this.x, this.z) - new Vector2(other.x, other.z));

		return delta <= distance * distance;
	}

	public static GridPos RoundedPosFromWorldVector(Vector3 v)
	{
		// Inverse of WorldVector for ordinary levels: world (2.2, 1.2, -0.6) gives (2, 2, -1),
		// since 1.2 / 0.5 = 2.4 rounds to 2.
		return new GridPos(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y / GridPos.blockHeight), Mathf.RoundToInt(v.z));
	}

	public GridPos Minus(GridPos other)
	{
		return new GridPos(this.x - other.x, this.y - other.y, this.z - other.z);
	}

	public static int CornerIndexForSide (int dirInt, bool clockwiseOffset)
	{	
        // Corners are indexed NE 0, SE 1, SW 2, NW 3, so a diagonal is its own corner, dirInt - 4.
        // A cardinal side's clockwise corner shares its index (dirE gives 1, SE); the other corner
        // is one less, with dirN wrapping to 3 (NW).
        if (dirInt >= GridData.dirNE)
        {
            return dirInt - GridData.cardinalMax;
        }

        if (clockwiseOffset)
        {
            return dirInt;
        }

        if (dirInt == GridData.dirN)
		{
			return 3;
		}

		return dirInt - 1;
	}

	public static void AddDeltaZToList(GridPos start, GridPos end, List<GridPos> list)
	{
		// Adds positions from start up to but not including end along z, keeping start's x and y:
		// z 2 to 5 adds 2, 3, 4, and 5 to 2 adds 5, 4, 3; equal z adds nothing. The X and Y
		// versions below follow the same rule.
		int currentZ = start.z;
		if (currentZ < end.z)
		{
			for (; currentZ < end.z; currentZ++)
			{
				list.Add(new GridPos(start.x, start.y, currentZ));
			}
		}
		else if (currentZ > end.z)
		{
			for (; currentZ > end.z; currentZ--)
			{
				list.Add(new GridPos(start.x, start.y, currentZ));
			}
		}
	}

	public static void AddDeltaYToList(GridPos start, GridPos end, List<GridPos> list)
	{
		int currentY = start.y;
		if (currentY < end.y)
		{
			for (; currentY < end.y; currentY++)
			{
				list.Add(new GridPos(start.x, currentY, start.z));
			}
		}
		else if (currentY > end.y)
		{
			for (; currentY > end.y; currentY--)
			{
				list.Add(new GridPos(start.x, currentY, start.z));
			}
		}
	}

	public static void AddDeltaXToList(GridPos start, GridPos end, List<GridPos> list)
	{
		int currentX = start.x;
		if (currentX < end.x)
		{
			for (; currentX < end.x; currentX++)
			{
				list.Add(new GridPos(currentX, start.y, start.z));
			}
		}
		else if (currentX > end.x)
		{
			for (; currentX > end.x; currentX--)
			{
				list.Add(new GridPos(currentX, start.y, start.z));
			}
		}
	}

    // A precise analog to the way ports and boards discover each other
    //  this heavily filters out diagonals which are seldom what you want
	public int DirTo(GridPos other)
	{
		// Only an exact one-step neighbour along a single axis gets a direction: (x+1, y, z) is
		// dirE, while a diagonal or a two-step gap gives dirNone.
		if (other.z == z)
		{
			if (other.y == y)
			{
				if (other.x == x + 1)
				{
					return GridData.dirE;
				}
				else if (other.x == x - 1)
				{
					return GridData.dirW;
				}
			}
			else if (other.x == x)
			{
				if (other.y == y + 1)
				{
					return GridData.dirUp;
				}
				else if (other.y == y - 1)
				{
					return GridData.dirDown;
				}
			}
		}
		else if (other.x == x && other.y == y)
		{
			if (other.z == z + 1)
			{
				return GridData.dirN;
			}
			else if (other.z == z - 1)
			{
				return GridData.dirS;
			}
		}

		return GridData.dirNone;
	}

    // returns dirNone if other is same pos as self
	public int FuzzyDirTo(GridPos other)
	{
		// With z equal, x decides before y, so (x+3, y+5, z) gives dirE; with x equal, z decides
		// before y; when both x and z differ only y decides, so such a position at the same height
		// also gives dirNone.
		if (other.z == z)
		{
			if (other.x > x)
			{
				return GridData.dirE;
			}
			else if (other.x < x)
			{
				return GridData.dirW;
			}
			else if (other.y > y)
			{
				return GridData.dirUp;
			}
			else if (other.y < y)
			{
				return GridData.dirDown;
			}
		}
		else if (other.x == x)
		{
			if (other.z > z)
			{
				return GridData.dirN;
			}
			else if (other.z < z)
			{
				return GridData.dirS;
			}
			else if (other.y > y)
			{
				return GridData.dirUp;
			}
			else if (other.y < y)
			{
				return GridData.dirDown;
			}
		}
		else
		{
			if (other.y > y)
			{
				return GridData.dirUp;
			}
			else if (other.y < y)
			{
				return GridData.dirDown;
			}
		}

		return GridData.dirNone;
	}

	public static string PrintedPosList (List<GridPos> list)
	{
		if (list == null)
		{
			return "Empty";
		}
		
		// A one-element list prints as "Count:1;(1,2,3)," with a trailing comma; an empty list
		// prints "Count:0;".
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append("Count:" + list.Count + ";");
		foreach (GridPos p in list)
		{
			sb.Append(p.ToString());
			sb.Append(",");
		}
		return sb.ToString();
	}

	public Coord GetCoord()
	{
		return new Coord(x, z);
	}

	public static byte ByteFromWorldHeight(float h)
	{
		// World height 1.5 is level 3, stored as 131.
		return ByteFromGridHeight(Mathf.RoundToInt(h / GridPos.blockHeight));
	}

	public static byte ByteFromGridHeight(int y)
	{
		// Clamps to -128..127 and shifts by 128 into 0..255: -3 gives 125, and 200 clamps to 127,
		// giving 255. GridHeightFromByte undoes the shift.
		return System.Convert.ToByte(Mathf.Clamp( y, -128, 127) + 128);
	}

	public static int GridHeightFromByte(byte b)
	{
		return b - 128;
	}

	public static float WorldHeightFromByte(byte b)
	{
		return GridHeightFromByte(b) * GridPos.blockHeight;
	}

	public static bool IsSetInSet(HashSet<GridPos> largerSet, HashSet<GridPos> smallerSet)
	{
		// True as soon as any one position of smallerSet is in largerSet; an empty smallerSet
		// gives false.
		foreach (GridPos p in smallerSet)
		{
			if (largerSet.Contains(p))
			{
				return true;
			}
		}

		return false;
	}

}
