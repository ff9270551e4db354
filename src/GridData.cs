/*
 * Defines the integer direction scheme used across the grid, plus fill data for one block's
 * position. Indices 0 to 3 are the cardinals clockwise from north, 4 to 7 the diagonals clockwise
 * from north-east, then up, down and self, and the static helpers rotate, invert and convert these
 * indices. LoadLocalFillMetadata merges terrain heights from BlockManager with the parent block's
 * structure into terrain, structure and combined fill data, and needs SetParentBlock to have run
 * first.
 */
using UnityEngine;

[System.Serializable]
public class GridData
{
    #region DirGlobal fields
    // values for complete globally derived position data, 
    //  each int assigned to a directional index

    // values cannot be changed without breaking deserialization for saved games
    // any additions must not overlap these values

    public const int dirN = 0;
    public const int dirE = 1;
    public const int dirS = 2;
    public const int dirW = 3;
    public const int dirNE = 4;
    public const int dirSE = 5;
    public const int dirSW = 6;
    public const int dirNW = 7;
    public const int dirUp = 8;
    public const int dirDown = 9;
    public const int dirSelf = 10;

    // can be redefined for any type
    public const int cardinalMax = 4;
    public const int waterSourceMax = 8;
    /// <summary>
    /// Each limit is one past the last index of its range: as cardinalMax 4 covers 0 to 3,
    /// sameLevelMax 8 covers 0 to 7, surroundMax 10 stops before dirSelf and dirMax 11 includes it.
    /// </summary>
    public const int sameLevelMax = 8;
    public const int surroundMax = 10;
    public const int dirMax = 11;
    public const int dirNone = -1;

    public const int dirArbitraryBuildingFace = dirN;

    public static readonly MoveDir[] cardinalMoveDirections = { MoveDir.N, MoveDir.E, MoveDir.S, MoveDir.W };
    public static readonly MoveDir[] moveDirections = { MoveDir.N, MoveDir.E, MoveDir.S, MoveDir.W, MoveDir.Up, MoveDir.Down };
    public static readonly int[] faceDirections = { dirN, dirE, dirS, dirW, dirUp, dirDown };
    #endregion

    public int numWaterNeighbors;
    public int numWaterSources;
    public GridPos position;

    Block parentBlock;

    // flags for placing blocks and structures on the grid
    public GroundFillData terrainFillData; // ground mesh + water
    public GroundFillData structureFillData; // structure below this height, or 0 if no structure
    public GroundFillData combinedFillData; // the height at which a block resting on top
                                            //  of this position should sit
    public bool isOnTerrain; // true the block below is "Full"
    public bool canSupportBlocksAbove;

    public GridData ()
    {
    }

    public void Reset()
    {
    }

    public void LoadTerrainFlag()
    {
    }

    public void LoadLocalFillMetadata()
    {
        // World height of the block's floor; grid y 4 gives 2.0 with blockHeight 0.5.
        float parentHeight = parentBlock.Position.y * GridPos.blockHeight;

        terrainFillData = BlockManager.Instance.TerrainFillStateForPos(position);

        // An empty cell counts as on terrain only when the terrain cell below is not empty; a
        // filled cell counts as on terrain itself.
        if (terrainFillData.fillState == GroundFillState.Empty)
        {
            GroundFillState belowFillState = BlockManager.Instance.TerrainFillStateForPos(position.Down).fillState;
            isOnTerrain = belowFillState != GroundFillState.Empty;
        }
        else
        {
            isOnTerrain = true;
        }

        float[] combinedSourceCorners = new float[4]; // max of terrainFillData, structureFillData

        Structure structureHere = null;
        if (parentBlock.structure != null)
        {
            structureHere = parentBlock.structure;
        }

        // Corner i pairs with diagonal direction i + 4, so corners run NE, SE, SW, NW. With no
        // structure the corners are the terrain's own heights; otherwise they are the structure's
        // edge heights shifted up by parentHeight.
        for (int i = 0; i < 4; i++)
        {
            if (structureHere == null)
            {
                combinedSourceCorners[i] = terrainFillData.GetGlobalCornerHeight(i);
            }
            else
            {
                combinedSourceCorners[i] = structureHere.NavEdgeHeightForWorldDir(i + 4) + parentHeight;
            }
        }

        structureFillData = BlockManager.FillDataForCorners(combinedSourceCorners, parentHeight);

        float[] maxHeightCorners = new float[4];
        // Takes the higher surface at each corner: terrain 2.0, 2.0, 2.5, 2.5 against structure
        // 2.25 everywhere gives 2.25, 2.25, 2.5, 2.5.
        for (int i = 0; i < 4; i++)
        {
            maxHeightCorners[i] = Mathf.Max(terrainFillData.GetGlobalCornerHeight(i), structureFillData.GetGlobalCornerHeight(i));
        }

        combinedFillData = BlockManager.FillDataForCorners(maxHeightCorners, parentHeight);

        // Blocks may rest above when the terrain fills the cell, or when the structure fills it
        // and its top has a path type other than None.
        if (terrainFillData.fillState == GroundFillState.Full)
        {
            canSupportBlocksAbove = true;
        }
        else if (structureFillData.fillState == GroundFillState.Full 
            && structureHere != null && Structure.PathTypeForStructureTop(parentBlock.structure.type) != NavPathType.None)
        {
            canSupportBlocksAbove = true;
        }
        else
        {
            canSupportBlocksAbove = false;
        }
    }

