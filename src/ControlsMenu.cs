/*
 * Lists the game's input actions and lets the player rebind them. Show rebuilds the list in a
 * fixed order, with one ControlsListItem per PlayerAction stored in loadedObject, and
 * ConfigureListbutton fills in each row's name and current binding. Selecting a row starts
 * listening for a new binding and raises an overlay naming the action. OnBindingChanged drops the
 * overlay and refreshes every row. The reset button restores and saves the bindings, then
 * refreshes. Every row is looked up by casting loadedObject back to PlayerAction, so rows must
 * only ever hold actions.
 */
using InControl;
using UnityEngine;

public class ControlsMenu : MenuListPanel {
	public GameObject listenInterruptOverlay;

	public UnityEngine.UI.Text listenTargetActionLabel;

	/// <summary>
	/// Read fresh on each access from the cursor's user input, so every method sees the current
	/// action set and identity comparisons against its members work.
	/// </summary>
	private GameActionSet actionSet => CustomCursor.Instance.userInput.gameActionSet;

	public override void Show() {
		// Clears earlier rows so that repeated Show calls do not stack duplicates.
		if (listItems != null) {
			Menu.ClearGrid(listItemGrid);
			listItems.Clear();
		}
		// Hides the listen overlay so the menu opens showing the list rather than a rebind prompt.
		listenInterruptOverlay.SetActive(false);
		AddControl(actionSet.PrimaryAction);
		AddControl(actionSet.SecondaryAction);
		AddControl(actionSet.TogglePause);
		AddControl(actionSet.ObjectRotate);
		AddControl(actionSet.AltCursor);
		AddControl(actionSet.Cancel);
		AddControl(actionSet.Delete);
		AddControl(actionSet.Upgrade);
		AddControl(actionSet.IncreaseToolSize);
		AddControl(actionSet.DecreaseToolSize);
		AddControl(actionSet.CopyProperties);
		AddControl(actionSet.PasteProperties);
		AddControl(actionSet.CameraLookMode);
		AddControl(actionSet.CameraPanMode);
		AddControl(actionSet.ToggleMoveCursor);
		AddControl(actionSet.ToggleRemoveCursor);
		AddControl(actionSet.CopyCursorHighlight);
		AddControl(actionSet.ActivateBlock);
		AddControl(actionSet.CameraMoveForward);
		AddControl(actionSet.CameraMoveBack);
		AddControl(actionSet.CameraMoveLeft);
		AddControl(actionSet.CameraMoveRight);
		AddControl(actionSet.CameraRotateClockwise);
		AddControl(actionSet.CameraRotateCounterClockwise);
		AddControl(actionSet.CameraZoomIn);
		AddControl(actionSet.CameraZoomOut);
		AddControl(actionSet.Help);
		AddControl(actionSet.BuildMenu);
		AddControl(actionSet.ResearchMenu);
		AddControl(actionSet.EconomyMenu);
		AddControl(actionSet.GoodsSupplyMenu);
		AddControl(actionSet.ProductionMenu);
		AddControl(actionSet.WorkerMenu);
		AddControl(actionSet.InventoryMenu);
		AddControl(actionSet.DataOverlay);
		AddControl(actionSet.ToggleGridOverlay);
		AddControl(actionSet.SteamPipeOverlay);
		AddControl(actionSet.ManaPipeOverlay);
		AddControl(actionSet.OmniPipeOverlay);
		AddControl(actionSet.OpenGameMenu);
		AddControl(actionSet.QuickSave);
		AddControl(actionSet.Screenshot);
		AddControl(actionSet.AdminConsole);
		AddControl(actionSet.NextSong);
		AddControl(actionSet.PreviousSong);
		AddControl(actionSet.ToggleHotbar);
		AddControl(actionSet.ActivateHotbarItem1);
		AddControl(actionSet.ActivateHotbarItem2);
		AddControl(actionSet.ActivateHotbarItem3);
		AddControl(actionSet.ActivateHotbarItem4);
		AddControl(actionSet.ActivateHotbarItem5);
		AddControl(actionSet.ActivateHotbarItem6);
		AddControl(actionSet.ActivateHotbarItem7);
		AddControl(actionSet.ActivateHotbarItem8);
		AddControl(actionSet.ActivateHotbarGroup1);
		AddControl(actionSet.ActivateHotbarGroup2);
		AddControl(actionSet.ActivateHotbarGroup3);
		AddControl(actionSet.ActivateHotbarGroup4);
		// Rows are added before base.Show so the panel opens already populated.
		base.Show();
	}

