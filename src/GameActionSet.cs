/*
 * Defines every input action the game reads through InControl, gives each a default keyboard or
 * mouse binding, and then lays any bindings saved in PlayerPrefs over those defaults. The
 * constructor creates the actions, joins the directional button pairs into axis actions, loads
 * saved bindings and sets up how the controls menu listens when the player rebinds. Every binding
 * accepted during listening is written back to PlayerPrefs at once, under the same key that
 * loading and resetting use. The remaining methods store, clear and label bindings, and choose
 * which mouse action counts as targeting.
 */
using System;
using InControl;
using UnityEngine;

public class GameActionSet : PlayerActionSet {

	public PlayerAction PrimaryAction;
	public PlayerAction SecondaryAction;
	public PlayerAction AltCursor;
	public PlayerAction Cancel;
	public PlayerAction Delete;
	public PlayerAction Help;
	public PlayerAction TogglePause;
	public PlayerAction ToggleHotbar;
	public PlayerAction ToggleRemoveCursor;
	public PlayerAction CameraLookMode;
	public PlayerAction CameraPanMode;
	public PlayerAction ToggleMoveCursor;
	public PlayerAction Upgrade;
	public PlayerAction IncreaseToolSize;
	public PlayerAction DecreaseToolSize;
	public PlayerAction DataOverlay;
	public PlayerAction ToggleGridOverlay;
	public PlayerAction SteamPipeOverlay;
	public PlayerAction ManaPipeOverlay;
	public PlayerAction OmniPipeOverlay;
	public PlayerAction BuildMenu;
	public PlayerAction ResearchMenu;
	public PlayerAction EconomyMenu;
	public PlayerAction GoodsSupplyMenu;
	public PlayerAction ProductionMenu;
	public PlayerAction InventoryMenu;
	public PlayerAction WorkerMenu;
	public PlayerAction RecipeSelectMenu;
	public PlayerAction CopyCursorHighlight;
	public PlayerAction ActivateHotbarItem1;
	public PlayerAction ActivateHotbarItem2;
	public PlayerAction ActivateHotbarItem3;
	public PlayerAction ActivateHotbarItem4;
	public PlayerAction ActivateHotbarItem5;
	public PlayerAction ActivateHotbarItem6;
	public PlayerAction ActivateHotbarItem7;
	public PlayerAction ActivateHotbarItem8;
	public PlayerAction ActivateHotbarGroup1;
	public PlayerAction ActivateHotbarGroup2;
	public PlayerAction ActivateHotbarGroup3;
	public PlayerAction ActivateHotbarGroup4;
	public PlayerAction OpenGameMenu;
	public PlayerAction QuickSave;
	public PlayerAction Screenshot;
	public PlayerAction CameraMoveForward;
	public PlayerAction CameraMoveBack;
	public PlayerAction CameraMoveLeft;
	public PlayerAction CameraMoveRight;
	/// <summary>
	/// Built in the constructor from the four CameraMove button actions. It reads the combined
	/// state of those buttons and has no binding of its own.
	/// </summary>
	public PlayerTwoAxisAction CameraMove;
	public PlayerAction CameraRotateCounterClockwise;
	public PlayerAction CameraRotateClockwise;
	public PlayerOneAxisAction CameraRotate;
	public PlayerAction CameraZoomIn;
	public PlayerAction CameraZoomOut;
	public PlayerOneAxisAction CameraZoom;
	public PlayerAction ObjectRotate;
	public PlayerAction AdminConsole;
	public PlayerAction ActivateBlock;
	public PlayerAction NextSong;
	public PlayerAction PreviousSong;
	public PlayerAction CopyProperties;
	public PlayerAction PasteProperties;

	
	
