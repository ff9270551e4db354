using UnityEngine;

/// <summary>
/// Menu entry for a number setting (a PropertyItem of float); a click steps it up by one and wraps
/// back to zero past the maximum.
/// </summary>
public class ConfigurableFloat : ConfigurableProperty
{
	public const float maxValue = 10f;

	PropertyItem<float> Property()
	{
		return (PropertyItem<float>)parentObject;
	}

	public override void Display()
	{
		parentGridItem.buttonText.text = Property().value.ToString("0.##");
		parentGridItem.iconImage.enabled = false;
	}

	public override void OnClick()
	{
		PropertyItem<float> p = Property();
		if (p.isFixed)
			return;
		float next = Mathf.Floor(p.value) + 1f;
		p.ChangeValue(next > maxValue ? 0f : next);
		GameManager.Instance.isSaveFileStale = true;
		Display();
	}
}
