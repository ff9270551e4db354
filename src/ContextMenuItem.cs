/*
 * List button with an extra label for an input key's text.
 */
using UnityEngine.UI;

public class ContextMenuItem : ListButton {
	public Text inputKeyLabel;
}
