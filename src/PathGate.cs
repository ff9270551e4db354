/// <summary>
/// A gate on a path. Closed, it stops agents passing; its value opens and shuts it.
/// </summary>
public class PathGate : LogicStructure
{
	protected override void Awake()
	{
		base.Awake();
		boolValue = new PropertyItem<bool>(OnValueChanged);
		boolValue.InitializeValue(true);
		currentBoolValue = true;
	}

	protected override void OnValueChanged()
	{
		bool wasOpen = currentBoolValue;
		base.OnValueChanged();
		if (wasOpen != currentBoolValue && null != block)
			BlockManager.Instance.UpdateMetadataNear(block);
	}

	public override void ManuallyActivate()
	{
		Toggle();
	}
}
