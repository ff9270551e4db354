/// <summary>
/// Menu entry for the direction items pass through a connector or stop (a PropertyItem of
/// AccessType); a click moves to the next direction.
/// </summary>
public class ConfigurableAccess : ConfigurableProperty
{
	PropertyItem<AccessType> Property()
	{
		return (PropertyItem<AccessType>)parentObject;
	}

	public override void Display()
	{
		AccessType a = Property().value;
		parentGridItem.buttonText.text = TextDisplay.LabelForAccessType(a);
		parentGridItem.iconImage.enabled = true;
		parentGridItem.iconImage.sprite = a == AccessType.Out ? IconManager.Instance.accessOutput : IconManager.Instance.accessInput;
	}

	public override void OnClick()
	{
		PropertyItem<AccessType> p = Property();
		if (p.isFixed)
			return;
		p.ChangeValue(p.value == AccessType.In ? AccessType.Out : p.value == AccessType.Out ? AccessType.InOut : AccessType.In);
		GameManager.Instance.isSaveFileStale = true;
		Display();
	}
}
