/*
 * Colors a debug marker green and moves it onto the linked nav node when its access point is
 * navigable, and colors it red otherwise. Link must be called first, because RecalcNavLink reads
 * parentAccessPoint without a null check.
 */
using UnityEngine;

public class AccessPointIndicator : MonoBehaviour
{
    private AccessPoint parentAccessPoint;

    public MeshRenderer attachedRenderer;

    public GridPos debugPos;

    public NavData debugNode;

    public void Link(AccessPoint point)
    {
        parentAccessPoint = point;
        debugPos = point.worldPosition;
        debugNode = point.accessNode;
    }

    public void RecalcNavLink()
    {
        if (parentAccessPoint.isNavigable)
        {
            attachedRenderer.material.color = Color.green;
            base.transform.position = parentAccessPoint.accessNode.transform.position;
            debugNode = parentAccessPoint.accessNode;
        }
        else
        {
            attachedRenderer.material.color = Color.red;
            debugNode = null;
        }
    }
}
