/*
 * Duct segment that hides the wall on each side joined to a matching neighbor or forced open, then
 * tells WaterManager its block changed. LocalHeightForSide reports the same open or closed choice
 * as a height per side.
 */
using UnityEngine;

public class WaterDuct : AgentPath {
    
    public GameObject wall0;
    public GameObject wall1;
    public GameObject wall2;
    public GameObject wall3;
    public WaterColumn waterColumn;
    public bool[] forcedOutlets;
    public float groundOffset;

    protected override void Awake() {
        base.Awake();
        forcedOutlets = new bool[4];
        // Default height of an open side, below the full wall height of 1.
        groundOffset = 0.2f;
    }

    public override void UpdatePathRenders() {
        wall0.SetActive(!matchingNeighbors[0] && !forcedOutlets[0]);
        wall1.SetActive(!matchingNeighbors[1] && !forcedOutlets[1]);
        wall2.SetActive(!matchingNeighbors[2] && !forcedOutlets[2]);
        wall3.SetActive(!matchingNeighbors[3] && !forcedOutlets[3]);
        WaterManager.Instance.OnDuctDataChanged(block.Position);
    }

    /// <summary>
    /// Open sides give groundOffset, 0.2 unless changed, and closed sides a full 1.
    /// </summary>
    public float LocalHeightForSide(int dirInt) {
        if (matchingNeighbors[dirInt] || forcedOutlets[dirInt]) {
            return groundOffset;
        }
        else {
            return 1f;
        }
    }
}
