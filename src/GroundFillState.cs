/// <summary>
/// How the ground fills one cell, from its four corner heights against the cell's floor and top
/// (BlockManager.FillDataForCorners). None: no ground known. Empty: ground below the floor.
/// EmptyButSupported: flat at or above the floor. PartialRamp/PartialUneven: within the cell, a
/// slope or not. SteepRamp/SteepUneven: from the cell up to one block above it. CliffBase: from the
/// cell to higher still. CliffSide: from below the floor to above it. Full: ground at or above the
/// top.
/// </summary>
public enum GroundFillState
{
	None,
	Empty,
	EmptyButSupported,
	PartialRamp,
	PartialUneven,
	SteepRamp,
	SteepUneven,
	CliffBase,
	CliffSide,
	Full
}
