/*
 * Item icon that also shows the item's house-sell gold value and coin icon, and hides the coin
 * when the item has no sell data. The static helpers instantiate one icon per item of a
 * satisfaction category under a parent, optionally collecting the icons into the caller's list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsumptionItemIcon : ItemIcon {
	public Text coinValueText;

	public Image coinIcon;

	public override void LoadItem(ItemType itemType) {
		base.LoadItem(itemType);
		HouseSellData value;
		if (Data.Instance.houseSellData.TryGetValue(itemType, out value)) {
			coinValueText.text = TextDisplay.LocalizedNumber(value.goldValue);
			coinIcon.sprite = IconManager.SpriteForItem(value.coinType);
		} else {
			coinValueText.text = string.Empty;
			coinIcon.enabled = false;
		}
	}

	public static void AddCategoryComponents(SatisfactionCategory category, Transform parentTransform, List<ConsumptionItemIcon> grouping) {
		foreach (ItemType componentItem in category.componentItems) {
			ConsumptionItemIcon item = AddToParent(componentItem, parentTransform);
			// grouping may be null when the caller does not need the icons back.
			grouping?.Add(item);
		}
	}

	private static ConsumptionItemIcon AddToParent(ItemType t, Transform parentTransform) {
		ConsumptionItemIcon consumptionItemIcon = Object.Instantiate(PrefabManager.Instance.consumptionItemIcon, parentTransform);
		consumptionItemIcon.gameObject.transform.localScale = Vector3.one;
		consumptionItemIcon.LoadItem(t);
		return consumptionItemIcon;
	}
}
