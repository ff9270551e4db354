/// <summary>
/// Takes items of its filter from the building it faces onto the path it stands on.
/// </summary>
public class Grabber : Structure
{
	public PropertyItem<ItemType> itemFilter;
	/// <summary>
	/// Game time between attempts; the cooldown resets to it after every attempt, item taken or
	/// not.
	/// </summary>
	public const float grabInterval = 1f;
	float cooldown;

	protected override void Awake()
	{
		base.Awake();
		itemFilter = new PropertyItem<ItemType>();
	}

	void Update()
	{
		if (TimeManager.isPaused || null == block)
			return;
		// Cooldown starts at zero, so the first attempt comes on the first unpaused frame with a
		// block.
		cooldown -= TimeManager.deltaGameTime;
		if (cooldown > 0f)
			return;
		cooldown = grabInterval;
		TryGrab();
	}

	/// <summary>
	/// One item per interval, and only while the cell below the grabber is free.
	/// </summary>
	void TryGrab()
	{
		NavData node = NavManager.Instance.GetData(block.Position);
		Block source = block.NeighborBlock(facingDir);
		if (null == node || node.isOccupied || null == source)
			return;
		Building b = source.GetBuilding();
		if (null == b)
			return;
		// An unset filter (None) grabs anything matching FilterRollable; any other value is
		// matched through Item.MatchesFilterCache.
		ItemType filter = itemFilter.value == ItemType.None ? ItemType.FilterRollable : itemFilter.value;
		foreach (ItemSlot s in b.inventory.itemSlotList.itemSlots)
		{
			// Empty slots and input slots are skipped; the first remaining matching slot in list
			// order gives up one item.
			if (s.itemCount <= 0 || s.baseSlotType == SlotType.Input || !Item.MatchesFilterCache(s.filledItemType, filter))
				continue;
			ItemType t = s.filledItemType;
			s.RemoveItems(1);
			b.OnInventoryChanged(InventoryChangeMode.Remove);
			// The item leaves as a new mover on the grabber's own cell, loaded and set running;
			// returning keeps it to one item per attempt.
			ItemConveyor mover = AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, block.Position);
			mover.inventory.AddItem(t, 1, SlotFilter.None);
			mover.ConfigureForInventory();
			mover.OnInventoryChanged(InventoryChangeMode.Add);
			((AutoMover)mover).RunAutomatically();
			return;
		}
	}

	public override ItemType PathFilter()
	{
		return itemFilter.value;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddItem("itemFilter", itemFilter.value);
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		if (data.HasProperty("itemFilter"))
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
	}
}
