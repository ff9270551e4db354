/// <summary>
/// Sends its set number to everything it is linked to.
/// </summary>
public class LogicFunctionNumber : LogicStructure
{
	protected override void Awake()
	{
		base.Awake();
		floatValue = new PropertyItem<float>(OnValueChanged);
	}

	public override void ReceiveValue(float valueToProcess)
	{
	}
}
