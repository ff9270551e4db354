/// <summary>
/// Menu entry for an on/off setting (a PropertyItem of bool); a click flips it.
/// </summary>
public class ConfigurableActiveState : ConfigurableProperty
{
	PropertyItem<bool> Property()
	{
		return (PropertyItem<bool>)parentObject;
	}

	public override void Display()
	{
		bool on = Property().value;
		parentGridItem.buttonText.text = TextDisplay.Text(on ? "SwitchStateOn" : "SwitchStateOff");
		parentGridItem.iconImage.enabled = true;
		parentGridItem.iconImage.sprite = on ? IconManager.Instance.activeStateOn : IconManager.Instance.activeStateOff;
	}

	public override void OnClick()
	{
		PropertyItem<bool> p = Property();
		if (p.isFixed)
			return;
		p.ChangeValue(!p.value);
		GameManager.Instance.isSaveFileStale = true;
		Display();
	}
}
