using UnityEngine;

/// <summary>
/// The Steam platform (sign-in, cloud saves, stats). Steam is not part of this build, so Init fails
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
