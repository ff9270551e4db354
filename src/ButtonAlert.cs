/*
 * Pulses an alert rect between 18 and 22 units square, one full sine cycle per second of menu
 * time.
 */
using UnityEngine;

public class ButtonAlert : MonoBehaviour {
	public RectTransform rectTransform;

	private float progress;

	private void Update() {
		progress = (progress + TimeManager.deltaMenuTime) % 1f;
		float a = Mathf.Sin(progress * 3.1415927f * 2f);
		rectTransform.sizeDelta = new Vector2(20f + a * 2f, 20f + a * 2f);
	}
}
