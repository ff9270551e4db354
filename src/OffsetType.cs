// OffsetType
using UnityEngine;

/// <summary>
/// None is 0 and the default; WaterAligned, the last member, is 4.
/// </summary>
public enum OffsetType
{
	None,
	BlockHalf,
	BlockMax,
	TerrainAverage,
	WaterAligned
}
