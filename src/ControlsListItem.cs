/*
 * List button row showing an action name with its key label and background.
 */
using UnityEngine.UI;

public class ControlsListItem : ListButton {
	public Text keyLabel;

	public Image keyBackground;
}
