// RenderingMaps
using UnityEngine;

/// <summary>
/// Standard is 0 and the default; Custom is 1.
/// </summary>
public enum RenderingMaps
{
	Standard,
	Custom
}
