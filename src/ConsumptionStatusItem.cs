/*
 * Shows one satisfaction category row: its component item icons, a consumption slider, a happiness
 * slider and a happiness label, with a locked look when the category is not yet available.
 * ConfigureCategory builds the icons, LoadProgressValue binds a live ProgressValueHappiness, and
 * UpdateDisplay refreshes the row from it. The selected icon and the label are redrawn only when
 * their cached values change or isStale is set. LoadHeader instead turns the row into a column
 * header with a time icon and a happiness icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsumptionStatusItem : ListButton {
	public CostGrid inputItemGrid;

	public Image backgroundImage;

	public InteractiveMenuElement happinessIcon;

	public Slider consumptionSlider;

	public Slider happinessSlider;

	public SatisfactionCategory category;

	public GameObject consumptionIconPrefab;

	public InteractiveMenuElement lockedIcon;

	public Image lockedTierImage;

	private ProgressValueHappiness currentHappinessValue;

	private ItemType displayedItemType;

	private int displayedHappinessAmount;

	private List<ConsumptionItemIcon> consumptionItemIcons;

	/// <summary>
	/// Forces the next UpdateDisplay to redraw the selected icon and happiness label even when the
	/// cached values match; Clear and ConfigureCategory set it, and UpdateDisplay resets it.
	/// </summary>
	private bool isStale;

	public void LoadHeader() {
		consumptionItemIcons = new List<ConsumptionItemIcon>();
		happinessIcon.gameObject.SetActive(true);
		buttonText.enabled = false;
		Menu.AddItemIcon(inputItemGrid.grid.transform).LoadItem(ItemType.UtilityConsumptionTime);
		happinessSlider.value = 0f;
		consumptionSlider.value = 0f;
		backgroundImage.color = new Color(0.22f, 0.22f, 0.23f, 1f);
		happinessIcon.defaultHoverText = TextDisplay.Text("Happiness");
		lockedIcon.gameObject.SetActive(false);
	}

	public void LoadProgressValue(ProgressValueHappiness p) {
		currentHappinessValue = p;
		// A null value clears the row, and UpdateDisplay then does nothing because it acts only on
		// a bound value.
		if (p == null) {
			Clear();
		} else {
			happinessIcon.gameObject.SetActive(false);
		}
		UpdateDisplay();
	}

	public void ConfigureCategory(SatisfactionCategory categoryToAssign) {
		isStale = true;
		consumptionItemIcons = new List<ConsumptionItemIcon>();
		Clear();
		category = categoryToAssign;
		// The shown level is minHouseUpgrades + 1; for example, 2 upgrades reads as level 3.
		lockedIcon.defaultHoverText = TextDisplay.FormattedString("HouseLevelRequired", (categoryToAssign.minHouseUpgrades + 1).ToString());
		buttonText.text = TextDisplay.SignedInt(Data.ValueForSatisfyingCategory(category.requestedGoodsCategory));
		ConsumptionItemIcon.AddCategoryComponents(category, inputItemGrid.grid.transform, consumptionItemIcons);
	}

	public void Clear() {
		happinessSlider.value = 0f;
		consumptionSlider.value = 0f;
		buttonText.text = string.Empty;
		inputItemGrid.Clear();
		consumptionItemIcons.Clear();
		displayedItemType = ItemType.None;
		displayedHappinessAmount = 0;
		isStale = true;
	}

	/// <summary>
	/// Selects only the icon whose item matches the consumed item; when nothing is consumed or the
	/// consumption value is zero or less, every icon is deselected and reset to white.
	/// </summary>
	private void LoadConsumedItem(ItemType t) {
		displayedItemType = currentHappinessValue.consumedItemType;
		if (t == ItemType.None || currentHappinessValue.currentValue <= 0f) {
			foreach (ConsumptionItemIcon consumptionItemIcon in consumptionItemIcons) {
				consumptionItemIcon.SetSelectionState(false);
				consumptionItemIcon.itemIcon.color = Color.white;
			}
		} else {
			foreach (ConsumptionItemIcon consumptionItemIcon2 in consumptionItemIcons) {
				consumptionItemIcon2.SetSelectionState(consumptionItemIcon2.loadedItem == displayedItemType);
			}
		}
	}

	private void LoadHappinessAmount(int amount) {
		displayedHappinessAmount = amount;
		// Zero goes through the plain number formatter and any other amount through the signed
		// one.
		if (amount == 0) {
			buttonText.text = TextDisplay.LocalizedNumber(0);
		} else {
			buttonText.text = TextDisplay.SignedInt(amount);
		}
	}

	public void UpdateDisplay() {
		if (currentHappinessValue != null) {
			if (currentHappinessValue.isLocked) {
				inputItemGrid.gameObject.SetActive(false);
				lockedIcon.gameObject.SetActive(true);
				// A locked row hides the item grid and shows the tier that unlocks it, using the
				// same +1 offset as the hover text.
				lockedTierImage.sprite = IconManager.SpriteForItemTier(currentHappinessValue.satisfactionCategory.minHouseUpgrades + 1, true);
				backgroundImage.color = ColorManager.ColorFromRGBA(3f, 41f, 48f, 255f);
			} else {
				backgroundImage.color = ColorManager.ColorFromRGBA(35f, 92f, 103f, 255f);
				inputItemGrid.gameObject.SetActive(true);
				lockedIcon.gameObject.SetActive(false);
			}
			if (isStale || displayedItemType != currentHappinessValue.consumedItemType) {
				LoadConsumedItem(currentHappinessValue.consumedItemType);
			}
			// The label turns grey whenever happiness is zero or less.
			buttonText.color = ((currentHappinessValue.happinessValue > 0f) ? Color.white : Color.grey);
			if (isStale || displayedHappinessAmount != currentHappinessValue.HappinessValue()) {
				LoadHappinessAmount(currentHappinessValue.HappinessValue());
			}
			consumptionSlider.value = currentHappinessValue.currentValue;
			happinessSlider.value = currentHappinessValue.happinessValue;
			isStale = false;
		}
	}
}
