/// <summary>
/// Turns true while an agent on its watched cell carries at least the set number of its filter
/// item (any item when no filter is set).
/// </summary>
public class InventorySensor : SensorStructure
{
	protected override void Awake()
	{
		base.Awake();
		floatValue = new PropertyItem<float>();
		floatValue.InitializeValue(1f);
	}

	public void EvalInventory(Inventory inventory)
	{
		int count = itemFilter.value == ItemType.None ? inventory.totalItemCount : inventory.CountFilter(itemFilter.value);
		SetSignal(count >= floatValue.value);
	}

	/// <summary>
	/// Nothing on the watched cell: the sensor is off again.
	/// </summary>
	public override void UpdateLogicSimulation()
	{
		NavData node = NavManager.Instance.GetData(SensedPosition());
		if (null == node || !node.isOccupied)
			SetSignal(false);
	}
}
