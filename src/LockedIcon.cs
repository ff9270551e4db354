/*
 * Hovering shows the locked requirements of loadedObject in the shared tooltip; moving away hides
 * the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockedIcon : InteractiveMenuElement {
    public object loadedObject;

    public override void OnHover() {
        base.OnHover();
        Menu.Instance.itemTooltipPanel.ShowLockedRequirements(loadedObject);
    }

    public override void OnHoverOut() {
        base.OnHoverOut();
        Menu.Instance.itemTooltipPanel.Hide();
    }
}
