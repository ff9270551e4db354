using UnityEngine;

/// <summary>
/// Briefly swells the element and lets it settle back, to draw the eye to it.
/// </summary>
public class BounceEffect : MonoBehaviour
{
	public float duration = 0.3f;
	public float amount = 0.2f;
	public float bounceProgress = 1f;

	public void Bounce()
	{
		bounceProgress = 0f;
	}

	void Update()
	{
		if (bounceProgress >= 1f)
		{
			return;
		}
		TimeManager.UpdateWithRealTimeRateClamp01(1f / duration, ref bounceProgress);
		float scale = 1f + Mathf.Sin(bounceProgress * Mathf.PI) * amount;
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
