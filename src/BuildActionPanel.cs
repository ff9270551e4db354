/*
 * Keeps a bar of action buttons in step with the cursor tool, the open panels, the overlay view
 * and the pause state. Init creates one button per mode, in either the main grid or the overlay
 * grid, and records each in a dictionary keyed by mode. UpdateDisplay reads Menu, CustomCursor and
 * TimeManager to set each button's selected and disabled state and to show or hide the overlay
 * grid. OnActionPressed routes a press to the cursor, a panel or TimeManager, and a panel button
 * closes back to select mode when its panel is already open. Init must run first, because every
 * other method reads the dictionary it creates.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vexe.Runtime.Extensions;
using TMPro;

/*
 * Displays the player's action buttons and the overlay view buttons, reflecting which actions are currently active.
 */
public class BuildActionPanel : MenuPanel
{
	public ActionStatusBar actionStatusBar;
	public BounceEffect statusBarBounceEffect;

	public GameObject playerActionButtonPrefab;

	public Image backgroundImage;
	public HorizontalLayoutGroup buttonGrid;
	public HorizontalLayoutGroup altButtonGrid;

	public Image actionRegionHighlight;
	public HighlightAnimator actionRegionHighlightAnimator;
	/// <summary>
	/// UpdateDisplay clears this flag at its start; nothing in this class sets it to true.
	/// </summary>
	public bool isStale;

	/// <summary>
	/// Holds one button per mode, so adding the same mode twice replaces the earlier entry.
	/// </summary>
	Dictionary<PlayerActionMode, ActionCategoryButton> actionButtons;

	/// <summary>
	/// Reads the singleton on every access rather than keeping a copy.
	/// </summary>
	CustomCursor cursor { get { return CustomCursor.Instance; }}

	// Called once when Menu initializes - load Actions that are always visible
	public void Init ()
	{
		actionButtons = new Dictionary<PlayerActionMode, ActionCategoryButton> (new PlayerActionModeComparer ());

		// Passing null hides the status bar and empties its cost grid before any button exists.
		SetBuildItem (null);
		AddActionButton (PlayerActionMode.Select, buttonGrid);
		AddActionButton (PlayerActionMode.Build, buttonGrid);
		AddActionButton (PlayerActionMode.Remove, buttonGrid);
		AddActionButton (PlayerActionMode.Move, buttonGrid);
		AddActionButton (PlayerActionMode.Research, buttonGrid);
		AddActionButton (PlayerActionMode.Economy, buttonGrid);
		AddActionButton (PlayerActionMode.GoodsSupply, buttonGrid);
		AddActionButton (PlayerActionMode.Production, buttonGrid);
		AddActionButton (PlayerActionMode.Inventory, buttonGrid);
		AddActionButton (PlayerActionMode.Workers, buttonGrid);
		AddActionButton (PlayerActionMode.ToggleGridView, buttonGrid);
		AddActionButton (PlayerActionMode.ViewSteam, altButtonGrid);
		AddActionButton (PlayerActionMode.ViewMana, altButtonGrid);
		AddActionButton (PlayerActionMode.ViewOmni, altButtonGrid);
		// Pause and Menu come after the overlay buttons in code but go in the main grid, so there
		// they follow ToggleGridView.
		AddActionButton (PlayerActionMode.Pause, buttonGrid);
		AddActionButton (PlayerActionMode.Menu, buttonGrid);
		altButtonGrid.gameObject.SetActive (false);
	}

	/// <summary>
	/// The prefab must carry an ActionCategoryButton; otherwise GetComponent returns null and
	/// LoadAction throws.
	/// </summary>
	ActionCategoryButton AddActionButton (PlayerActionMode mode, HorizontalLayoutGroup parentLayoutGroup)
	{
		var buttonObj = GameObject.Instantiate (playerActionButtonPrefab, parentLayoutGroup.transform);
		var button = buttonObj.GetComponent<ActionCategoryButton> ();
		button.LoadAction (mode);
		actionButtons [mode] = button;

		return button;
	}

	public void ClearAlerts ()
	{
		ActionCategoryButton row;
		// TryGetValue skips the call quietly if no Build button was added.
		if (actionButtons.TryGetValue (PlayerActionMode.Build, out row)) {
			row.SetAlertState (false);
		}	
	}

