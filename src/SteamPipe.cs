/*
 * Draws a steam pipe block as a central mesh plus one child segment for each connected face
 * direction. pathDirs, inherited from PipePath, is the shared state: AddPipeDir and ClearPipeDir
 * set its entries to 1 or 0, the facing queries read them, and UpdatePathRenders turns them into
 * visible segments. Segments are created when a direction becomes connected and destroyed when it
 * is cleared. The material depends on whether the block sits at or above GridPos.minOverlayLayer.
 */
using UnityEngine;

public class SteamPipe : PipePath {

    protected override void Awake() {
        base.Awake();
        // Each steam pipe gets its own power conduit, created after base setup.
        powerConduit = PowerConduit.Create(this);
    }

    public override void SetVisibility(bool shouldShow) {
        base.SetVisibility(shouldShow);
        meshRenderer.gameObject.SetActive(shouldShow);
    }

    public override void UpdatePathRenders() {
        // Computed once, before the loop, so every new segment and the central mesh share one
        // material choice.
        bool _isAboveOverlayLayer = block.Position.y >= GridPos.minOverlayLayer;
        base.UpdatePathRenders();
        for (int i = 0; i < GameManager.maxPipeDirs; i++) {
            int pipeDir = GridData.faceDirections[i];
            if (pathDirs[i] != 0) {
                // Existing segments are left as they are; only new connections are built and
                // placed.
                if (pathRenders[i] == null) {
                    GameObject _pipeRenderGO = (GameObject)UnityEngine.Object.Instantiate(PrefabManager.Instance.steamPipeRender, transform);
                    _pipeRenderGO.transform.localPosition = new Vector4(0f, 0.25f, 0f);
                    pathRenders[i] = _pipeRenderGO;
                    // Directions 8 and 9 get a half-height segment offset by 0.125 toward that
                    // side; 0 and 2 are rotated 90° about X and every other direction 90° about X
                    // and Y, both offset by 0.25.
                    if ((pipeDir == 8) || (pipeDir == 9)) {
                        _pipeRenderGO.transform.localScale = new Vector3(1f, 0.5f, 1f);
                        _pipeRenderGO.transform.localPosition += (GridPos.VectorForBlockDir(pipeDir) * 0.125f);
                    }
                    else if ((pipeDir == 0) || (pipeDir == 2)) {
                        _pipeRenderGO.transform.rotation = Quaternion.Euler(90, 0, 0);
                        _pipeRenderGO.transform.localPosition += (GridPos.VectorForBlockDir(pipeDir) * 0.25f);
                    }
                    else {
                        _pipeRenderGO.transform.rotation = Quaternion.Euler(90, 90, 0);
                        _pipeRenderGO.transform.localPosition += (GridPos.VectorForBlockDir(pipeDir) * 0.25f);
                    }
                    MaterialManager.AssignToSteamPipe(_pipeRenderGO.GetComponent<MeshRenderer>(), _isAboveOverlayLayer);
                }
            }
            else {
                // A disconnected direction has its segment destroyed and its slot cleared, so a
                // later reconnect builds a fresh one.
                if (pathRenders[i] != null) {
                    UnityEngine.Object.Destroy(pathRenders[i]);
                    pathRenders[i] = null;
                }
            }
        }
        MaterialManager.AssignToSteamPipe(meshRenderer, _isAboveOverlayLayer);
    }

    /// <summary>
    /// Inlet and outlet are marked the same way, so the stored path has no direction; MoveDir.None
    /// is skipped, letting a caller add just one end.
    /// </summary>
    public override void AddPipeDir(MoveDir inletDir, MoveDir outletDir) {
        if (inletDir != MoveDir.None) {
            pathDirs[(int)inletDir] = 1;
        }
        if (outletDir != MoveDir.None) {
            pathDirs[(int)outletDir] = 1;
        }
    }

    public override void ClearPipeDir(MoveDir dir) {
        pathDirs[(int)dir] = 0;
    }

    /// <summary>
    /// Inlet and outlet checks read the same entry, so any connected side counts as both.
    /// </summary>
    public override bool HasPathOutletFacing(MoveDir outletDir) {
        return pathDirs[(int)outletDir] != 0;
    }

    public override bool HasPathInletFacing(MoveDir inletDir) {
        return pathDirs[(int)inletDir] != 0;
    }
}
