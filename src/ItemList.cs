using System.Collections.Generic;

/// <summary>
/// A count per item type: costs, the player's coins, research progress and inventory summaries.
/// A type whose count drops to zero is removed, so every key in items holds a non-zero count.
/// </summary>
public class ItemList
{
	public Dictionary<ItemType, int> items;

	public ItemList()
	{
		items = new Dictionary<ItemType, int>(new ItemEqualityComparer());
	}

	public void AddItem(ItemType type, int count)
	{
		int current;
		items.TryGetValue(type, out current);
		current += count;
		if (current == 0) {
			items.Remove(type);
		}
		else {
			items[type] = current;
		}
	}

	public void AddItemCount(ItemCount itemCount)
	{
		AddItem(itemCount.itemType, itemCount.count);
	}

	public void AddList(ItemList list)
	{
		if (list == null) {
			return;
		}
		foreach (KeyValuePair<ItemType, int> pair in list.items) {
			AddItem(pair.Key, pair.Value);
		}
	}

	public void AddList(List<ItemCount> list)
	{
		if (list == null) {
			return;
		}
		foreach (ItemCount itemCount in list) {
			AddItemCount(itemCount);
		}
	}

	/// <summary>
	/// Never goes below zero: removing more than is held removes the type.
	/// </summary>
	public void RemoveItem(ItemType type, int count)
	{
		int current;
		if (!items.TryGetValue(type, out current)) {
			return;
		}
		current -= count;
		if (current <= 0) {
			items.Remove(type);
		}
		else {
			items[type] = current;
		}
	}

	public void RemoveAll(ItemType type)
	{
		items.Remove(type);
	}

	public void Clear()
	{
		items.Clear();
	}

	public bool Contains(ItemType type)
	{
		return Count(type) > 0;
	}

	public int Count()
	{
		int total = 0;
		foreach (int count in items.Values) {
			total += count;
		}
		return total;
	}

	public int Count(ItemType type)
	{
		int count;
		items.TryGetValue(type, out count);
		return count;
	}

	/// <summary>
	/// Sums every held type that matches the filter; a plain item type counts only itself.
	/// </summary>
	public int CountFilter(ItemType filter)
	{
		if (!Item.IsFilter(filter)) {
			return Count(filter);
		}
		int total = 0;
		foreach (KeyValuePair<ItemType, int> pair in items) {
			if (Item.MatchesFilterCache(pair.Key, filter)) {
				total += pair.Value;
			}
		}
		return total;
	}

	public List<ItemCount> ItemCountList()
	{
		List<ItemCount> list = new List<ItemCount>(items.Count);
		foreach (KeyValuePair<ItemType, int> pair in items) {
			list.Add(new ItemCount(pair.Key, pair.Value));
		}
		return list;
	}

	public override string ToString()
	{
		return Data.PrintedList(ItemCountList());
	}
}
