/*
 * A grid cell that hands display and clicks to its ConfigurableProperty, and shows an item tooltip
 * on hover when that property edits an item type.
 */
using UnityEngine;
using UnityEngine.UI;

public class TriggerTypeGridItem : GridItem {

	public ConfigurableProperty configurableProperty;

	public void Load(object parentObject, ConfigurableProperty property) {
		configurableProperty = property;
		// The property must be loaded with this cell and its parent object before Refresh asks it
		// to display.
		configurableProperty.Load(this, parentObject);
		Refresh();
	}
	
	public override void Refresh() {
		if (configurableProperty != null) {
			configurableProperty.Display();
		}
	}

	public override void OnClick() {
		if (configurableProperty != null) {
			configurableProperty.OnClick();
		}
	}

	public override void OnHover() {
		base.OnHover();
		//Only item type properties show a tooltip
		if (configurableProperty.parentObject.GetType() == typeof(PropertyItem<ItemType>)) {
			PropertyItem<ItemType> propertyItem = (PropertyItem<ItemType>) configurableProperty.parentObject;
			if (propertyItem.value != ItemType.None) {
				Menu.Instance.itemTooltipPanel.ShowItem(propertyItem.value);
			}
		}
	}

	public override void OnHoverOut() {
		base.OnHoverOut();
		// Both tooltips are hidden on hover-out, whichever one was shown.
		Menu.Instance.HideTooltip();
		Menu.Instance.itemTooltipPanel.Hide();
	}
}