	/// <summary>
	/// The order matters: actions must exist before bindings are added to them, and defaults must
	/// be added before LoadBindings. That way saved bindings replace the defaults, while Reset can
	/// still restore the defaults.
	/// </summary>
	public GameActionSet() {
		PrimaryAction = CreatePlayerAction("PlayerActionPrimary");
		SecondaryAction = CreatePlayerAction("PlayerActionSecondary");
		AltCursor = CreatePlayerAction("PlayerActionAlt");
		Cancel = CreatePlayerAction("PlayerActionCancel");
		Delete = CreatePlayerAction("PlayerActionDelete");
		Help = CreatePlayerAction("PlayerActionHelp");
		BuildMenu = CreatePlayerAction("PlayerActionBuildMenu");
		ResearchMenu = CreatePlayerAction("PlayerActionResearchMenu");
		InventoryMenu = CreatePlayerAction("PlayerActionInventoryMenu");
		ProductionMenu = CreatePlayerAction("PlayerActionProductionMenu");
		EconomyMenu = CreatePlayerAction("PlayerActionEconomyMenu");
		GoodsSupplyMenu = CreatePlayerAction("PlayerActionGoodsSupplyMenu");
		WorkerMenu = CreatePlayerAction("PlayerActionWorkerMenu");
		RecipeSelectMenu = CreatePlayerAction("PlayerActionRecipeSelectMenu");
		TogglePause = CreatePlayerAction("PlayerActionTogglePause");
		ToggleMoveCursor = CreatePlayerAction("PlayerActionToggleMoveCursor");
		ToggleHotbar = CreatePlayerAction("PlayerActionToggleHotbar");
		ToggleRemoveCursor = CreatePlayerAction("PlayerActionToggleRemoveCursor");
		CameraLookMode = CreatePlayerAction("PlayerActionCameraLookMode");
		CameraPanMode = CreatePlayerAction("PlayerActionCameraPanMode");
		Upgrade = CreatePlayerAction("PlayerActionUpgrade");
		IncreaseToolSize = CreatePlayerAction("IncreaseToolSize");
		DecreaseToolSize = CreatePlayerAction("DecreaseToolSize");
		DataOverlay = CreatePlayerAction("PlayerActionDataOverlay");
		ToggleGridOverlay = CreatePlayerAction("PlayerActionGridOverlay");
		SteamPipeOverlay = CreatePlayerAction("PlayerActionSteamPipeOverlay");
		ManaPipeOverlay = CreatePlayerAction("PlayerActionManaPipeOverlay");
		OmniPipeOverlay = CreatePlayerAction("PlayerActionOmniPipeOverlay");
		CopyCursorHighlight = CreatePlayerAction("PlayerActionCopyCursorHighlight");
		ActivateHotbarItem1 = CreatePlayerAction("ActivateHotbarItem1");
		ActivateHotbarItem2 = CreatePlayerAction("ActivateHotbarItem2");
		ActivateHotbarItem3 = CreatePlayerAction("ActivateHotbarItem3");
		ActivateHotbarItem4 = CreatePlayerAction("ActivateHotbarItem4");
		ActivateHotbarItem5 = CreatePlayerAction("ActivateHotbarItem5");
		ActivateHotbarItem6 = CreatePlayerAction("ActivateHotbarItem6");
		ActivateHotbarItem7 = CreatePlayerAction("ActivateHotbarItem7");
		ActivateHotbarItem8 = CreatePlayerAction("ActivateHotbarItem8");
		ActivateHotbarGroup1 = CreatePlayerAction("ActivateHotbarGroup1");
		ActivateHotbarGroup2 = CreatePlayerAction("ActivateHotbarGroup2");
		ActivateHotbarGroup3 = CreatePlayerAction("ActivateHotbarGroup3");
		ActivateHotbarGroup4 = CreatePlayerAction("ActivateHotbarGroup4");
		ActivateBlock = CreatePlayerAction("PlayerActionActivateBlock");
		OpenGameMenu = CreatePlayerAction("PlayerActionOpenGameMenu");
		QuickSave = CreatePlayerAction("PlayerActionQuickSave");
		Screenshot = CreatePlayerAction("PlayerActionScreenshot");
		AdminConsole = CreatePlayerAction("PlayerActionAdminConsole");
		NextSong = CreatePlayerAction("PlayerActionNextSong");
		PreviousSong = CreatePlayerAction("PlayerActionPreviousSong");
		CopyProperties = CreatePlayerAction("PlayerActionCopyProperties");
		PasteProperties = CreatePlayerAction("PlayerActionPasteProperties");
		CameraMoveLeft = CreatePlayerAction("PlayerActionCameraMoveLeft");
		CameraMoveRight = CreatePlayerAction("PlayerActionCameraMoveRight");
		CameraMoveBack = CreatePlayerAction("PlayerActionCameraMoveBack");
		CameraMoveForward = CreatePlayerAction("PlayerActionCameraMoveForward");
		// Arguments run negative X, positive X, negative Y, positive Y. So holding A gives x = -1
		// and holding W gives y = +1.
		CameraMove = CreateTwoAxisPlayerAction(CameraMoveLeft, CameraMoveRight, CameraMoveBack, CameraMoveForward);
		CameraRotateCounterClockwise = CreatePlayerAction("PlayerActionCameraRotateCounterClockwise");
		CameraRotateClockwise = CreatePlayerAction("PlayerActionCameraRotateClockwise");
		// The first argument is the negative side. E (clockwise) gives -1 and Q (counterclockwise)
		// gives +1.
		CameraRotate = CreateOneAxisPlayerAction(CameraRotateClockwise, CameraRotateCounterClockwise);
		CameraZoomIn = CreatePlayerAction("PlayerActionCameraZoomIn");
		CameraZoomOut = CreatePlayerAction("PlayerActionCameraZoomOut");
		// Zoom out is the negative side, so scrolling toward PositiveScrollWheel (zoom in) gives
		// +1.
		CameraZoom = CreateOneAxisPlayerAction(CameraZoomOut, CameraZoomIn);
		ObjectRotate = CreatePlayerAction("PlayerActionObjectRotate");
		
		// Key.R is also the default for ResearchMenu and RecipeSelectMenu below. The set itself
		// does nothing to keep these three actions apart.
		ObjectRotate.AddDefaultBinding(Key.R);
		AltCursor.AddDefaultBinding(Key.Tab);
		PrimaryAction.AddDefaultBinding(Mouse.LeftButton);
		SecondaryAction.AddDefaultBinding(Mouse.RightButton);
		Cancel.AddDefaultBinding(Key.Z);
		Delete.AddDefaultBinding(Key.Delete);
		Help.AddDefaultBinding(Key.Period);
		TogglePause.AddDefaultBinding(Key.Space);
		ToggleHotbar.AddDefaultBinding(Key.H);
		// C alone is bound here, while CopyProperties further down uses Control together with C.
		CopyCursorHighlight.AddDefaultBinding(Key.C);
		ToggleRemoveCursor.AddDefaultBinding(Key.X);
		
		// Camera look and pan are bound to mouse buttons, not keys, so rebinding them relies on
		// IncludeMouseButtons being set below.
		CameraLookMode.AddDefaultBinding(Mouse.MiddleButton);
		CameraPanMode.AddDefaultBinding(Mouse.Button4);
		Upgrade.AddDefaultBinding(Key.U);
		IncreaseToolSize.AddDefaultBinding(Key.PageUp);
		DecreaseToolSize.AddDefaultBinding(Key.PageDown);
		ToggleMoveCursor.AddDefaultBinding(Key.M);
		DataOverlay.AddDefaultBinding(Key.F);
		BuildMenu.AddDefaultBinding(Key.B);
		InventoryMenu.AddDefaultBinding(Key.I);
		ResearchMenu.AddDefaultBinding(Key.R);
		EconomyMenu.AddDefaultBinding(Key.O);
		GoodsSupplyMenu.AddDefaultBinding(Key.L);
		ProductionMenu.AddDefaultBinding(Key.P);
		WorkerMenu.AddDefaultBinding(Key.K);
		RecipeSelectMenu.AddDefaultBinding(Key.R);
		ToggleGridOverlay.AddDefaultBinding(Key.G);
		ActivateBlock.AddDefaultBinding(Key.Return);
		AdminConsole.AddDefaultBinding(Key.Backquote);
		
		ActivateHotbarItem1.AddDefaultBinding(Key.Key1);
		ActivateHotbarItem2.AddDefaultBinding(Key.Key2);
		ActivateHotbarItem3.AddDefaultBinding(Key.Key3);
		ActivateHotbarItem4.AddDefaultBinding(Key.Key4);
		ActivateHotbarItem5.AddDefaultBinding(Key.Key5);
		ActivateHotbarItem6.AddDefaultBinding(Key.Key6);
		ActivateHotbarItem7.AddDefaultBinding(Key.Key7);
		ActivateHotbarItem8.AddDefaultBinding(Key.Key8);
		
		ActivateHotbarGroup1.AddDefaultBinding(Key.F1);
		ActivateHotbarGroup2.AddDefaultBinding(Key.F2);
		ActivateHotbarGroup3.AddDefaultBinding(Key.F3);
		ActivateHotbarGroup4.AddDefaultBinding(Key.F4);
		OpenGameMenu.AddDefaultBinding(Key.F10);
		QuickSave.AddDefaultBinding(Key.F5);
		Screenshot.AddDefaultBinding(Key.F11);
		
		NextSong.AddDefaultBinding(Key.RightBracket);
		PreviousSong.AddDefaultBinding(Key.LeftBracket);
		CopyProperties.AddDefaultBinding(new KeyCombo(Key.Control, Key.C));
		PasteProperties.AddDefaultBinding(new KeyCombo(Key.Control, Key.V));

		CameraMoveLeft.AddDefaultBinding(Key.A);
		CameraMoveRight.AddDefaultBinding(Key.D);
		CameraMoveBack.AddDefaultBinding(Key.S);
		CameraMoveForward.AddDefaultBinding(Key.W);
		CameraRotateCounterClockwise.AddDefaultBinding(Key.Q);
		CameraRotateClockwise.AddDefaultBinding(Key.E);
		CameraZoomIn.AddDefaultBinding(Mouse.PositiveScrollWheel);
		CameraZoomOut.AddDefaultBinding(Mouse.NegativeScrollWheel);
		// Runs after all defaults are in place, so stored bindings override them. If nothing is
		// stored, the defaults stay.
		LoadBindings();
		// If stored bindings put Escape on Cancel, only Cancel is reset to its defaults (Z). This
		// is not saved here, so PlayerPrefs keeps the Escape binding until the next SaveBindings
		// call.
		if (Cancel.HasBinding(new KeyBindingSource(Key.Escape))) {
			Cancel.ResetBindings();
		}
		// Settings used while the controls menu listens for a new binding. Each action keeps one
		// binding, several actions may share the same input, and mouse buttons can be captured.
		ListenOptions = new BindingListenOptions {
			AllowDuplicateBindingsPerSet = true,
			MaxAllowedBindings = 1U,
			IncludeMouseButtons = true
		};
		// Escape works as "abort rebinding": listening stops, the menu refreshes, and returning
		// false rejects the binding. Any other input returns true and is accepted.
		ListenOptions.OnBindingFound = delegate(PlayerAction action, BindingSource BindingSource) {
			if (BindingSource == new KeyBindingSource(Key.Escape)) {
				action.StopListeningForBinding();
				Menu.Instance.controlsMenu.OnBindingChanged();
				return false;
			}
			return true;
		};
		// Runs after an accepted binding is applied. The menu refreshes, then the whole set is
		// saved, so each rebind persists at once.
		ListenOptions.OnBindingAdded = delegate(PlayerAction action, BindingSource BindingSource)
		{
			Menu.Instance.controlsMenu.OnBindingChanged();
			SaveBindings();
		};
	}
	
	
	/// <summary>
	/// Reads the string that SaveBindings writes under "Bindings". With no such key the current
	/// bindings are left as they are.
	/// </summary>
	public void LoadBindings() {
		if(!PlayerPrefs.HasKey("Bindings")) return;
		string json = PlayerPrefs.GetString("Bindings");
		Load(json);
	}
	
