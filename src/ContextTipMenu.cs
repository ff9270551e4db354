/*
 * Builds a background-overlay list of input bindings for what the cursor can do right now.
 * ShowForCurrentCursor rebuilds only while the preference is on, the game is in progress and
 * isStale is set. It lists the cursor's primary and secondary actions, any selection, rotation for
 * structures or buildings, tool size and cancel, then clears isStale. AddItem turns each
 * PlayerAction into one row with a mouse icon or a key name.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

public class ContextTipMenu : MenuListPanel {
	public GameObject headerObject;

	public Text headerText;

	public bool isStale;

	public override MenuClassification IsModal() {
		return MenuClassification.BackgroundOverlay;
	}

	private void ShowForSelection() {
		WorldEntity worldEntity = c.selectedWorldEntities.SingleSelectedEntity();
		if (null != worldEntity) {
			headerText.text = worldEntity.Title();
		}
		if (c.IsSelectionRotateable()) {
			AddItem(c.userInput.gameActionSet.ObjectRotate);
		}
		if (c.IsSelectionDeletable()) {
			AddItem(c.userInput.gameActionSet.Delete);
		}
		if (c.selectedWorldEntities.worldEntities.Count > 0) {
			AddItem(c.userInput.gameActionSet.Help);
		}
		if (listItems != null && listItems.Count > 0) {
			Show();
		} else {
			Hide();
		}
	}

	public void CalcVisibility() {
	}

	public void Minimize() {
	}

	/// <summary>
	/// Closing also stores false under the context-commands preference key.
	/// </summary>
	public void Close() {
		Hide();
		Preferences.SetBoolValue("PrefInterfaceKeyContextCommands", false);
	}

	public void ShowForCurrentCursor() {
		if (!Preferences.ShowContextControlsMenu) {
			Hide();
			return;
		}
		// Without isStale set, the current rows stay as they are.
		if (!isStale) {
			return;
		}
		if (GameManager.Instance.gameState != GameState.InGame) {
			Hide();
			return;
		}
		// headerObject is kept so the header row survives the rebuild.
		ClearListItemsExcept(headerObject);
		headerText.text = c.primaryAction != null ? c.primaryAction.GetHeader() : string.Empty;
		// Primary and secondary rows are listed only while selectedWorldEntities is not assigned.
		if (!CustomCursor.Instance.selectedWorldEntities.isAssigned) {
			if (c.primaryAction != null) {
				AddItem(c.userInput.gameActionSet.PrimaryAction, c.primaryAction.Label());
			}
			if (c.secondaryAction != null) {
				AddItem(c.userInput.gameActionSet.SecondaryAction, c.secondaryAction.Label());
			}
		}
		string text = c.primaryAction != null ? c.primaryAction.AltCursorLabel() : null;
		if (text != null) {
			AddItem(c.userInput.gameActionSet.AltCursor, text);
		}
		if (c.selectedWorldEntities.worldEntities.Count > 0) {
			ShowForSelection();
		}
		if (c.cursorStructureType != StructureType.None) {
			// Structures get a rotate row if they use a specified path-direction cursor or are not
			// direction-agnostic.
			if (Structure.UsesSpecifiedPathDirCursor(c.cursorStructureType) || !Structure.IsDirectionAgnostic(c.cursorStructureType)) {
				AddItem(c.userInput.gameActionSet.ObjectRotate);
			}
		}
		if (c.cursorBuildingType != BuildingType.None) {
			AddItem(c.userInput.gameActionSet.ObjectRotate);
		}
		if (c.primaryAction != null && c.primaryAction.IsAffectedByCursorSize()) {
			AddItem(c.userInput.gameActionSet.IncreaseToolSize);
			AddItem(c.userInput.gameActionSet.DecreaseToolSize);
		}
		if (c.IsAnyActionAssigned()) {
			AddItem(c.userInput.gameActionSet.Cancel);
		}
		Show();
		isStale = false;
	}

	public void AddItem(PlayerAction playerAction) {
		AddItem(playerAction, TextDisplay.Text(playerAction.Name));
	}

	public void AddItem(PlayerAction playerAction, string actionLabel) {
		// Only the first binding is shown, because the loop returns after it; an action with no
		// bindings adds no row. Left, right and middle mouse buttons map to icons, and any other
		// binding is shown by its name.
		foreach (BindingSource current in playerAction.Bindings) {
			if (current is MouseBindingSource) {
				MouseBindingSource mouseBindingSource = (MouseBindingSource)current;
				if (mouseBindingSource.Control == Mouse.LeftButton) {
					AddItem(IconManager.Instance.inputLMB, actionLabel);
				} else if (mouseBindingSource.Control == Mouse.RightButton) {
					AddItem(IconManager.Instance.inputRMB, actionLabel);
				} else if (mouseBindingSource.Control == Mouse.MiddleButton) {
					AddItem(IconManager.Instance.inputMMB, actionLabel);
				} else {
					AddItem(Truncated(current.Name), actionLabel);
				}
			} else {
				AddItem(Truncated(current.Name), actionLabel);
			}
			return;
		}
	}

	public void AddItem(Sprite iconSprite, string valueText) {
		ContextMenuItem contextMenuItem = (ContextMenuItem)GetListItem();
		contextMenuItem.iconImage.sprite = iconSprite;
		contextMenuItem.buttonText.text = valueText;
		contextMenuItem.inputKeyLabel.gameObject.SetActive(false);
	}

	public void AddItem(string keyText, string valueText) {
		ContextMenuItem contextMenuItem = (ContextMenuItem)GetListItem();
		// Key rows hide the icon, while the sprite overload hides the key label instead.
		contextMenuItem.iconImage.gameObject.SetActive(false);
		contextMenuItem.buttonText.text = valueText;
		contextMenuItem.inputKeyLabel.text = keyText;
	}

	/// <summary>
	/// Shortens two long key names, for example Escape to ESC; any other name passes through
	/// unchanged.
	/// </summary>
	private string Truncated(string s) {
		switch (s) {
		case "Escape":
			return "ESC";
		case "Tab":
			return "TAB";
		default:
			return s;
		}
	}
}
