/// <summary>
/// Mirrors list-button selection onto a toggle and forwards each click to trigger that toggle.
/// </summary>
public class CheckboxListItem : ListButton {
	public ToggleClickDetector toggle;

	public override void SetSelectionState(bool nextState) {
		base.SetSelectionState(nextState);
		toggle.SetToggleState(nextState);
	}

	public override void OnClick() {
		base.OnClick();
		toggle.TriggerToggle();
	}
}
