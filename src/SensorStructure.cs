using UnityEngine;

/// <summary>
/// A logic piece that watches one cell, at sensorOffset from itself, and reacts to what passes
/// through it of its item filter (any item when none is set): its signal is what it last sensed,
/// and it hears no signal.
/// </summary>
public class SensorStructure : LogicStructure
{
	public GridPos sensorOffset;
	public PropertyItem<ItemType> itemFilter;
	NavData watchedNode;

	protected override void Awake()
	{
		base.Awake();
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

	protected void SetSignal(bool next)
	{
		if (next == currentBoolValue)
			return;
		currentBoolValue = next;
		UpdateDisplay();
		Transmit();
	}

	public GridPos SensedPosition()
	{
		return block.Position.Offset(sensorOffset);
	}

	protected override void OnCreatedFromCursor(StructureType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		RegisterWithNode();
	}

	public void SetOffsetFromWorld(GridPos worldPos)
	{
		sensorOffset = new GridPos(worldPos.x - block.Position.x, worldPos.y - block.Position.y, worldPos.z - block.Position.z);
		RegisterWithNode();
	}

	/// <summary>
	/// The watched node keeps a list of its sensors and tells them when agents come and go.
	/// </summary>
	void RegisterWithNode()
	{
		UnregisterFromNode();
		if (null == block)
			return;
		watchedNode = NavManager.Instance.GetData(SensedPosition());
		if (null == watchedNode)
			return;
		if (null == watchedNode.sensors)
			watchedNode.sensors = new System.Collections.Generic.List<SensorStructure>();
		if (!watchedNode.sensors.Contains(this))
			watchedNode.sensors.Add(this);
	}

	void UnregisterFromNode()
	{
		if (null != watchedNode && null != watchedNode.sensors)
			watchedNode.sensors.Remove(this);
		watchedNode = null;
	}

	public override void CalcNeighborMetadata()
	{
		base.CalcNeighborMetadata();
		RegisterWithNode();
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		UnregisterFromNode();
		base.RemoveFromGame(updateMetadata);
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddPosition("offset", sensorOffset);
		data.AddItem("itemFilter", itemFilter.value);
	}

	protected override void LoadFromData(StructureData data)
	{
		if (data.HasProperty("offset"))
			sensorOffset = data.PosForProperty("offset");
		if (data.HasProperty("itemFilter"))
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		base.LoadFromData(data);
		RegisterWithNode();
	}
}
