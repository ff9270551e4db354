// MusicPlayerState
using UnityEngine;

/// <summary>
/// None is 0 and the default; Initialized through FadingOut take 1 to 5.
/// </summary>
public enum MusicPlayerState
{
	None,
	Initialized,
	Playing,
	CountingDown,
	Paused,
	FadingOut
}