	public void UpdateDisplay ()
	{
		isStale = false;

		bool altBarVisible = false;
		// There are two overlay sources: the view the menu currently shows, and the layer tied to
		// the structure type held by the cursor.
		var overlayLayer = Menu.Instance.OverlayState ();
		var cursorOverlay = cursor.cursorStructureType.OverlayLayer ();
		// The indexer throws if ToggleGridView was never added; Init adds it.
		var viewGridRow = actionButtons [PlayerActionMode.ToggleGridView];
		viewGridRow.SetSelectionState (overlayLayer != StructureOverlayLayer.None);

		// The overlay grid shows when either source is not None. For example, with no active view
		// and a Mana structure on the cursor, the grid appears.
		if (overlayLayer != StructureOverlayLayer.None) {
			altBarVisible = true;
		} else if (cursorOverlay != StructureOverlayLayer.None) {
			altBarVisible = true;
		}
		altButtonGrid.gameObject.SetActive (altBarVisible);

		foreach (var kv in actionButtons) {
			if (kv.Key == PlayerActionMode.Select) {
				// Select counts as active only while no modal menu is open, even if the cursor
				// tool is already Select.
				kv.Value.SetSelectionState (cursor.cursorTool == CursorTool.Select && !Menu.Instance.IsShowingModalMenu ());
			}
			if (kv.Key == PlayerActionMode.Remove) {
				kv.Value.SetSelectionState (cursor.cursorTool == CursorTool.RemoveBlockFilter);
			}
			if (kv.Key == PlayerActionMode.Move) {
				kv.Value.SetSelectionState (cursor.cursorTool == CursorTool.Move);
			}
			if (kv.Key == PlayerActionMode.Build) {
				kv.Value.SetSelectionState (Menu.Instance.buildMenu.IsVisible ());
			}
			if (kv.Key == PlayerActionMode.Research) {
				kv.Value.SetSelectionState (Menu.Instance.researchPanel.IsVisible ());
			}
			if (kv.Key == PlayerActionMode.Production) {
				kv.Value.SetSelectionState (Menu.Instance.productionChartPanel.IsVisible ());
			}
			if (kv.Key == PlayerActionMode.Economy) {
				kv.Value.SetSelectionState (Menu.Instance.economyPanel.IsVisible ());
			}
			if (kv.Key == PlayerActionMode.GoodsSupply) {
				kv.Value.SetSelectionState (Menu.Instance.goodsSupplyPanel.IsVisible ());
			}
			if (kv.Key == PlayerActionMode.Workers) {
				kv.Value.SetSelectionState (Menu.Instance.workerOverviewPanel.IsVisible ());
			}
			if (kv.Key == PlayerActionMode.Inventory) {
				kv.Value.SetSelectionState (Menu.Instance.playerInventoryPanel.IsVisible ());
			}
			if (kv.Key == PlayerActionMode.ViewSteam) {
				kv.Value.SetSelectionState (overlayLayer == StructureOverlayLayer.Steam);
				// A button is disabled when the cursor's layer is set and differs from its own.
				// With a Mana structure on the cursor, Steam and Omni are disabled and Mana stays
				// usable.
				kv.Value.SetDisabledState (cursorOverlay != StructureOverlayLayer.None && cursorOverlay != StructureOverlayLayer.Steam);
			}
			if (kv.Key == PlayerActionMode.ViewMana) {
				kv.Value.SetSelectionState (overlayLayer == StructureOverlayLayer.Mana);
				kv.Value.SetDisabledState (cursorOverlay != StructureOverlayLayer.None && cursorOverlay != StructureOverlayLayer.Mana);
			}
			if (kv.Key == PlayerActionMode.ViewOmni) {
				kv.Value.SetSelectionState (overlayLayer == StructureOverlayLayer.Omni);
				kv.Value.SetDisabledState (cursorOverlay != StructureOverlayLayer.None && cursorOverlay != StructureOverlayLayer.Omni);
			}
			if (kv.Key == PlayerActionMode.Pause) {
				kv.Value.SetSelectionState (TimeManager.isPaused);
			}
			if (kv.Key == PlayerActionMode.Menu) {
				kv.Value.SetSelectionState (Menu.Instance.IsGameMenuVisible ());
			}
		}
	}

	public bool IsTerrainUnlocked ()
	{
		// Always returns true.
		return true;
	}

