/// <summary>
/// Menu entry for an item filter (a PropertyItem of ItemType). A click opens the item choice; a
/// fixed filter instead sends the player to the economy panel, where it is set.
/// </summary>
public class ConfigurableItem : ConfigurableProperty
{
	public bool overrideToEconomyPanel;

	PropertyItem<ItemType> Property()
	{
		return (PropertyItem<ItemType>)parentObject;
	}

	public override void Display()
	{
		ItemType t = Property().value;
		parentGridItem.buttonText.text = t == ItemType.None ? TextDisplay.Text("None") : TextDisplay.LabelForItem(t);
		parentGridItem.iconImage.enabled = t != ItemType.None;
		if (t != ItemType.None)
			parentGridItem.iconImage.sprite = IconManager.SpriteForItem(t);
	}

	public override void OnClick()
	{
		if (overrideToEconomyPanel || Property().isFixed)
		{
			Menu.Instance.economyPanel.Show();
			return;
		}
		PropertyItem<ItemType> p = Property();
		ItemFilterPanel panel = Menu.Instance.itemFilterPanel;
		panel.onChangedDelegate = next =>
		{
			p.ChangeValue(next);
			GameManager.Instance.isSaveFileStale = true;
			Display();
		};
		panel.ShowFromSlot(new ItemSlot(SlotType.Storage, p.value, 0));
	}
}
