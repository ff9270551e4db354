/*
 * Places a highlight box over whatever a CursorTarget points at, preferring a behavior target,
 * then a structure, then an overlay structure. A behavior target is followed every frame through
 * trackedTransform, with Update enabled and the box scaled to the target's highlight size. A
 * structure gets a one-time placement at unit scale with the component disabled. Hide clears
 * tracking and deactivates the object.
 */
using UnityEngine;
public class VolumeHighlight : MonoBehaviour {
    public Transform trackedTransform;
    private void Hide() {
        trackedTransform = null;
        enabled = false;
        gameObject.SetActive(false);
    }

    public void Update() {
        if (null != trackedTransform) {
            transform.position = trackedTransform.position;
        }
    }

    public void ShowTarget(CursorTarget t) {
        // A non-null but unassigned target is hidden and then still goes through the checks below,
        // so it can reappear if it carries a target.
        if (null == t || !t.isAssigned) {
            Hide();
            if (null == t) {
                return;
            }
        }
        if (null != t.behaviorTarget) {
            ShowBehaviorTarget(t.behaviorTarget);
        }
        else if (null != t.structure) {
            ShowStructure(t.structure);
        }
        else if (null != t.overlayStructure) {
            ShowStructure(t.overlayStructure);
        }
        else {
            Hide();
        }
    }

    public void ShowBehaviorTarget(BehaviorTarget b) {
        if (null == b) {
            Hide();
            return;
        }
        trackedTransform = b.transform;
        enabled = true;
        gameObject.SetActive(true);
        transform.position = b.transform.position;
        transform.localScale = b.CubeHighlightSize();
    }

    public void ShowStructure(Structure s) {
        if (null == s) {
            Hide();
            return;
        }
        // Clearing tracking and disabling the component stops Update from moving the box off the
        // structure.
        trackedTransform = null;
        enabled = false;
        gameObject.SetActive(true);
        transform.position = s.transform.position;
        transform.localScale = new Vector3(1f, 1f, 1f);
    }   
}
