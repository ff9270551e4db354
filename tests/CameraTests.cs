using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The camera rig follows the player's camera input, and the save keeps the view it gives.
[Collection("Game")]
public class CameraTests : IDisposable
{
    public void Dispose() => EngineLoop.ClearScene();

    [Fact]
    public void KeysAndWheelMoveTurnAndZoomTheSavedView()
    {
        EngineLoop.ClearScene();
        TestWorld.NewGame();
        CameraManager rig = CameraManager.Instance;
        Vector3 start = rig.transform.position;
        Vector3 facing = Quaternion.Euler(0f, rig.playerRotation, 0f) * Vector3.forward;
        float rotation = rig.playerRotation;
        float zoom = rig.zoom;
        string errors = TestWorld.Run("press W", "wait 30", "release W", "press E", "wait 10", "release E", "scroll 3",
            "key Escape", "call BasicMenu.OnSavePressed", "set FileMenu.fileNameInput view", "call FileMenu.OnSavePressed");
        Assert.DoesNotContain("Exception", errors);

        JObject save = JObject.Parse(File.ReadAllText(FileManager.FullPathForSaveFile("view", FileSource.ApplicationPersistentData)));
        Vector3 moved = new Vector3((float)save["cameraTransform"]["pX"], (float)save["cameraTransform"]["pY"], (float)save["cameraTransform"]["pZ"]) - start;
        // W moves the way the camera faced; E, the clockwise turn, lowers the rotation (the ground turns
        // clockwise on the screen); the wheel turned forward zooms in
        Assert.True(moved.magnitude > 1f);
        Assert.True(Vector3.Dot(moved.normalized, facing) > 0.999f);
        Assert.InRange((float)save["cameraRotation"], rotation - 90f, rotation - 1f);
        Assert.Equal(zoom - 3 * CameraManager.ZoomPerNotch, (float)save["cameraZoom"]);
        // the pointer still lands on the column it points at, through the moved view
        TestWorld.Run("point 8 8");
        Assert.Equal((8, 8), (CustomCursor.Instance.highlightedActionPos.x, CustomCursor.Instance.highlightedActionPos.z));
    }
}
