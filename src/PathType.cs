// PathType
using UnityEngine;

/// <summary>
/// None is 0 and the default; Flat is 1 and Ramp is 2.
/// </summary>
public enum PathType
{
	None,
	Flat,
	Ramp
}
