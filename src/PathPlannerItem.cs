/*
 * Holds one planned structure placement: type, grid position, facing and path directions, cost
 * flag, layer result, and inlet and outlet directions.
 */
using UnityEngine;
using System;

public class PathPlannerItem
{
    public StructureType    type;
    public GridPos          position;
    public int              facingDir;
    public int              pathDir;
    public bool costsResources;
    public InvalidReason    invalidReason;
    public StructureLayerResult  layerResult;
    public MoveDir inletDir;
    public MoveDir outletDir;
    /// <summary>
    /// invalidReason is not set here and keeps its default until assigned separately.
    /// </summary>
    public PathPlannerItem(StructureType inType, GridPos inPos, int inFacingDir, int inPathDir, bool inCostsResources, StructureLayerResult inLayerResult, MoveDir inInletDir, MoveDir inOutletDir)
    {
        type = inType;
        position = inPos;
        facingDir = inFacingDir;
        pathDir = inPathDir;
        costsResources = inCostsResources;
        layerResult = inLayerResult;
        inletDir = inInletDir;
        outletDir = inOutletDir;
    }
    /// <summary>
    /// Used for logging. The text omits costsResources and invalidReason.
    /// </summary>
    public override string ToString()
    {
        return String.Format("Path: {0} {1} {2} {3} {4} {5} {6}", type, position, facingDir, pathDir, layerResult, inletDir, outletDir);
    }
}