	/// <summary>
	/// Targeting follows the player preference: PrimaryAction by default, SecondaryAction when
	/// secondary targeting is on.
	/// </summary>
	public PlayerAction PlayerTargetingAction() {
		if (!Preferences.IsSecondaryTargeting) {
			return PrimaryAction;
		}
		return SecondaryAction;
	}
	
	/// <summary>
	/// Save serialises the bindings of every action in the set into one string. It is stored under
	/// the key LoadBindings reads.
	/// </summary>
	public void SaveBindings() {
		var json = Save();
		PlayerPrefs.SetString("Bindings", json);
	}

	/// <summary>
	/// Reset restores the defaults added in the constructor. The stored key is then deleted so a
	/// later LoadBindings does not bring back the old bindings.
	/// </summary>
	public void ResetBindings() {
		Reset();
		PlayerPrefs.DeleteKey("Bindings");
	}
	
	/// <summary>
	/// Only the first binding is ever used, because both branches return on the first pass of the
	/// loop. For a binding whose Name is "Page Up", the lookup key becomes "InputBindingPageUp".
	/// The localized text is returned if that key exists, otherwise the raw Name.
	/// </summary>
	public string LabelForActionBinding(PlayerAction action) {
		foreach (var keyPair in action.Bindings) {
			var key = "InputBinding" + keyPair.Name.Replace(" ", "");
			
			if (LocalizationManager.HasLocalizedValueForKey(key)) {
				return TextDisplay.Text(key);
			} else {
				return keyPair.Name;
			}
		}

		// Reached only when the action has no bindings at all.
		return "unmappedKey";
	}

	
}