    public void SetParentBlock(Block b)
    {
        parentBlock = b;
    }

    public GridPos Position
    {
        get
        {
            return position;
        }
    }

    public static Quaternion IconRotationForDir(int dirInt)
    {
        if (dirInt == GridData.dirNone)
        {
            return Quaternion.identity;
        }

        // Laid flat by the 90 degree x tilt, then yawed a quarter turn per index: dirE gives 90
        // degrees, dirW 270.
        return Quaternion.Euler(90, dirInt * 90, 0);
    }

    public static Quaternion RotationForDir(int dirInt)
    {
        if (dirInt == GridData.dirNone)
        {
            return Quaternion.identity;
        }

        // Faces along the direction's unit offset, so dirE looks down +x and dirN down +z.
        return Quaternion.LookRotation(GridPos.OffsetForBlockDir(dirInt).Vector);
    }

    public static bool BitwiseContainsDir(int bitwise, int dirInt)
    {
        // Shift binds tighter than &, so this tests bit dirInt: mask 10 (binary 1010) contains
        // dirE and dirW.
        return (bitwise & 1 << dirInt) > 0;
    }

    public static int FirstDirFromBitwise(int bitwise)
    {
        for (int i = 0; i < GridData.dirMax; i++)
        {
            if (GridData.BitwiseContainsDir(bitwise, i))
            {
                return i;
            }
        }

        // An empty mask also yields dirN, so it cannot be told apart from a mask holding only
        // north.
        return dirN;
    }

    public static MoveDir RotateMoveDir(MoveDir dir, int numClockwiseRotations)
    {
        if (dir == MoveDir.Up || dir == MoveDir.Down)
        {
            Debug.LogError("Tried rotating vertical move dir");
            return dir;
        }

        return (MoveDir)Rotate((int)dir, numClockwiseRotations);
    }

    public static int Rotate(int dirInt, int numClockwiseRotations)
    {
        bool isDiagonal = dirInt >= GridData.dirNE;

        // Diagonals are their cardinal index plus 4, so the modulo drops that offset and it is
        // added back after. Examples: dirW 3 plus 1 gives 0 (dirN); dirN 0 minus 1 gives -1, then
        // 3 (dirW); dirNW 7 plus 1 gives 8, then 0, then 4 (dirNE).
        int result = dirInt + numClockwiseRotations;
        
        while (result < 0)
        {
            result += GridData.cardinalMax;
        }
        result = result % GridData.cardinalMax;

        if (isDiagonal)
        {
            result = result + cardinalMax;
        }
        return result;
    }

    public static int Rotate(int dirInt)
    {
        // One clockwise step for cardinals only; any other index, diagonals included, comes back
        // unchanged.
        switch (dirInt)
        {
            case dirN:
                return dirE;
            case dirE:
                return dirS;
            case dirS:
                return dirW;
            case dirW:
                return dirN;

            default:
                return dirInt;
        }
    }

    public static MoveDir InverseMove(MoveDir d)
    {
        switch (d)
        {
            case MoveDir.N:
                return MoveDir.S;
            case MoveDir.E:
                return MoveDir.W;

            case MoveDir.S:
                return MoveDir.N;
            case MoveDir.W:
                return MoveDir.E;


            case MoveDir.Up:
                return MoveDir.Down;
            case MoveDir.Down:
                return MoveDir.Up;

            default:
                // MoveDir.None and any other value map to MoveDir.None.
                return MoveDir.None;
        }
    }

    public static int Inverse(int dirInt)
    {
        switch (dirInt)
        {
            case dirN:
                return dirS;
            case dirNE:
                return dirSW;

            case dirE:
                return dirW;
            case dirSE:
                return dirNW;


            case dirS:
                return dirN;
            case dirSW:
                return dirNE;

            case dirW:
                return dirE;
            case dirNW:
                return dirSE;


            case dirUp:
                return dirDown;
            case dirDown:
                return dirUp;

            case dirSelf:
                return dirSelf;
            
            // invalid ports and boards have a dir of -1
            case dirNone:
                return dirNone;

            default:
                return dirNone;
        }
    }

    public static int GridPlacementForWorldHeight(float worldHeight)
    {
        // Floors rather than truncates: 1.3 gives 2 and -0.1 gives -1.
        return Mathf.FloorToInt(worldHeight / GridPos.blockHeight);
    }

    public static int LocalDirFromGlobalFacing(int globalTestDir, int structureFacingDir)
    {
        if (globalTestDir == dirUp || globalTestDir == dirDown)
        {
            return globalTestDir;
        }

        // Undoes the structure's clockwise facing: facing dirE, global dirE becomes local dirN;
        // facing dirW, global dirN becomes local dirE (0 - 3 wraps to 1).
        return Rotate(globalTestDir, -structureFacingDir);
    }

    public static float RadiansForDir(int dirInt)
    {
        // A quarter turn per index: dirE gives pi/2 and dirS gives pi.
        return dirInt * Mathf.PI * 0.5f;
    }
}
