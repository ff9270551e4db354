using UnityEngine;

/// <summary>
/// Where omni pipes meet a building. Set to In it delivers arriving items of its filter into the
/// building; set to Out it sends the building's goods of its filter into the pipes.
/// </summary>
public class OmniConnector : PipeItemTransmitter
{
	public PropertyItem<ItemType> itemFilter;
	public PropertyItem<AccessType> accessType;
	public Building destinationBuilding;

	public const float sendInterval = 1f;
	float sendCooldown;

	protected override void Awake()
	{
		base.Awake();
		itemFilter = new PropertyItem<ItemType>();
		accessType = new PropertyItem<AccessType>(ScanConnections);
		accessType.InitializeValue(AccessType.In);
	}

	public override void ScanConnections()
	{
		base.ScanConnections();
		destinationBuilding = columnBuilding;
	}

	public override void ClearAllEntityLinks()
	{
		base.ClearAllEntityLinks();
		destinationBuilding = null;
	}

	public override bool CanReceive()
	{
		return accessType.value != AccessType.Out;
	}

	public override bool CanTransmit()
	{
		return accessType.value != AccessType.In;
	}

	public override bool CanTransmitItem(ItemType testItem)
	{
		return itemFilter.value == ItemType.None || Item.MatchesFilterCache(testItem, itemFilter.value);
	}

	void Update()
	{
		if (TimeManager.isPaused || null == destinationBuilding || !CanTransmit())
			return;
		sendCooldown -= TimeManager.deltaGameTime;
		if (sendCooldown > 0f)
			return;
		sendCooldown = sendInterval;
		TrySend();
	}

	/// <summary>
	/// One good per interval leaves the building, and only while the connector's node is free.
	/// </summary>
	void TrySend()
	{
		if (!CanProduce())
			return;
		foreach (ItemSlot s in destinationBuilding.inventory.itemSlotList.itemSlots)
		{
			if (s.itemCount <= 0 || s.baseSlotType == SlotType.Input || !CanTransmitItem(s.filledItemType))
				continue;
			ItemType t = s.filledItemType;
			s.RemoveItems(1);
			destinationBuilding.OnInventoryChanged(InventoryChangeMode.Remove);
			Produce(t);
			return;
		}
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddItem("itemFilter", itemFilter.value);
		data.AddProperty("access", accessType.value.ToString());
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		if (data.HasProperty("itemFilter"))
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		AccessType a = accessType.value;
		data.TryGetEnumProperty("access", ref a);
		accessType.InitializeValue(a);
	}
}
