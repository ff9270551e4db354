/*
 * UI element that follows a world position every frame. It scales with that position's on-screen
 * size and fades as the menu overlay transitions. Subclasses can override UpdateDisplay and
 * UpdateVisibility.
 */
using UnityEngine;

public class WorldspaceAlert : InteractiveMenuElement {
	public RectTransform rectTransform;

	public Transform followTransform;
	public CanvasGroup canvasGroup;
	public float worldSize;
	public float worldSizeMax;
	public Vector3 followOffset;
	public float alpha;
	protected bool isOnScreen;
	public Vector3 worldPosition;
	public Vector2 debugScreenPos;

	protected override void Awake() {
		base.Awake();

		alpha = 1f;
		worldSize = 1.5f;
		worldSizeMax = 200f;
		// Called after the defaults are set, so overrides see them.
		UpdateVisibility();
	}

	protected void Update() {
		UpdateDisplay();
	}

	public virtual void UpdateDisplay() {
		// Alpha
		canvasGroup.alpha = alpha * (1f - Menu.Instance.overlayTransition);
		
		// Without followTransform the last worldPosition is kept, so a fixed position can be set
		// directly.
		if (null != followTransform) {
			worldPosition = followTransform.position;
		}

		// Scale
		float finalSize = Menu.GetScreenSize(worldPosition, worldSize);
		// The on-screen size is capped at 200 before the fixed 0.04 factor, so the largest scale
		// is 8.
		finalSize = Mathf.Min(finalSize, worldSizeMax);
		finalSize *= 0.04f;
		rectTransform.localScale = new Vector3(finalSize, finalSize, 1f);
		
		// Position
		Vector3 screenPos = Menu.GetScreenPosition(worldPosition + followOffset);
		debugScreenPos = screenPos;
		rectTransform.anchoredPosition = new Vector2(screenPos.x, screenPos.y);

		// A non-positive z, from a point not in front of the camera, hides the alert by zeroing
		// alpha.
		isOnScreen = (screenPos.z > 0f);
		if(!isOnScreen) {
			canvasGroup.alpha = 0f;
		}
	}

	public virtual void UpdateVisibility() {

	}
}
