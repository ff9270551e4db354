/*
 * Represents one buildable entry in a list, which can be a building, structure, cursor tool,
 * farming action or placeable item. It shows the entry's label, icon, cost and lock state and
 * hands drags to the cursor. Each Load method stores the object, wires the icon's hover callbacks
 * through ConfigureBuildIcon, and stops early with a locked icon and a disabled state when the
 * unlock check reports LockedByRequirements. If the entry is not locked, the method loads the
 * cached cost and refreshes affordability. Hover shows help text, and hover-out clears it along
 * with any tutorial alert.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/*
 * Buttons on the sliding menu that allow players to select what they want to build.
 */
public class BuildButton : ListItem, IBeginDragHandler
{
	/// <summary>
	/// A value of None means the field is unused; ClearAlert and OnBeginDrag test these fields in a
	/// fixed order to find the loaded kind.
	/// </summary>
	public BuildingType buildingType;
	public StructureType structureType;
	public CursorTool cursorTool;
	public DynamicItemIcon buildObjectIcon;

	public override void LoadBuilding (BuildingType t)
	{
		loadedObject = t;
		buildingType = t;
		buttonText.text = TextDisplay.LabelForBuilding (t);

		ConfigureBuildIcon (t);

		var b = UnlockManager.GetBuildingAvailability (t);
		if (b == BuildObjectAvailability.LockedByRequirements) {
			var lockedIcon = GameObject.Instantiate (Menu.Instance.lockedIconPrefab, costGrid.transform).GetComponent<LockedIcon> ();
			lockedIcon.loadedObject = t;
			SetDisabledState (true);
			return;
		}

		costGrid.LoadPlayerCost (Crafting.GetCachedBuildingCost (t));

		// A negative maximum means there is no limit shown. With a maximum of 3 and 1 already
		// built, the label becomes "Label (1/3)".
		var count = GameManager.Instance.MaxForBuildingType (t);
		if (count >= 0) {
			int activeCount = BuildingManager.Instance.NumBuildingsOfType (t);
			buttonText.text = string.Format ("{0} ({1}/{2})", buttonText.text, activeCount, count);
		}

		costGrid.UpdatePlayerAffordability ();
	}

	public void ConfigureBuildIcon (object obj)
	{
		buildObjectIcon.loadedObject = obj;
		buildObjectIcon.iconImage.sprite = IconManager.GetSprite (obj);
		// The handlers are added with +=, so each call on the same icon adds another copy of them.
		buildObjectIcon.onHoverDelegate += OnHoveredBuildObjectIcon;
		buildObjectIcon.onHoverOutDelegate += OnHoveredOutBuildObjectIcon;
		buildObjectIcon.clickResponder = this;
		buildObjectIcon.onHoverDelegate += OnHoveredChildElement;
	}

	public void OnHoveredBuildObjectIcon (InteractiveMenuElement element)
	{
		var icon = (DynamicItemIcon)element;
		if (icon.loadedObject != null) {
			// The type is compared exactly, so only a BuildingType gets the building tooltip;
			// every other object goes to ShowObject.
			if (icon.loadedObject.GetType () == typeof(BuildingType)) {
				var building = (BuildingType)icon.loadedObject;
				Menu.Instance.itemTooltipPanel.ShowBuilding (building);
			} else {
				Menu.Instance.itemTooltipPanel.ShowObject (icon.loadedObject);
			}
		}
	}

	public void OnHoveredOutBuildObjectIcon (InteractiveMenuElement element)
	{
		Menu.Instance.itemTooltipPanel.Hide ();
	}

	public override void LoadStructure (StructureType t)
	{
		loadedObject = t;
		structureType = t;
		buttonText.text = TextDisplay.LabelForStructureType (t);

		ConfigureBuildIcon (t);

		var b = UnlockManager.GetStructureAvailability (t);
		if (b == BuildObjectAvailability.LockedByRequirements) {
			var lockedIcon = GameObject.Instantiate (Menu.Instance.lockedIconPrefab, costGrid.transform).GetComponent<LockedIcon> ();
			lockedIcon.loadedObject = t;
			SetDisabledState (true);
			return;
		}

		if (costGrid != null)
			costGrid.LoadPlayerCost (Crafting.GetCachedStructureCost (t));

		costGrid.UpdatePlayerAffordability ();
	}

	public override void LoadCursorTool (CursorTool t)
	{
		base.LoadCursorTool (t);
		ConfigureBuildIcon (t);
		cursorTool = t;
		costGrid.UpdatePlayerAffordability ();
	}

