/// <summary>
/// Turns true while an agent on its watched cell carries at least the set number of its filter
/// item (any item when no filter is set).
/// </summary>
public class InventorySensor : SensorStructure
{
	public PropertyItem<ItemType> itemFilter;

	protected override void Awake()
	{
		base.Awake();
		floatValue = new PropertyItem<float>();
		floatValue.InitializeValue(1f);
		itemFilter = new PropertyItem<ItemType>();
	}

	public override float OutputValue()
	{
		return IsActive() && currentBoolValue ? 1f : 0f;
	}

	protected override bool CalcBoolValue()
	{
		return currentBoolValue;
	}

	public override void ReceiveValue(float valueToProcess)
	{
	}

	public void EvalInventory(Inventory inventory)
	{
		int count = itemFilter.value == ItemType.None ? inventory.totalItemCount : inventory.CountFilter(itemFilter.value);
		SetValue(count >= floatValue.value);
	}

	/// <summary>
	/// Nothing on the watched cell: the sensor is off again.
	/// </summary>
	public override void UpdateLogicSimulation()
	{
		NavData node = NavManager.Instance.GetData(SensedPosition());
		if (null == node || !node.isOccupied)
			SetValue(false);
	}

	void SetValue(bool next)
	{
		if (next == currentBoolValue)
			return;
		currentBoolValue = next;
		UpdateDisplay();
		Transmit();
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddItem("itemFilter", itemFilter.value);
	}

	protected override void LoadFromData(StructureData data)
	{
		if (data.HasProperty("itemFilter"))
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		base.LoadFromData(data);
	}
}
