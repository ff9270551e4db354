// MapSizeType
using UnityEngine;

/// <summary>
/// None is 0; sizes rise from ExtremeSmall at 1 to Infinite at 6, so numeric comparison follows
/// declaration order.
/// </summary>
public enum MapSizeType
{
	None,
	ExtremeSmall,
	Small,
	Medium,
	Large,
	ExtremeLarge,
	Infinite
}
