// NavPathType
using UnityEngine;

/// <summary>
/// None is 0 and the default; TerrainGrass is 1 and OceanShore, the last, is 13.
/// </summary>
public enum NavPathType
{
	None,
	TerrainGrass,
	FootPath,
	Road,
	Rail,
	Chute,
	WaterDuct,
	ConveyorBelt,
	ManaPipe,
	WaterPower,
	SteamPower,
	Unwalkable,
	OceanSurface,
	OceanShore
}
