using UnityEngine;

/// <summary>
/// Counts the times its input turns true. On reaching the set value it outputs true and starts
/// counting again; the next input turns it false.
/// </summary>
public class LogicFunctionCounter : LogicStructure
{
	public int count;
	bool lastInput;

	protected override void Awake()
	{
		base.Awake();
		floatValue = new PropertyItem<float>(OnValueChanged);
		floatValue.InitializeValue(1f);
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
		bool input = IsTrue(valueToProcess);
		if (input && !lastInput)
		{
			count++;
			bool reached = count >= Mathf.Max(1, Mathf.RoundToInt(floatValue.value));
			if (reached)
				count = 0;
			if (reached != currentBoolValue)
			{
				currentBoolValue = reached;
				UpdateDisplay();
				Transmit();
			}
		}
		lastInput = input;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddInt("count", count);
	}

	protected override void LoadFromData(StructureData data)
	{
		count = data.IntProperty("count");
		base.LoadFromData(data);
	}
}
