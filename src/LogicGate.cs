/*
 * Ignores the value passed in and recounts the outputs of every parent link on each input.
 * CalcBoolValue reduces that count by the gate type to one truth value, which the base sends on.
 * The gate type is saved by name.
 */
using UnityEngine;

/// <summary>
/// Combines the values of every structure linked into it with its gate type.
/// </summary>
public class LogicGate : LogicStructure
{
	public LogicGateType logicGateType = LogicGateType.And;

	public void SetGateType(LogicGateType t)
	{
		logicGateType = t;
		OnValueChanged();
	}

	public override void ReceiveValue(float valueToProcess)
	{
		OnValueChanged();
	}

	protected override bool CalcBoolValue()
	{
		int numTrue = 0;
		foreach (LogicStructure p in parentLinks)
		{
			if (null != p && IsTrue(p.OutputValue()))
				numTrue++;
		}
		// And needs at least one input, so with none And is false and Nand true; e.g. three inputs
		// with two true give Or true, Xor false, Xnor true.
		int numInputs = parentLinks.Count;
		switch (logicGateType)
		{
			case LogicGateType.And: return numInputs > 0 && numTrue == numInputs;
			case LogicGateType.Or: return numTrue > 0;
			case LogicGateType.Not: return numTrue == 0;
			case LogicGateType.Nand: return !(numInputs > 0 && numTrue == numInputs);
			case LogicGateType.Nor: return numTrue == 0;
			case LogicGateType.Xor: return numTrue % 2 == 1;
			case LogicGateType.Xnor: return numTrue % 2 == 0;
		}
		return false;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddProperty("gate", logicGateType.ToString());
	}

	protected override void LoadFromData(StructureData data)
	{
		data.TryGetEnumProperty("gate", ref logicGateType);
		base.LoadFromData(data);
	}
}
