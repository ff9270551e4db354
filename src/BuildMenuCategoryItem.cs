/*
 * Fills a list button with a build category's icon, hotkey-formatted label and stored category.
 */
using UnityEngine;

public class BuildMenuCategoryItem : ListButton {
	public void LoadBuildCategory(BuildCategoryType t) {
		iconImage.sprite = IconManager.SpriteForBuildCategory(t);
		buttonText.text = TextDisplay.HotkeyFormatted(t);
		loadedObject = t;
	}
}
