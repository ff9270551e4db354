using UnityEngine;

/// <summary>
/// A building's intake of steam power, filling its steam progress value from the network.
/// </summary>
public class PowerConsumer
{
	public Building parentBuilding;
	public PowerNetworkManager.PowerNetwork parentPowerNetwork;
	public float lastSupplyRate;

	public PowerConsumer(Building b)
	{
		parentBuilding = b;
		parentBuilding.CreateProgressValueForElement(ItemType.UtilitySteamPower);
		PowerNetworkManager.isStale = true;
	}

	public float Demand()
	{
		ProgressValue steam = parentBuilding.progressValueSteam;
		return null == steam ? 0f : Mathf.Max(0f, steam.RemainingCapacity());
	}

	public void Receive(float amount, float delta)
	{
		lastSupplyRate = delta > 0f ? amount / delta : 0f;
		if (amount > 0f && null != parentBuilding.progressValueSteam)
			parentBuilding.progressValueSteam.ModifyValue(amount);
	}
}
