/*
 * Shows shared-inventory counts for a list of item types and hides itself when given nothing. Both
 * ShowItemList overloads rebuild displayedItems and then call the parameterless overload. That
 * overload reuses pooled CostIcons, creates new ones only when the list grows, and deactivates
 * leftovers. UpdateDisplay then refreshes the count on every pooled icon and clears isStale.
 */
using System.Collections.Generic;

public class ContextInventoryPanel : MenuPanel {
	public CostGrid costGrid;

	public bool isStale;

	private List<ItemType> displayedItems;

	private List<CostIcon> displayedIcons;

	public void ShowItemList(ItemList nextList) {
		if (nextList == null || nextList.items.Count == 0) {
			Hide();
			return;
		}
		if (displayedItems == null) {
			displayedItems = new List<ItemType>();
		} else {
			displayedItems.Clear();
		}
		foreach (KeyValuePair<ItemType, int> item in nextList.items) {
			if (!Item.IsUtility(item.Key)) {
				// Inserting at index 0 reverses the ItemList's enumeration order; utility items
				// are left out.
				displayedItems.Insert(0, item.Key);
			}
		}
		ShowItemList();
	}

	public void ShowItemList(List<ItemType> nextList) {
		if (nextList == null || nextList.Count == 0) {
			Hide();
			return;
		}
		if (displayedItems == null) {
			displayedItems = new List<ItemType>();
		} else {
			displayedItems.Clear();
		}
		displayedItems.AddRange(nextList);
		ShowItemList();
	}

	public void ShowItemList() {
		if (displayedIcons == null) {
			displayedIcons = new List<CostIcon>();
		}
		for (int i = 0; i < displayedItems.Count; i++) {
			ItemType itemType = displayedItems[i];
			if (i >= displayedIcons.Count) {
				CostIcon costIcon = Menu.Instance.AddCostIcon(costGrid.transform);
				costIcon.LoadItem(itemType);
				displayedIcons.Add(costIcon);
				costIcon.gameObject.SetActive(true);
				continue;
			}
			CostIcon costIcon3 = displayedIcons[i];
			costIcon3.gameObject.SetActive(true);
			costIcon3.LoadItem(itemType);
		}
		// Extra icons are hidden rather than destroyed so a later, longer list can reuse them.
		for (int j = displayedItems.Count; j < displayedIcons.Count; j++) {
			displayedIcons[j].gameObject.SetActive(false);
		}
		UpdateDisplay();
		Show();
	}

	public void UpdateDisplay() {
		if (displayedIcons == null) {
			return;
		}
		foreach (CostIcon displayedIcon in displayedIcons) {
			// Counts are read fresh here, so calling UpdateDisplay alone refreshes the numbers
			// without reloading icons.
			int count = GameManager.Instance.sharedInventory.Count(displayedIcon.loadedItem);
			displayedIcon.textLabel.text = TextDisplay.CompressedNumber(count);
		}
		isStale = false;
	}
}