	public void UpdatePauseIcon ()
	{
		ActionCategoryButton rowButton;
		if (actionButtons.TryGetValue (PlayerActionMode.Pause, out rowButton)) {
			// Only the icon and action change; the dictionary key stays Pause, so UpdateDisplay's
			// Pause branch still finds this button.
			if (TimeManager.isPaused)
				rowButton.LoadAction (PlayerActionMode.Unpause);
			else
				rowButton.LoadAction (PlayerActionMode.Pause);
			// If the cursor is resting on this button, hover is run again so its hover display
			// matches the new action.
			if (CustomCursor.Instance.highlightedMenuElement == rowButton)
				rowButton.OnCursorHover ();
		}
	}

	public void SetBuildItem (CursorAction action)
	{
		actionStatusBar.costGrid.Clear ();
		// The bar shows only for a non-null action that reports it needs it. The cost grid is
		// emptied on every call.
		actionStatusBar.gameObject.SetActive (action != null && action.ShowsActionStatusBar ());
	}

	public void OnActionPressed (PlayerActionMode mode)
	{
		// Modes with no case here do nothing.
		switch (mode) {
		case PlayerActionMode.Select:
			{
				// revert to select mode if on a submenu
				OnSelectPressed ();
				break;
			}
		case PlayerActionMode.Build:
			{
				OnBuildPressed ();
				break;
			}
		case PlayerActionMode.Remove:
			{
				CustomCursor.Instance.AssignPrimaryActionFromObject (CursorTool.RemoveBlockFilter);
				break;
			}
		case PlayerActionMode.Move:
			{
				CustomCursor.Instance.AssignPrimaryActionFromObject (CursorTool.Move);
				break;
			}
		case PlayerActionMode.Economy:
			{
				// Pressing a panel's button while that panel is open reverts the cursor to select
				// instead of showing the panel again.
				if (Menu.Instance.economyPanel.IsVisible())
					OnSelectPressed ();
				else
					Menu.Instance.economyPanel.Show ();
				break;
			}
		case PlayerActionMode.GoodsSupply:
			{
				if (Menu.Instance.goodsSupplyPanel.IsVisible())
					OnSelectPressed ();
				else
					Menu.Instance.goodsSupplyPanel.ShowOverall ();
				break;
			}
		case PlayerActionMode.ToggleGridView:
			{
				// Toggles using the last overlay the menu remembers, not a fixed layer.
				Menu.Instance.ToggleLogicPlane (Menu.Instance.lastOverlayView);
				break;
			}
		case PlayerActionMode.ViewDefault:
			{
				Menu.Instance.ToggleLogicPlane (StructureOverlayLayer.None);
				break;
			}
		case PlayerActionMode.ViewSteam:
			{
				Menu.Instance.SetTargetOverlayState (StructureOverlayLayer.Steam);
				break;
			}
		case PlayerActionMode.ViewMana:
			{
				Menu.Instance.SetTargetOverlayState (StructureOverlayLayer.Mana);
				break;
			}
		case PlayerActionMode.ViewOmni:
			{
				Menu.Instance.SetTargetOverlayState (StructureOverlayLayer.Omni);
				break;
			}
		case PlayerActionMode.Production:
			{
				if (Menu.Instance.productionChartPanel.IsVisible ())
					OnSelectPressed ();
				else
					Menu.Instance.productionChartPanel.Show ();
				break;
			}
		case PlayerActionMode.Inventory:
			{
				if (Menu.Instance.playerInventoryPanel.IsVisible ())
					OnSelectPressed ();
				else
					Menu.Instance.playerInventoryPanel.Show ();
				break;
			}
		case PlayerActionMode.Pause:
			// Pause and Unpause both toggle, because UpdatePauseIcon swaps which action the same
			// button carries.
			TimeManager.TogglePause ();
			break;
		case PlayerActionMode.Unpause:
			TimeManager.TogglePause ();
			break;
		case PlayerActionMode.Workers:
			{
				if (Menu.Instance.workerOverviewPanel.IsVisible ())
					OnSelectPressed ();
				else
					Menu.Instance.workerOverviewPanel.Show ();
				break;
			}
		case PlayerActionMode.Research:
			{
				if (Menu.Instance.researchPanel.IsVisible ())
					OnSelectPressed ();
				else
					Menu.Instance.researchPanel.Show ();
				break;
			}
		case PlayerActionMode.Menu:
			{
				Menu.Instance.ShowGameMenu ();
				break;
			}
		}
	}

	public void OnSelectPressed ()
	{
		CustomCursor.Instance.RevertToSelect ();
	}

	public void OnBuildPressed ()
	{
		Menu.Instance.buildMenu.Show ();
	}
}
