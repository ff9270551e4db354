// StructureDragDirection
using UnityEngine;

/// <summary>
/// X is 2, Z is 3 and Y is 4, so axis values don't follow X, Y, Z order.
/// </summary>
public enum StructureDragDirection
{
	None,
	Origin,
	X,
	Z,
	Y
}
