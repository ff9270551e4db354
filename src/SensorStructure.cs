using UnityEngine;

/// <summary>
/// A logic piece that watches one cell, at sensorOffset from itself, and reacts to what passes
/// through it.
/// </summary>
public class SensorStructure : LogicStructure
{
	public GridPos sensorOffset;
	NavData watchedNode;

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
	}

	protected override void LoadFromData(StructureData data)
	{
		if (data.HasProperty("offset"))
			sensorOffset = data.PosForProperty("offset");
		base.LoadFromData(data);
		RegisterWithNode();
	}
}
