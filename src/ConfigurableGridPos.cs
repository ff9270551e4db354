/// <summary>
/// Menu entry showing the cell a sensor watches, as an offset from the sensor. The offset itself is
/// picked with the cursor.
/// </summary>
public class ConfigurableGridPos : ConfigurableProperty
{
	public override void Display()
	{
		GridPos offset = ((SensorStructure)parentObject).sensorOffset;
		parentGridItem.buttonText.text = string.Format("{0}, {1}, {2}", offset.x, offset.y, offset.z);
		parentGridItem.iconImage.enabled = false;
	}

	public override void OnClick()
	{
	}
}
