/// <summary>
/// Makes steam power for the network it is joined to: a water wheel turning in flowing water, or a
/// building whose recipe generates steam.
/// </summary>
public class PowerProducer
{
	public Building parentBuilding;
	public Structure parentStructure;
	public PowerNetworkManager.PowerNetwork parentPowerNetwork;
	// power made and not yet handed on
	public float storedOutput;
	public float lastOutputRate;

	// a water wheel at full output gives this much per second
	public const float waterWheelRate = 1f;

	public PowerProducer(Building b)
	{
		parentBuilding = b;
		PowerNetworkManager.isStale = true;
	}

	public PowerProducer(Structure s)
	{
		parentStructure = s;
		PowerNetworkManager.isStale = true;
	}

	public void AddOutput(float amount)
	{
		storedOutput += amount;
	}

	/// <summary>
	/// Takes out what was made during delta seconds.
	/// </summary>
	public float TakeOutput(float delta)
	{
		WaterWheel wheel = parentStructure as WaterWheel;
		if (null != wheel)
			storedOutput += waterWheelRate * wheel.outputPercent * delta;
		float output = storedOutput;
		storedOutput = 0f;
		lastOutputRate = delta > 0f ? output / delta : 0f;
		return output;
	}
}
