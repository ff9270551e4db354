using UnityEngine;

/// <summary>
/// Stands in for the Steam platform (sign-in, cloud saves, stats), which is not rebuilt: Init fails
/// and StartupManager falls back to the standalone platform.
/// </summary>
public class PlatformSteam : Platform
{
	public override bool Init()
	{
		Debug.LogWarning("Steam is not available");
		return false;
	}
}
