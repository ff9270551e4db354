using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building site. Workers fill its construction slots with the cost of the building it stands
/// for; once every slot is full it turns into that building.
/// </summary>
public class Construction : Building
{
	public BuildingType constructionType;

	public void AssignConstructionType(BuildingType t)
	{
		constructionType = t;
		inventory.Clear();
		inventory.itemSlotList.itemSlots.Clear();
		foreach (KeyValuePair<ItemType, int> kvp in Crafting.GetCachedBuildingCost(t).items)
		{
			if (IsInventoryInput(kvp.Key) && kvp.Value > 0)
				inventory.AddSlot(new ItemSlot(SlotType.Construction, kvp.Key, kvp.Value));
		}
		areInventorySlotsFixed = true;
		CalcInventoryMetadata();
	}

	public override string Title()
	{
		return TextDisplay.LabelForBuilding(constructionType);
	}

	public override HashSet<ItemType> ItemsAccepted()
	{
		HashSet<ItemType> accepted = new HashSet<ItemType>();
		foreach (ItemSlot s in inventory.itemSlotList.itemSlots)
		{
			if (s.baseSlotType == SlotType.Construction && !s.isFull)
				accepted.Add(s.designatedItemType);
		}
		return accepted;
	}

	public override bool ShouldSuggestAsDropoff(ItemType itemType)
	{
		foreach (ItemType t in ItemsAccepted())
		{
			if (Item.MatchesFilterCache(itemType, t))
				return true;
		}
		return false;
	}

	public override void ProcessInventoryChange(InventoryChangeMode changeMode)
	{
		base.ProcessInventoryChange(changeMode);
		if (IsComplete())
			CompleteConstruction();
	}

	bool IsComplete()
	{
		foreach (ItemSlot s in inventory.itemSlotList.itemSlots)
		{
			if (s.baseSlotType == SlotType.Construction && !s.isFull)
				return false;
		}
		return true;
	}

	public override BuildingData GetData()
	{
		BuildingData data = base.GetData();
		data.type = constructionType;
		data.isConstruction = "1";
		return data;
	}

	/// <summary>
	/// The site is cleared and the real building created in its place, facing the same way.
	/// </summary>
	public void CompleteConstruction()
	{
		if (isBeingRemoved)
			return;
		GridPos pos = block.Position;
		int dir = facingDir;
		BuildingType next = constructionType;
		RemoveFromGame(false);
		Building b = BlockManager.Instance.CreateBuilding(next, pos, dir, TargetManager.Index);
		if (null != b)
			GameManager.Instance.OnPlayerCreatedBuilding(b);
	}
}
