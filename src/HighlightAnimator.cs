using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a menu element's graphic between its hidden and shown colours as it is highlighted.
/// </summary>
public class HighlightAnimator : MonoBehaviour
{
	public bool isHighlighted;
	public float highlightProgress;
	public float rate = 8f;
	public Graphic targetGraphic;
	public Color hideColor = new Color(1f, 1f, 1f, 0f);
	public Color showColor = Color.white;

	void Update()
	{
		TimeManager.UpdateWithRealTimeRateClamp01(isHighlighted ? rate : -rate, ref highlightProgress);
		if (null != targetGraphic)
		{
			targetGraphic.color = Color.Lerp(hideColor, showColor, highlightProgress);
		}
	}
}
