// PreviewType
using UnityEngine;

/// <summary>
/// Default is 1, not 0; the zero value, and so the default, is None.
/// </summary>
public enum PreviewType
{
	None,
	Default,
	BuildPath,
	Pipe,
	RevealTerrain,
	AddLogicLink,
	RemoveLogicLink,
	SelectSensorOffset,
	Move,
	ItemDropoff,
	ItemPickup,
	Harvest,
	Supply
}
