using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A piece of the logic network. It holds a value, sends it to the structures it is linked to
/// whenever it changes, and reacts to the values sent to it. Values above zero count as true.
/// </summary>
public class LogicStructure : Structure
{
	// may be null: not every logic piece can be switched off or set by hand
	public PropertyItem<bool> activeState;
	public PropertyItem<bool> boolValue;
	public PropertyItem<float> floatValue;
	public bool currentBoolValue;

	// links out to receivers, and in from senders
	public List<LogicStructure> linkedStructures;
	public List<LogicStructure> parentLinks;
	List<GridPos> pendingLinkPositions;

	protected override void Awake()
	{
		base.Awake();
		linkedStructures = new List<LogicStructure>();
		parentLinks = new List<LogicStructure>();
	}

	/// <summary>
	/// Links saved with the map are made once every block has been restored.
	/// </summary>
	protected virtual void Start()
	{
		if (null == pendingLinkPositions)
			return;
		foreach (GridPos p in pendingLinkPositions)
		{
			Block b = BlockManager.Instance.GetBlock(p);
			LogicStructure other = null != b ? b.GetLogicStructure() : null;
			if (null != other)
				LinkStructure(other);
		}
		pendingLinkPositions = null;
	}

	protected override void OnCreatedFromCursor(StructureType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		// a player toggle is a plain logic piece with a value the player sets
		if (type == StructureType.PlayerToggleSensor && null == boolValue)
			boolValue = new PropertyItem<bool>(OnValueChanged);
	}

	public static bool IsTrue(float value)
	{
		return value > 0f;
	}

	public bool IsActive()
	{
		return null == activeState || activeState.value;
	}

	/// <summary>
	/// What this piece sends on: nothing while switched off, else its number or its truth.
	/// </summary>
	public virtual float OutputValue()
	{
		if (!IsActive())
			return 0f;
		if (null != floatValue)
			return floatValue.value;
		return currentBoolValue ? 1f : 0f;
	}

	protected virtual bool CalcBoolValue()
	{
		if (null != boolValue)
			return boolValue.value;
		if (null != floatValue)
			return IsTrue(floatValue.value);
		return currentBoolValue;
	}

	/// <summary>
	/// Recomputes the value, redraws, and passes it to every linked receiver.
	/// </summary>
	protected virtual void OnValueChanged()
	{
		currentBoolValue = IsActive() && CalcBoolValue();
		UpdateDisplay();
		Transmit();
	}

	public void OnPropertyChanged()
	{
		OnValueChanged();
	}

	protected void Transmit()
	{
		float v = OutputValue();
		for (int i = 0; i < linkedStructures.Count; i++)
		{
			if (null != linkedStructures[i])
				linkedStructures[i].ReceiveValue(v);
		}
	}

	public virtual void ReceiveValue(float valueToProcess)
	{
		if (null != boolValue)
			boolValue.ChangeValue(IsTrue(valueToProcess));
		else if (null != activeState)
			activeState.ChangeValue(IsTrue(valueToProcess));
		else if (null != floatValue)
			floatValue.ChangeValue(valueToProcess);
	}

	public virtual void Toggle()
	{
		if (null != boolValue)
			boolValue.ChangeValue(!boolValue.value);
		else if (null != activeState)
			activeState.ChangeValue(!activeState.value);
	}

	/// <summary>
	/// A player toggle flips when clicked; other pieces react in their own way.
	/// </summary>
	public virtual void ManuallyActivate()
	{
		if (type == StructureType.PlayerToggleSensor)
			Toggle();
	}

	public virtual void UpdateLogicSimulation()
	{
	}

	public void LinkStructure(LogicStructure other)
	{
		if (null == other || other == this || linkedStructures.Contains(other))
			return;
		linkedStructures.Add(other);
		other.parentLinks.Add(this);
		other.ReceiveValue(OutputValue());
	}

	public void UnlinkStructure(LogicStructure other)
	{
		if (null == other)
			return;
		linkedStructures.Remove(other);
		other.parentLinks.Remove(this);
	}

	public bool IsLinkedToOther(LogicStructure other)
	{
		return linkedStructures.Contains(other);
	}

	public override void HighlightAllEntityLinks()
	{
		foreach (LogicStructure l in linkedStructures)
			TileHighlightManager.HighlightExistingLink(l);
		foreach (LogicStructure l in parentLinks)
			TileHighlightManager.HighlightExistingLink(l);
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		foreach (LogicStructure l in linkedStructures.ToArray())
			UnlinkStructure(l);
		foreach (LogicStructure l in parentLinks.ToArray())
			l.UnlinkStructure(this);
		base.RemoveFromGame(updateMetadata);
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		if (null != activeState)
			data.AddBool("active", activeState.value);
		if (null != boolValue)
			data.AddBool("value", boolValue.value);
		if (null != floatValue)
			data.AddFloat("float", floatValue.value);
		if (linkedStructures.Count > 0)
		{
			List<GridPos> positions = new List<GridPos>();
			foreach (LogicStructure l in linkedStructures)
				positions.Add(l.block.Position);
			data.AddPosList("links", positions);
		}
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		if (null != activeState && data.HasProperty("active"))
			activeState.InitializeValue(data.BoolProperty("active"));
		if (null != boolValue && data.HasProperty("value"))
			boolValue.InitializeValue(data.BoolProperty("value"));
		if (null != floatValue && data.HasProperty("float"))
			floatValue.InitializeValue(data.FloatProperty("float"));
		if (data.HasProperty("links"))
			pendingLinkPositions = data.PosListForProperty("links");
		currentBoolValue = IsActive() && CalcBoolValue();
		UpdateDisplay();
	}
}
