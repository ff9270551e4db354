/*
 * Turns Unity and InControl input into cursor actions, camera values, menu and hotbar commands,
 * and it does so each time UpdateInput runs. Nothing in this class calls UpdateInput, so it runs
 * only when another component calls it. UpdateInput first zeroes the camera values that last one
 * update, then routes by state: a focused text field blocks the hotkeys, the map editor gets
 * camera and cursor actions, and in-game input goes through CheckGameInputs. CheckGameInputs
 * checks modifiers, the universal keys, modal panels, the hotbar and the hotkey set for the
 * current context. The public camera fields and look/pan flags are shared state for other code to
 * read. The static helpers resolve PlayerActionMode values through the action set reached via
 * CustomCursor.Instance.userInput.
 */
using UnityEngine;
using InControl;

public class UserInput : MonoBehaviour {

	public Vector2 mouseDownPosition = Vector2.zero;
	/// <summary>
	/// Mouse position recorded at the end of the previous UpdateInput; CheckCameraMoveInputs
	/// subtracts it from the current position to get mouseDelta.
	/// </summary>
	public Vector2 lastMouse = Vector2.zero;
    public Vector3 debugMouse = Vector3.zero;
    public Vector2 mouseDelta = Vector2.zero;
    /// <summary>
    /// Mouse offset from cameraPanOrigin, scaled so a full screen width or height equals 8; zero
    /// while no camera move input is held.
    /// </summary>
    public Vector2 cameraPanDelta = Vector2.zero;
    public float cameraRotateDirection = 0, cameraRotateDirectionVertical = 0;
    public float zoomInput = 0;

    /// <summary>
    /// Chooses which hotkey set CheckGameInputs consults after the general in-game keys;
    /// OnCursorModeChanged keeps it in step with the cursor.
    /// </summary>
    public InputContext inputContext;
    public Vector2 cameraMoveInput = Vector2.zero;
    /// <summary>
    /// Captured when camera move input starts: the midpoint between the mouse and the screen
    /// centre. Example: on 1920x1080 with the mouse at (1600,900), the centre is (960,540) and the
    /// origin is (1280,720).
    /// </summary>
    public Vector2 cameraPanOrigin = Vector2.zero;
    /// <summary>
    /// True while CameraMove is non-zero; only the false-to-true change captures a new
    /// cameraPanOrigin.
    /// </summary>
    public bool isMovingCamera = false;

    /// <summary>
    /// Accumulated menu delta time the cursor has spent in a screen-edge band; reset to zero once
    /// it is in no band, and used to ramp edge-scroll speed.
    /// </summary>
    public float timeAtScreenEdge;
    /// <summary>
    /// While set, CheckCameraMoveInputs discards camera input each update until no camera move or
    /// rotate key is held, then clears this flag itself.
    /// </summary>
    public bool isWaitingForNeutralAxis = false;
    /// <summary>
    /// ScreenEdgeMove returns zero unless this is set.
    /// </summary>
    public bool allowScreenEdgeScrolling = false;

    /// <summary>
    /// These properties fetch the singletons on every access instead of caching a reference.
    /// </summary>
    private BuildActionPanel buildActionPanel { get { return Menu.Instance.buildActionPanel; } }
    private BuildMenu buildMenu { get { return Menu.Instance.buildMenu; } }
    private CustomCursor cursor { get { return CustomCursor.Instance; } }
    private Menu menu { get { return Menu.Instance; } }
    public static bool allowRightMouseCancel;

    // Game Actions
    public GameActionSet gameActionSet;

    /// <summary>
    /// Refreshed only in CheckGameInputs; Shift reverses object rotation and turns a hotbar key
    /// into a store instead of an activate.
    /// </summary>
    public bool isShiftButtonDown = false;
    public bool isControlButtonDown = false;

    /// <summary>
    /// Set when the look or pan button goes down and cleared on its release in
    /// CheckCameraMoveInputs, or by ClearCameraMoveFlags.
    /// </summary>
    public bool isInCameraLookMode = false;
    public bool isInCameraPanMode = false;

    [SerializeField]
    private bool ignoreCameraInputs;

