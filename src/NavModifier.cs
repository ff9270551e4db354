// NavModifier
using UnityEngine;

/// <summary>
/// None is 0 and the default; the other five modifiers take 1 to 5.
/// </summary>
public enum NavModifier
{
	None,
	Unwalkable,
	Difficult,
	GateBlocked,
	WaterBlocked,
	OverheadBlocked
}
