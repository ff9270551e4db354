/*
 * Represents one rail segment that records its parent Rail and entry direction. It derives its
 * outlet direction from its path type and toggles its tie objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class RailPath : MonoBehaviour
{
    public AutoPathType railPathType;
    
    [System.NonSerialized] public Rail parentRail;
    [System.NonSerialized] public int facingDirection;
    [System.NonSerialized] public int outletDir;

    public List<GameObject> railTies;

    public void SetFacing(Rail parentRail, int faceDir)
    {
        this.parentRail = parentRail;
        facingDirection = faceDir;
        // Corner pieces take the outlet from GridData.Rotate of the facing direction; every other
        // type takes it from GridData.Inverse.
        if (railPathType == AutoPathType.Corner)
        {
            outletDir = GridData.Rotate(faceDir);
        }
        else
        {
            outletDir = GridData.Inverse(faceDir);
        }
    }

    public void SetTiesVisible(bool enable)
    {
        if (railTies != null) {
            foreach (var r in railTies) {
                r.SetActive(enable);
            }
        }
    }

    public override string ToString()
    {
        return "Path " + parentRail + " " + facingDirection + "-" + outletDir;
    }
}
