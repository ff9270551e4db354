/// <summary>
/// Passes its input on while open and sends nothing while closed.
/// </summary>
public class LogicFunctionGate : LogicStructure
{
	public PropertyItem<bool> isGateOpen;
	/// <summary>
	/// Holds the latest received value even while the gate is closed, and it is saved with the map,
	/// so OutputValue can pass on the held value once the gate is open.
	/// </summary>
	float lastInput;

	protected override void Awake()
	{
		base.Awake();
		isGateOpen = new PropertyItem<bool>(OnValueChanged);
		isGateOpen.InitializeValue(true);
	}

	public override float OutputValue()
	{
		// Sends the raw number rather than 1 or 0: an input of 3.5 reaches receivers as 3.5 while
		// the gate is open.
		return IsActive() && isGateOpen.value ? lastInput : 0f;
	}

	protected override bool CalcBoolValue()
	{
		return isGateOpen.value && IsTrue(lastInput);
	}

	public override void ReceiveValue(float valueToProcess)
	{
		lastInput = valueToProcess;
		OnValueChanged();
	}

	public override void Toggle()
	{
		isGateOpen.ChangeValue(!isGateOpen.value);
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddBool("open", isGateOpen.value);
		data.AddFloat("input", lastInput);
	}

	protected override void LoadFromData(StructureData data)
	{
		// A save without "open" keeps the open default set in Awake.
		if (data.HasProperty("open"))
			isGateOpen.InitializeValue(data.BoolProperty("open"));
		lastInput = data.FloatProperty("input");
		base.LoadFromData(data);
	}
}
