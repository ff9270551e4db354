/*
 * Forwards UI pointer presses and releases to the custom cursor, mapping the left button to its
 * primary action and the right button to its secondary action; other buttons are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickDetector : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler {
	private CustomCursor c => CustomCursor.Instance;

	public void OnPointerDown(PointerEventData eventData) {
		if (eventData.button == PointerEventData.InputButton.Left) {
			c.OnActionDown(c.primaryAction);
		} else if (eventData.button == PointerEventData.InputButton.Right) {
			c.OnActionDown(c.secondaryAction);
		}
	}

	public void OnPointerUp(PointerEventData eventData) {
		if (eventData.button == PointerEventData.InputButton.Left) {
			c.OnActionRelease(c.primaryAction);
		} else if (eventData.button == PointerEventData.InputButton.Right) {
			c.OnActionRelease(c.secondaryAction);
		}
	}

	/// <summary>
	/// Clicks are handled through the down and up pair above, so this handler does nothing.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData) {
	}
}
