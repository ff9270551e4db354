/// <summary>
/// Lets a structure carry steam power: pipes, connectors and drive shafts. Conduits that touch form
/// one network.
/// </summary>
public class PowerConduit
{
	public Structure parentStructure;
	public PowerNetworkManager.PowerNetwork parentPowerNetwork;

	public static PowerConduit Create(Structure s)
	{
		PowerConduit c = new PowerConduit();
		c.parentStructure = s;
		PowerNetworkManager.isStale = true;
		return c;
	}

	public void Remove()
	{
		if (null != parentPowerNetwork)
			parentPowerNetwork.conduits.Remove(this);
		parentPowerNetwork = null;
		PowerNetworkManager.isStale = true;
	}
}