	public void LoadFarmingAction (FarmingAction t)
	{
		buttonText.text = TextDisplay.LabelForFarmingAction (t);
		ConfigureBuildIcon (t);
		loadedObject = t;

		var b = UnlockManager.GetFarmingActionAvailability (t);
		if (b == BuildObjectAvailability.LockedByRequirements) {
			var lockedIcon = GameObject.Instantiate (Menu.Instance.lockedIconPrefab, costGrid.transform).GetComponent<LockedIcon> ();
			lockedIcon.loadedObject = t;
			SetDisabledState (true);
			return;
		}

			
		costGrid.LoadPlayerCost (Crafting.GetCachedFarmingCost (t));
		costGrid.UpdatePlayerAffordability ();
	}

	public void LoadResourceItem (ItemType t)
	{
		loadedItem = t;
		loadedObject = t;

		ConfigureBuildIcon (t);

		if (null != buttonText)
			buttonText.text = TextDisplay.LabelForNaturalResource (t);
		iconImage.sprite = IconManager.SpriteForNaturalResource (t);
		// The icon is hidden when the item is None.
		iconImage.enabled = t != ItemType.None;

		var b = UnlockManager.GetItemPlacementAvailability (t);
		if (b == BuildObjectAvailability.LockedByRequirements) {
			var lockedIcon = GameObject.Instantiate (Menu.Instance.lockedIconPrefab, costGrid.transform).GetComponent<LockedIcon> ();
			lockedIcon.loadedObject = t;
			SetDisabledState (true);
			return;
		}

		if (costGrid != null)
			costGrid.LoadPlayerCost (Crafting.GetCachedPlaceItemCost (t));
		
		costGrid.UpdatePlayerAffordability ();
	}

	private string HelpText ()
	{
		// Handles String for Generic, StructureType, BuildingType, and char (Workers / ItemType)
		return TextDisplay.GetDescription (loadedObject);
	}

	public override void OnHover ()
	{
		base.OnHover ();
		Menu.Instance.playerMessagePanel.ShowMessage (HelpText ());
	}

	public override void OnHoverOut ()
	{
		base.OnHoverOut ();
		Menu.Instance.playerMessagePanel.ShowMessage (null);
		// Moving the pointer off the button also dismisses its alert and the matching tutorial
		// alert.
		ClearAlert ();
	}

	public void ClearAlert ()
	{
		SetAlertState (false);

		// Only the first non-None kind, checked in this order, has its tutorial alert removed.
		if (buildingType != BuildingType.None) {
			GameManager.Instance.tutorialManager.RemoveAlert (buildingType);
		} else if (structureType != StructureType.None) {
			GameManager.Instance.tutorialManager.RemoveAlert (structureType);
		} else if (loadedItem != ItemType.None) {
			GameManager.Instance.tutorialManager.RemoveAlert (loadedItem);
		}
	}

	public override void SetAlertState (bool enable)
	{
		if (enable) {
			// At most one alert object exists. Disabling destroys it and nulls the reference, so a
			// later enable creates a new one.
			if (null == buttonAlert) {
				var buttonAlertObj = UnityEngine.Object.Instantiate (Menu.Instance.buttonAlertPrefab, this.transform);
				buttonAlert = buttonAlertObj.GetComponent<ButtonAlert> ();
			}
		} else if (null != buttonAlert) {	// clear alert
			GameObject.Destroy (buttonAlert.gameObject);
			buttonAlert = null;
		}
	}
		
	public override void OnBeginDrag (PointerEventData eventData)
	{
		base.OnBeginDrag (eventData);
		//Passthrough drag state to hotbar slot
		if (buildingType != BuildingType.None) {
			CustomCursor.Instance.draggedItem.Set (buildingType);
		} else if (structureType != StructureType.None) {
			CustomCursor.Instance.draggedItem.Set (structureType);
		} else if (cursorTool != CursorTool.None) {
			CustomCursor.Instance.draggedItem.Set (cursorTool);
		} else if (loadedItem != ItemType.None) {
			// Agents and conveyors are carried as items; any other item type is carried as a
			// natural resource.
			if (Item.IsItemAgent (loadedItem) || Item.IsConveyor (loadedItem)) {
				CustomCursor.Instance.draggedItem.SetItem (loadedItem);
			} else {
				CustomCursor.Instance.draggedItem.SetNaturalResource (loadedItem);
			}
		} else {
			// This covers entries with none of the typed fields set, such as farming actions, by
			// passing the raw object.
			CustomCursor.Instance.draggedItem.LoadObject (loadedObject);
		}
		Menu.Instance.cursorDisplay.UpdateCursorIcons ();

		if (!Menu.Instance.hotbarPanel.IsVisible ()) {
			// Records that this drag opened the hotbar before showing it.
			Menu.Instance.hideHotbarOnDragEnd = true;
			Menu.Instance.hotbarPanel.Show ();
		}
	}
}
