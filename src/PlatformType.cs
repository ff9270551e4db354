// PlatformType
using UnityEngine;

/// <summary>
/// Standalone is 0, so a default PlatformType is Standalone, not Steam.
/// </summary>
public enum PlatformType
{
	Standalone,
	Steam
}
