/*
 * Wraps a UI toggle and sends its state to toggleChangeDelete when the element is clicked or when
 * the code flips it with TriggerToggle. SetToggleState changes the state without calling the
 * delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleClickDetector : InteractiveMenuElement {
	
	public Toggle toggle;
	public OnToggleChanged toggleChangeDelete;
	public delegate void OnToggleChanged(bool nextValue);

	public void SetToggleState(bool nextState) {
		toggle.isOn = nextState;
	}

	public override void OnClick() {
		base.OnClick();

		if (toggleChangeDelete != null) {
			toggleChangeDelete(toggle.isOn);
		}
	}

	public void SetVisible(bool visibility) {
		toggle.gameObject.SetActive(visibility);
	}

	public void TriggerToggle() {
		toggle.isOn = !toggle.isOn;
		if (toggleChangeDelete != null) {
			toggleChangeDelete(toggle.isOn);
		}
	}
	
}
