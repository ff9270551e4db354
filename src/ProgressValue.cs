/// <summary>
/// A bar that fills toward a maximum, such as stored power or a house's satisfaction for one goods
/// category. progressType names what the bar measures.
/// </summary>
public abstract class ProgressValue
{
	public delegate void OnChanged();

	public ItemType progressType;
	public float currentValue;
	public float happinessValue;
	public OnChanged onChangedDelegate;

	public abstract float GetProgress();
	public abstract float RemainingCapacity();
	public abstract bool IsFull();
	public abstract void ModifyValue(float amount);
}
