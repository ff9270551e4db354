/// <summary>
/// Menu entry for a logic gate's type; a click moves to the next gate type.
/// </summary>
public class ConfigurableLogicType : ConfigurableProperty
{
	LogicGate Gate()
	{
		return (LogicGate)parentObject;
	}

	public override void Display()
	{
		parentGridItem.buttonText.text = TextDisplay.GetLabel(Gate().logicGateType);
		parentGridItem.iconImage.enabled = false;
	}

	public override void OnClick()
	{
		LogicGate g = Gate();
		LogicGateType next = g.logicGateType + 1;
		if (next > LogicGateType.Xnor)
			next = LogicGateType.And;
		g.SetGateType(next);
		GameManager.Instance.isSaveFileStale = true;
		Display();
	}
}
