using UnityEngine;

/// <summary>
/// Scripted camera flight used when capturing trailers; progress is the seconds flown so far, which
/// the music follows.
/// </summary>
public class CameraOverride : MonoBehaviour
{
	private static CameraOverride instance;
	public static CameraOverride Instance => instance;

	public float progress;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (!TimeManager.isPaused)
		{
			progress += TimeManager.deltaMenuTime;
		}
	}
}
