/*
 * Shows up to four pooled 3D models of an inventory's contents in a 2×2 grid under this object.
 * displayedItems keeps one render per grid position, and each position is returned to the pool
 * before it is reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicalInventoryRegion : MonoBehaviour {
	PhysicalItemRender[] displayedItems;
    public float verticalOffset;
	static int displayCapacity = 4;

	void Awake () {
		this.displayedItems = new PhysicalItemRender[displayCapacity];
	}

	// Display each item in inventory as a 3d model - max of 4 total
	public void ConfigureVisibleItems (Inventory inventory) {
		// Positions fill in order from 0. Any positions left unused are cleared at the end, so
		// fewer items than last time leaves no stale models behind.
		int i = 0;
		
		// If inventoryItemSlots has a limit of 1, just iterate inventory list for rendering
		if (1 == inventory.itemSlotList.itemSlots.Count) {
			// With a single slot, counts are expanded, so three of one item show three models.
			foreach (KeyValuePair<ItemType, int> kvp in inventory.itemList.items) {
				if (kvp.Value > 0) {
					for (int j = 0; j < kvp.Value; ++j) {
						DisplayObjectAtIndex (i, kvp.Key);
						i++;
						if (i >= displayCapacity )
							return;
					}
				}
			}
		}
		else {
			// Otherwise iterate inventory item slots directly
			foreach (ItemSlot iSlot in inventory.itemSlotList.itemSlots) {
				if (ItemType.None != iSlot.filledItemType) {
					DisplayObjectAtIndex (i, iSlot.filledItemType);
					i++;
					if (i >= displayCapacity)
						return;
				}
			}
		}
		while (i < displayCapacity) {
			DisplayObjectAtIndex (i, ItemType.None);
			i++;
		}
	}

	/// <summary>
	/// i must be below displayCapacity. Index i maps to x by i / 2 and to z by i % 2: 0 is (-0.15,
	/// -0.2), 1 is (-0.15, 0.2), 2 is (0.15, -0.2) and 3 is (0.15, 0.2).
	/// </summary>
	void DisplayObjectAtIndex (int i, ItemType typeToDisplay) {
		PhysicalItemRender cached = this.displayedItems [i];
		if (null != displayedItems [i]) {
			cached.transform.SetParent (null);
			cached.ReturnToPool ();
			displayedItems [i] = null;
		}
		
		if (ItemType.None == typeToDisplay)
			return;

		// Create the object
		PhysicalItemRender physicalItem = PrefabManager.PooledItemRender (typeToDisplay);
		physicalItem.transform.SetParent (this.transform);
		float localX = 0f;
		if (0 == i / 2)
			localX = -0.15f;
		else
			localX = 0.15f;
		float localZ = 0f;
		if (0 == i % 2)
			localZ = -0.2f;
		else
			localZ = 0.2f;
		
		// Keep reference
		this.displayedItems [i] = physicalItem;
		
		physicalItem.transform.localRotation = Quaternion.identity;
		physicalItem.transform.localPosition = new Vector3 (localX, verticalOffset, localZ);
		physicalItem.transform.localScale = Vector3.one;
	}
}
