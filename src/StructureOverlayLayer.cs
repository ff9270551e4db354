// StructureOverlayLayer
using UnityEngine;

/// <summary>
/// None is 0 and the default; Grid, the last member, is 5.
/// </summary>
public enum StructureOverlayLayer
{
	None,
	Mana,
	Steam,
	Terrain,
	Omni,
	Grid
}
