using UnityEngine;

/// <summary>
/// The player's camera rig: a pivot on the ground turned by playerRotation, a vertical rotator
/// tilted by elevation and the camera pulled back by zoom. Its state is written to and read from
/// save files, and kept aside on request.
/// </summary>
public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// A screen effect on the camera that the video preferences switch on or off.
    /// </summary>
    public class ImageEffect : MonoBehaviour
    {
    }

    private static CameraManager instance;

    /// <summary>
    /// The rig is part of the main scene.
    /// </summary>
    public static CameraManager Instance => instance;

    public const float DefaultElevation = 50f;
    public const float DefaultZoom = 24f;
    public const float DefaultRotation = 45f;

    // How far the player's input takes the rig: a held key moves it MoveSpeed units a second (the
    // screen edges up to twice that) and turns or tilts it TurnSpeed degrees a second, a wheel notch
    // pulls the camera ZoomPerNotch units in, and in look and pan mode each pixel the mouse travels
    // turns LookPerPixel degrees or drags the ground PanPerPixel units.
    public const float MoveSpeed = 15f;
    public const float TurnSpeed = 90f;
    public const float ZoomPerNotch = 2f;
    public const float LookPerPixel = 0.2f;
    public const float PanPerPixel = 0.05f;
    // The camera looks down between 10 degrees (just above the horizon) and 85 (nearly straight
    // down), from 5 to 60 units back from the pivot.
    public const float MinElevation = 10f;
    public const float MaxElevation = 85f;
    public const float MinZoom = 5f;
    public const float MaxZoom = 60f;

    public Camera gameCamera;
    public Transform verticalRotator;
    public ImageEffect tiltShift;
    public ImageEffect antialiasing;
    public ImageEffect ambientOcclusion;
    public ProgressAnimator welcomeAnimation;

    public float playerRotation = DefaultRotation;
    public float elevation = DefaultElevation;
    public float zoom = DefaultZoom;
    public Bounds cameraBounds;

    private bool hasTempState;
    private Vector3 tempPosition;
    private float tempRotation;
    private float tempElevation;
    private float tempZoom;

    void Awake()
    {
        instance = this;
        // the camera hangs below the vertical rotator, which turns below the rig
        verticalRotator.SetParent(transform, false);
        gameCamera.transform.SetParent(verticalRotator, false);
        gameCamera.gameObject.tag = "MainCamera";
        welcomeAnimation = new ProgressAnimator(1f);
        ApplyState();
    }

    void Update()
    {
        welcomeAnimation.UpdateWithTime(TimeManager.deltaMenuTime);
    }

    /// <summary>
    /// After UserInput has read this frame's camera input: the rig moves the way the camera faces,
    /// turns, tilts and zooms by it. The turn stays within 0 to 360 degrees.
    /// </summary>
    void LateUpdate()
    {
        GameState state = GameManager.Instance.gameState;
        if (state != GameState.InGame && state != GameState.MapEditor)
        {
            return;
        }
        UserInput input = CustomCursor.Instance.userInput;
        float dt = TimeManager.deltaMenuTime;
        Vector2 move = (input.cameraMoveInput + input.ScreenEdgeMove()) * MoveSpeed * dt;
        float turn = input.cameraRotateDirection * TurnSpeed * dt;
        float tilt = input.cameraRotateDirectionVertical * TurnSpeed * dt;
        if (input.isInCameraLookMode)
        {
            turn += input.mouseDelta.x * LookPerPixel;
            tilt -= input.mouseDelta.y * LookPerPixel;
        }
        else if (input.isInCameraPanMode)
        {
            move -= input.mouseDelta * PanPerPixel;
        }
        transform.position = ClampedToBounds(transform.position + Quaternion.Euler(0f, playerRotation, 0f) * new Vector3(move.x, 0f, move.y));
        playerRotation = Mathf.Repeat(playerRotation + turn, 360f);
        elevation = Mathf.Clamp(elevation + tilt, MinElevation, MaxElevation);
        zoom = Mathf.Clamp(zoom - input.zoomInput * ZoomPerNotch, MinZoom, MaxZoom);
        ApplyState();
    }

    private void ApplyState()
    {
        transform.rotation = Quaternion.Euler(0f, playerRotation, 0f);
        verticalRotator.localRotation = Quaternion.Euler(elevation, 0f, 0f);
        gameCamera.transform.localPosition = new Vector3(0f, 0f, -zoom);
        gameCamera.transform.localRotation = Quaternion.identity;
    }

    public void SaveCameraState(GameSaveFile file)
    {
        file.cameraTransform = new TransformData(transform);
        file.cameraElevation = elevation;
        file.cameraZoom = zoom;
        file.cameraRotation = playerRotation;
    }

    /// <summary>
    /// Files without a camera keep the current view; a zoom of zero is taken as not saved.
    /// </summary>
    public void RestoreCameraState(GameSaveFile file)
    {
        if (null != file.cameraTransform)
        {
            transform.position = file.cameraTransform.GetPosition();
        }
        playerRotation = file.cameraRotation;
        elevation = file.cameraElevation;
        if (file.cameraZoom > 0f)
        {
            zoom = file.cameraZoom;
        }
        ApplyState();
    }

    public void SaveTempCameraState()
    {
        hasTempState = true;
        tempPosition = transform.position;
        tempRotation = playerRotation;
        tempElevation = elevation;
        tempZoom = zoom;
    }

    public void RestoreTempCameraState()
    {
        if (!hasTempState)
        {
            return;
        }
        transform.position = tempPosition;
        playerRotation = tempRotation;
        elevation = tempElevation;
        zoom = tempZoom;
        ApplyState();
    }

    public void ResetView()
    {
        transform.position = cameraBounds.size == Vector3.zero ? Vector3.zero : cameraBounds.center;
        playerRotation = DefaultRotation;
        elevation = DefaultElevation;
        zoom = DefaultZoom;
        ApplyState();
    }

    public void CenterOn(GameObject target)
    {
        if (null == target)
        {
            return;
        }
        transform.position = ClampedToBounds(target.transform.position);
    }

    /// <summary>
    /// The pivot may travel over every terrain chunk that exists.
    /// </summary>
    public void CalculateCameraBounds()
    {
        bool hasAny = false;
        Bounds b = new Bounds();
        foreach (TerrainContainer container in TerrainManager.Instance.terrainDictionary.Values)
        {
            Vector3 min = new GridPos(container.minGridPosCoord.x, 0, container.minGridPosCoord.z).WorldVector;
            Vector3 max = new GridPos(container.maxGridPosCoord.x, 0, container.maxGridPosCoord.z).WorldVector;
            if (!hasAny)
            {
                b.SetMinMax(Vector3.Min(min, max), Vector3.Max(min, max));
                hasAny = true;
            }
            else
            {
                b.Encapsulate(min);
                b.Encapsulate(max);
            }
        }
        cameraBounds = b;
        transform.position = ClampedToBounds(transform.position);
    }

    private Vector3 ClampedToBounds(Vector3 p)
    {
        if (cameraBounds.size == Vector3.zero)
        {
            return p;
        }
        return new Vector3(Mathf.Clamp(p.x, cameraBounds.min.x, cameraBounds.max.x), p.y, Mathf.Clamp(p.z, cameraBounds.min.z, cameraBounds.max.z));
    }
}