	/// <summary>
	/// Re-labels existing rows in place rather than rebuilding them; each row must be a
	/// ControlsListItem holding a PlayerAction.
	/// </summary>
	private void Refresh() {
		if (listItems != null) {
			foreach (ListButton listItem in listItems) {
				ConfigureListbutton((ControlsListItem)listItem);
			}
		}
	}

	private void AddControl(PlayerAction action) {
		ControlsListItem controlsListItem = (ControlsListItem)GetListItem();
		controlsListItem.loadedObject = action;
		ConfigureListbutton(controlsListItem);
	}

	private void ConfigureListbutton(ControlsListItem button) {
		PlayerAction playerAction = (PlayerAction)button.loadedObject;
		// Hotbar group and item actions share two format strings filled with their number; for
		// example, ActivateHotbarItem3 uses InputActivateHotbarItem with "3". Every other action
		// uses its localized name.
		if (playerAction == actionSet.ActivateHotbarGroup1) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarGroup", "1");
		} else if (playerAction == actionSet.ActivateHotbarGroup2) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarGroup", "2");
		} else if (playerAction == actionSet.ActivateHotbarGroup3) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarGroup", "3");
		} else if (playerAction == actionSet.ActivateHotbarGroup4) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarGroup", "4");
		} else if (playerAction == actionSet.ActivateHotbarItem1) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "1");
		} else if (playerAction == actionSet.ActivateHotbarItem2) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "2");
		} else if (playerAction == actionSet.ActivateHotbarItem3) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "3");
		} else if (playerAction == actionSet.ActivateHotbarItem4) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "4");
		} else if (playerAction == actionSet.ActivateHotbarItem5) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "5");
		} else if (playerAction == actionSet.ActivateHotbarItem6) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "6");
		} else if (playerAction == actionSet.ActivateHotbarItem7) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "7");
		} else if (playerAction == actionSet.ActivateHotbarItem8) {
			button.buttonText.text = TextDisplay.FormattedString("InputActivateHotbarItem", "8");
		} else {
			button.buttonText.text = TextDisplay.Text(playerAction.Name);
		}
		// The binding label has three states: a press-a-key prompt while listening, hidden when
		// the action has no bindings, and otherwise the action set's label for its current
		// binding.
		if (playerAction.IsListeningForBinding) {
			button.keyLabel.enabled = true;
			button.keyBackground.enabled = true;
			button.keyLabel.text = $"[{TextDisplay.Text("PressInputControl")}]";
		} else if (playerAction.Bindings.Count == 0) {
			button.keyLabel.enabled = false;
			button.keyBackground.enabled = false;
		} else {
			button.keyLabel.enabled = true;
			button.keyBackground.enabled = true;
			button.keyLabel.text = actionSet.LabelForActionBinding(playerAction);
		}
	}

	public void OnBackButtonPressed() {
		// Back leads to the basic menu's Options page.
		Menu.Instance.basicMenu.ShowMenu(MenuFunction.Options);
	}

	public override void OnSelectedItem(ListButton selectedItem) {
		base.OnSelectedItem(selectedItem);
		PlayerAction playerAction = (PlayerAction)selectedItem.loadedObject;
		// Listening starts before ConfigureListbutton runs so that the row immediately shows the
		// press-a-key prompt.
		playerAction.ListenForBinding();
		listenInterruptOverlay.SetActive(true);
		listenTargetActionLabel.text = TextDisplay.Text(playerAction.Name);
		ConfigureListbutton((ControlsListItem)selectedItem);
	}

	public void OnResetButtonPressed() {
		actionSet.Reset();
		// Restored bindings are saved before Refresh redraws every row.
		actionSet.SaveBindings();
		Refresh();
	}

	public void OnBindingChanged() {
		Debug.Log("Binding changed");
		// Hiding the overlay and refreshing lets every row, including the one just rebound, show
		// its new key.
		listenInterruptOverlay.SetActive(false);
		Refresh();
	}
}