    /// <summary>
    /// Builds the action set that every check method and the static binding helpers read, so it
    /// must exist before UpdateInput or any helper runs.
    /// </summary>
    void Awake() {
        Debug.Log("User Input Awake");
        gameActionSet = new GameActionSet();
    }

    /// <summary>
    /// Sets PlacingObject when the cursor has any action assigned and Default otherwise; the
    /// context only changes when this is called.
    /// </summary>
    public void OnCursorModeChanged () {
        if (CustomCursor.Instance.IsAnyActionAssigned()) {
            inputContext = InputContext.PlacingObject;
        } else {
            inputContext = InputContext.Default;
        }
    }

    // Input handling based on context
    private void CheckDefaultHotkeys() {
        // Only the first matching action in this else-if chain is handled per update, so two
        // hotkeys pressed together run just the earlier one.
        if (gameActionSet.Delete.WasPressed) {
            cursor.OnDeletePressed();
        } else if (gameActionSet.ObjectRotate.WasPressed) {
            // Shift held means counter-clockwise.
            bool isCounterClock = isShiftButtonDown;
            CustomCursor.Instance.RotateCursor(isCounterClock);
        } else if (gameActionSet.ResearchMenu.WasPressed) {
            menu.researchPanel.Show();
        } else if (gameActionSet.EconomyMenu.WasPressed) {
            menu.economyPanel.Show();
        } else if (gameActionSet.GoodsSupplyMenu.WasPressed) {
            menu.goodsSupplyPanel.ShowOverall();
        } else if (gameActionSet.ProductionMenu.WasPressed) {
            menu.productionChartPanel.Show();
        } else if (gameActionSet.InventoryMenu.WasPressed) {
            menu.playerInventoryPanel.Show();
        } else if (gameActionSet.WorkerMenu.WasPressed) {
            menu.workerOverviewPanel.Show();
        } else if (gameActionSet.DataOverlay.WasPressed) {
            // Pressing DataOverlay shows the overlay and its release, checked further down the
            // chain, hides it again, so the overlay stays up only while held.
            menu.ShowDataOverlay();
        } else if (gameActionSet.Upgrade.WasPressed) {
            CustomCursor.Instance.TryUpgradeCurrent();
        } else if (gameActionSet.DataOverlay.WasReleased) {
            menu.HideDataOverlay();
        } else if (gameActionSet.NextSong.WasPressed) {
            MusicPlayer.Instance.PlayNext();
        } else if (gameActionSet.PreviousSong.WasPressed) {
            MusicPlayer.Instance.Back();
        } else if (gameActionSet.ToggleGridOverlay.WasPressed) {
            menu.ToggleLogicPlane();
        } else if (gameActionSet.ManaPipeOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Mana);
        } else if (gameActionSet.SteamPipeOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Steam);
        } else if (gameActionSet.OmniPipeOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Omni);
        } else if (gameActionSet.Help.WasPressed) {
            // Opens the guide on any one of the currently selected world entities.
            menu.guideMenu.ShowTarget(CustomCursor.Instance.selectedWorldEntities.GetAnyEntity());
        } else if (gameActionSet.BuildMenu.WasPressed) {
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
            menu.buildMenu.Show();
        } else if (gameActionSet.ActivateBlock.WasPressed) {
            CustomCursor.Instance.TryActivateCurrent();
        }
    }

    /// <summary>
    /// While placing, only these four actions respond; menu, overlay, delete and upgrade hotkeys
    /// from CheckDefaultHotkeys are not checked.
    /// </summary>
    private void CheckPlaceObjectKeys() {
        if (gameActionSet.AltCursor.WasPressed) {
            CustomCursor.Instance.AltCursor();
        } else if (gameActionSet.ObjectRotate.WasPressed) {
            bool isCounterClock = isShiftButtonDown;
            CustomCursor.Instance.RotateCursor(isCounterClock);
        } else if (gameActionSet.BuildMenu.WasPressed) {
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
            menu.buildMenu.Show();
        } else if (gameActionSet.ToggleGridOverlay.WasPressed) {
            menu.ToggleLogicPlane();
        }
    }

    /// <summary>
    /// Runs before modal panel handling in CheckGameInputs, so these keys also work while a modal
    /// panel is open.
    /// </summary>
    public void CheckUniversalInGameKeys () {
        // Pause cannot be toggled while the game is menu-paused.
        if (!TimeManager.isMenuPaused && gameActionSet.TogglePause.WasPressed) {
            TimeManager.TogglePause();
        }

        // Escape is read straight from Unity, not the action set, and passes true; the Cancel
        // action passes false. Escape is ignored in the update in which a text field was exited,
        // so leaving a field does not also escape the cursor.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (Menu.DidExitTextInputField == false) {
                cursor.Escape(true);
            }
        } else if (gameActionSet.Cancel.WasPressed) {
            cursor.Escape(false);
        } else if (gameActionSet.QuickSave.WasPressed) {
            // Without a current file name, quick save opens the save dialog instead.
            if (GameManager.Instance.currentFileName != null) {
                FileManager.QuickSave();
            } else {
                Menu.Instance.fileMenu.ShowSave(GameManager.Instance.currentFileName);
            }
        } else if (gameActionSet.OpenGameMenu.WasPressed) {
            Menu.Instance.ShowGameMenu();
        } else if (gameActionSet.Screenshot.WasPressed) {
            Platform.TakeScreenshot();
        }
    }

    /// <summary>
    /// Called while a text field has focus; it handles nothing, so gameplay hotkeys stay silent
    /// while typing.
    /// </summary>
    public void CheckTextInputHotkeys () {
    }

    public void CheckMenuClicks ()
    {
        // Forwards left mouse press and release straight to the highlighted menu element in any
        // game state; both calls can happen in one update.
        if (null != CustomCursor.Instance.highlightedMenuElement)
        {
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                CustomCursor.Instance.highlightedMenuElement.OnCursorPress();
            }
            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                CustomCursor.Instance.highlightedMenuElement.OnCursorRelease();
            }
        }
    }
	
    public void CheckAdminHotkeys() {
		// Runs before the text-field check in UpdateInput, so the console key works while typing.
		// Showing the console focuses it; hiding it clears the text-field flag so hotkeys resume.
		if (GameManager.Instance.gameState == GameState.InGame && gameActionSet.AdminConsole.WasPressed) {
			menu.debugInput.gameObject.SetActive (!menu.debugInput.gameObject.activeInHierarchy);
			if (menu.debugInput.gameObject.activeInHierarchy) {
				Menu.SetFocusOnInputField (menu.debugInput);
			} else {
                Menu.IsInTextInputField = false;
            }
		}
	}

    public void UpdateInput() {
        // Camera values last one update: clearing them first leaves them zero in states that skip
        // CheckCameraMoveInputs, such as text input, launch menus or a non-research modal panel.
        ClearCameraInputs();
        CheckAdminHotkeys();
        CheckMenuClicks();

        // Exactly one branch runs per update; a focused text field wins over every game state.
        if (Menu.IsInTextInputField) {
            CheckTextInputHotkeys();
        } else if (GameManager.Instance.gameState == GameState.LaunchMenus) {
            CheckMenuNavigationKeys();
        } else if (GameManager.Instance.gameState == GameState.MapEditor) {
            CheckCameraMoveInputs();
            CheckActionKeys();
        } else if (GameManager.Instance.gameState == GameState.InGame) {
            CheckGameInputs();
        }

		// Both positions are recorded after all checks, so the next update's mouseDelta measures
		// movement since this one.
		debugMouse = Input.mousePosition;
        lastMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        // Reset here so the Escape suppression in CheckUniversalInGameKeys lasts one update only.
        Menu.DidExitTextInputField = false;
	}

    private void CheckGameInputs () {
        // Any change in Control state forces the cursor to refresh its target.
        bool wasControlDown = isControlButtonDown;
        isControlButtonDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        isShiftButtonDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        if (wasControlDown != isControlButtonDown) {
            CustomCursor.Instance.forceTargetRefresh = true;
        }
        
        CheckUniversalInGameKeys();

        // A modal panel takes over: it handles its own hotkeys, then only cursor actions run, plus
        // camera movement for the research panel; hotbar and context hotkeys are skipped.
        MenuPanel modalPanel = Menu.Instance.TopModalPanel();
        if (null != modalPanel) {
            modalPanel.CheckModalHotkeys();
            if (modalPanel == Menu.Instance.researchPanel) {
                CheckCameraMoveInputs();
            }
            CheckActionKeys(); // to work with Research menus
        }
        else if (Menu.Instance.ModalMenuState() == 0) {
            CheckCameraMoveInputs();
            CheckActionKeys();
            // One action from this chain runs per update; the context hotkey check after it runs
            // regardless.
            if (gameActionSet.ToggleHotbar.WasPressed) {
                if (!Menu.Instance.hotbarPanel.IsVisible()) {
                    SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
                    Menu.Instance.hotbarPanel.Show();
                } else {
                    SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CloseMenu);
                    Menu.Instance.hotbarPanel.Hide();
                }
            } else if (gameActionSet.ActivateHotbarItem1.WasPressed) {
                TestHotbar(1);
            } else if (gameActionSet.ActivateHotbarItem2.WasPressed) {
                TestHotbar(2);
            } else if (gameActionSet.ActivateHotbarItem3.WasPressed) {
                TestHotbar(3);
            } else if (gameActionSet.ActivateHotbarItem4.WasPressed) {
                TestHotbar(4);
            } else if (gameActionSet.ActivateHotbarItem5.WasPressed) {
                TestHotbar(5);
            } else if (gameActionSet.ActivateHotbarItem6.WasPressed) {
                TestHotbar(6);
            } else if (gameActionSet.ActivateHotbarItem7.WasPressed) {
                TestHotbar(7);
            } else if (gameActionSet.ActivateHotbarItem8.WasPressed) {
                TestHotbar(8);
            } else if (gameActionSet.ActivateHotbarGroup1.WasPressed) {
                LoadHotbar(1);
            } else if (gameActionSet.ActivateHotbarGroup2.WasPressed) {
                LoadHotbar(2);
            } else if (gameActionSet.ActivateHotbarGroup3.WasPressed) {
                LoadHotbar(3);
            } else if (gameActionSet.ActivateHotbarGroup4.WasPressed) {
                LoadHotbar(4);
            } else if (gameActionSet.CopyProperties.WasPressed) {
                cursor.copyPropertiesTool.CopyFromCurrent();
            } else if (gameActionSet.PasteProperties.WasPressed) {
                cursor.copyPropertiesTool.PasteToCurrent();
            } else if (gameActionSet.CopyCursorHighlight.WasPressed) {
                CustomCursor.Instance.CopyCurrentHighlight();
            } else if (gameActionSet.ToggleRemoveCursor.WasPressed) {
                // If either remove tool is active, the stored build tool is restored; otherwise
                // the current tool is stored and RemoveBlockFilter takes over.
                if (CustomCursor.Instance.cursorTool == CursorTool.RemoveBlockFilter || CustomCursor.Instance.cursorTool == CursorTool.RemoveBlock) {
                    CustomCursor.Instance.ToggleBackToBuildType();
                } else {
                    CustomCursor.Instance.StoreBuildType();
                    CustomCursor.Instance.AssignPrimaryActionFromObject(CursorTool.RemoveBlockFilter);
                }
            } else if (gameActionSet.ToggleMoveCursor.WasPressed) {
                // Same toggle pattern as remove, for the Move tool.
                if (CustomCursor.Instance.cursorTool == CursorTool.Move) {
                    CustomCursor.Instance.ToggleBackToBuildType();
                } else {
                    cursor.StoreBuildType();
                    cursor.AssignPrimaryActionFromObject(CursorTool.Move);
                }
            } else if (gameActionSet.IncreaseToolSize.WasPressed) {
                // Tool size changes by one step per press.
                cursor.ModifyToolSize(1);
            } else if (gameActionSet.DecreaseToolSize.WasPressed) {
                cursor.ModifyToolSize(-1);
            }

            // Runs after the chain above in the same update, so one key bound in both, like
            // ObjectRotate in both hotkey sets, can act twice.
            if (inputContext == InputContext.PlacingObject) {
                CheckPlaceObjectKeys();
            }
            else if (inputContext == InputContext.Default) {
                CheckDefaultHotkeys();
            }
        }
    }

    /// <summary>
    /// With Shift held, writes the cursor's current primary action value into the slot and stores
    /// it; without Shift, activates the slot. CheckGameInputs passes slots 1 to 8.
    /// </summary>
    private void TestHotbar(int hotbarNum) {
        if (isShiftButtonDown) {
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.BuildBlock);
            CursorAction primaryAction = CustomCursor.Instance.primaryAction;
            Menu.Instance.hotbarPanel.SetHotbarNum(hotbarNum, primaryAction.Value());
            Menu.Instance.hotbarPanel.StoreHotbarNum(hotbarNum);
        } else {
            Menu.Instance.hotbarPanel.ActivateHotbarNum(hotbarNum);
        }
    }

    /// <summary>
    /// Handles nothing in either branch, so launch menus receive only menu clicks from this class.
    /// </summary>
    private void CheckMenuNavigationKeys () {
        if (Menu.IsInTextInputField) {
            return;
        }
    }

    /// <summary>
    /// Loads every saved hotbar config whose assigned slot matches, in list order, playing a click
    /// for each and showing the panel if hidden; no match does nothing.
    /// </summary>
    private void LoadHotbar (int hotbarGroupNum) {
        for (int i = 0; i < GameManager.Instance.hotbarConfigRecords.Count; i++) {
            HotbarConfigRecord hotbarRecord = GameManager.Instance.hotbarConfigRecords[i];
            if (hotbarRecord.assignedSlot == hotbarGroupNum) {
                SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ButtonPressUp);
                Menu.Instance.hotbarPanel.LoadConfigRecord(hotbarRecord);
                if (!Menu.Instance.hotbarPanel.IsVisible()) {
                    SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
                    Menu.Instance.hotbarPanel.Show();
                }
            }
        }
    }

    /// <summary>
    /// Clears move, mouse delta, rotation and zoom; cameraPanDelta and the look/pan flags are left
    /// as they are.
    /// </summary>
    private void ClearCameraInputs () {
        cameraMoveInput = Vector2.zero;
        mouseDelta = Vector2.zero;
        cameraRotateDirection = 0f;
        cameraRotateDirectionVertical = 0f;
        zoomInput = 0f;
    }

    /// <summary>
    /// Down and hold are exclusive across the two buttons and primary wins, so secondary down or
    /// hold is ignored while primary is pressed. Releases are tested separately, so both can fire
    /// in one update.
    /// </summary>
    public void CheckActionKeys() {
        // This determines when the cursor performs its primary or secondary action

        if (gameActionSet.PrimaryAction.WasPressed) {
            cursor.OnActionDown(cursor.primaryAction);
        } else if (gameActionSet.PrimaryAction.IsPressed) {
            cursor.OnActionHold(cursor.primaryAction);
        } else if (gameActionSet.SecondaryAction.WasPressed) {
            cursor.OnActionDown(cursor.secondaryAction);
        } else if (gameActionSet.SecondaryAction.IsPressed) {
            cursor.OnActionHold(cursor.secondaryAction);
        }

        if (gameActionSet.PrimaryAction.WasReleased) {
            cursor.OnActionRelease(cursor.primaryAction);
        }

        if (gameActionSet.SecondaryAction.WasReleased) {
            cursor.OnActionRelease(cursor.secondaryAction);
        }
    }

    /// <summary>
    /// False when the mouse position lies outside the window rectangle.
    /// </summary>
    public static bool IsCursorOverScreen() {
        Rect screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
        return screenRect.Contains(Input.mousePosition);
    }

    /// <summary>
    /// Returns a scroll vector when the cursor is near a screen edge: a 50 px band left and right,
    /// 20 px top and bottom, base speed 2, scaled by InverseLerp(0.15, 1.15, time at edge).
    /// Example: 0.65 s at the left edge gives -2 × 0.5 = -1. Corners set both axes.
    /// </summary>
    public Vector2 ScreenEdgeMove() {
        if (!Application.isFocused ||
            !allowScreenEdgeScrolling ||
            !IsCursorOverScreen() ||
            GameManager.Instance.gameState != GameState.InGame ||
            CustomCursor.Instance.isOverMenus
        ) {
            // This early return leaves timeAtScreenEdge unchanged.
            return Vector2.zero;
        }

        float distanceToTriggerCameraMovement = 50f;
        float verticalDistanceToTriggerCameraMovement = 20f;
        float cameraMoveAmount = 2f;

        float x = 0;
        float y = 0;

        if (Input.mousePosition.x <= distanceToTriggerCameraMovement && Input.mousePosition.x >= 0f) {
            x = -cameraMoveAmount;
        } else if (Input.mousePosition.x >= (Screen.width - distanceToTriggerCameraMovement) && Input.mousePosition.x <= Screen.width) {
            x = cameraMoveAmount;
        }

        if (Input.mousePosition.y <= verticalDistanceToTriggerCameraMovement && Input.mousePosition.y >= 0f) {
            y = -cameraMoveAmount;
        } else if (Input.mousePosition.y >= (Screen.height - verticalDistanceToTriggerCameraMovement) && Input.mousePosition.y <= Screen.height) {
            y = cameraMoveAmount;
        }

        // The timer grows on each call, so the ramp assumes one call per update.
        if (x == 0 && y == 0) {
            timeAtScreenEdge = 0f;
        } else {
            timeAtScreenEdge += TimeManager.deltaMenuTime;
            x *= Mathf.InverseLerp(0.15f, 1.15f, timeAtScreenEdge);
            y *= Mathf.InverseLerp(0.15f, 1.15f, timeAtScreenEdge);
        }
        
        return new Vector2(x, y);
    }

    public void ClearCameraMoveFlags() {
        isInCameraPanMode = false;
        isInCameraLookMode = false;
    }

    public void CheckCameraMoveInputs() {
        cameraMoveInput = gameActionSet.CameraMove.Value;
        // The pan origin is captured only when movement starts and is kept while input continues.
        if (cameraMoveInput != Vector2.zero) {
            if (!isMovingCamera) {
                Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                cameraPanOrigin = new Vector2((Input.mousePosition.x + screenCenter.x) / 2, (Input.mousePosition.y + screenCenter.y) / 2);
            }
            isMovingCamera = true;
        } else {
            isMovingCamera = false;
        }

        cameraRotateDirection = 0f;
        cameraRotateDirectionVertical = 0f;
        zoomInput = 0f;
        // Movement since the previous UpdateInput, using lastMouse.
        mouseDelta = new Vector2(Input.mousePosition.x - lastMouse.x, Input.mousePosition.y - lastMouse.y);
        if (isMovingCamera) {
            // Example: 1920 px wide with the mouse 480 px right of the origin gives 480 / 1920 × 8
            // = 2.
            cameraPanDelta = new Vector2((Input.mousePosition.x - cameraPanOrigin.x) / Screen.width * 8f, (Input.mousePosition.y - cameraPanOrigin.y) / Screen.height * 8f);
        } else {
            cameraPanDelta = Vector2.zero;
        }
        cameraRotateDirection = gameActionSet.CameraRotate.Value;
        // Zoom input stays zero while the cursor is over a menu.
        if (!Menu.isCursorOverMenu) {
            zoomInput = gameActionSet.CameraZoom.Value;
        }

        // Runs after the values are read so it can wipe them for this update.
        if (isWaitingForNeutralAxis) {
            if (IsAnyCameraControlKeyDown()) {
                ClearCameraInputs();
            } else {
                isWaitingForNeutralAxis = false;
            }
        }

        // Camera look mode takes precedence over pan
        if (gameActionSet.CameraLookMode.WasPressed) {
            // Entering or leaving either mode forces the cursor to refresh its target.
            if (!isInCameraLookMode) {
                isInCameraLookMode = true;
                cursor.forceTargetRefresh = true;
                mouseDelta = Vector2.zero;  // Do not allow a camera move that is tracking the "up-until-now" mouse to influence the behavior
            }
        }else if (gameActionSet.CameraPanMode.WasPressed) {
            if (!isInCameraPanMode) {
                isInCameraPanMode = true;
                cursor.forceTargetRefresh = true;
            }
        }

        // If both buttons go down in one update, only look mode starts; pan needs a fresh press
        // later. Releases are checked independently below.
        if (gameActionSet.CameraLookMode.WasReleased) {
            if (isInCameraLookMode) {
                isInCameraLookMode = false;
                cursor.forceTargetRefresh = true;
            }
        }
        if (gameActionSet.CameraPanMode.WasReleased) {
            if (isInCameraPanMode) {
                isInCameraPanMode = false;
                cursor.forceTargetRefresh = true;
            }
        }
    }

    /// <summary>
    /// Localizes the action's name; resolution goes through PlayerActionForActionMode.
    /// </summary>
    public static string TextForActionMode(PlayerActionMode actionMode) {
        PlayerAction rootAction = PlayerActionForActionMode(actionMode);
        return TextDisplay.Text(rootAction.Name);
    }

    /// <summary>
    /// Empty string when the mode has no mapped action.
    /// </summary>
    public static string TextForBinding(PlayerActionMode actionMode) {
        PlayerAction action = PlayerActionForActionMode(actionMode);
        if (null != action) {
            return TextForBinding(action);
        }
        return string.Empty; 
    }

    /// <summary>
    /// Returns the first binding's name, as the loop leaves on its first pass; empty string when
    /// the action has no bindings.
    /// </summary>
    public static string TextForBinding(PlayerAction action) {
        foreach (BindingSource source in action.Bindings) {
            return source.Name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Checks the individual move and rotate actions, not the composite values; zoom does not
    /// count.
    /// </summary>
    private bool IsAnyCameraControlKeyDown() {
        return gameActionSet.CameraMoveLeft.IsPressed ||
               gameActionSet.CameraMoveRight.IsPressed ||
               gameActionSet.CameraMoveForward.IsPressed ||
               gameActionSet.CameraMoveBack.IsPressed ||
               gameActionSet.CameraRotateClockwise.IsPressed ||
               gameActionSet.CameraRotateCounterClockwise.IsPressed;
    }

    void OnDisable () {
        // Frees the action set built in Awake.
        gameActionSet.Destroy();
    }

    /// <summary>
    /// Static, so it reaches the action set through the cursor singleton rather than this instance.
    /// Pause and Unpause share TogglePause; unmapped modes return null.
    /// </summary>
    public static PlayerAction PlayerActionForActionMode (PlayerActionMode mode) {
        GameActionSet actionSet = CustomCursor.Instance.userInput.gameActionSet;

        switch (mode) {
            case PlayerActionMode.Build:
                return actionSet.BuildMenu;
            case PlayerActionMode.Economy:
                return actionSet.EconomyMenu;
            case PlayerActionMode.GoodsSupply:
                return actionSet.GoodsSupplyMenu;
            case PlayerActionMode.Production:
                return actionSet.ProductionMenu;
            case PlayerActionMode.Menu:
                return actionSet.OpenGameMenu;
            case PlayerActionMode.Remove:
                return actionSet.ToggleRemoveCursor;
            case PlayerActionMode.Move:
                return actionSet.ToggleMoveCursor;
            case PlayerActionMode.Research:
                return actionSet.ResearchMenu;
            case PlayerActionMode.Inventory:
                return actionSet.InventoryMenu;
            case PlayerActionMode.Workers:
                return actionSet.WorkerMenu;
            case PlayerActionMode.Pause:
                return actionSet.TogglePause;
            case PlayerActionMode.Unpause:
                return actionSet.TogglePause;
            case PlayerActionMode.ToggleGridView:
                return actionSet.ToggleGridOverlay;
            case PlayerActionMode.ViewMana:
                return actionSet.ManaPipeOverlay;
            case PlayerActionMode.ViewSteam:
                return actionSet.SteamPipeOverlay;
            case PlayerActionMode.ViewOmni:
                return actionSet.OmniPipeOverlay;
            default:
                break;
        }
            
        return null;
    }
}
