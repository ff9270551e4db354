using System.Collections.Generic;

/// <summary>
/// Houses standing close together. Deliveries meant for one house may go to whichever house of its
/// network needs the goods most.
/// </summary>
public class HouseNetwork : HashSet<House>
{
	public const int neighborDistance = 3;

	/// <summary>
	/// Gathers every house reachable from h through neighbours within neighborDistance and gives
	/// them all one shared network.
	/// </summary>
	public static void LoadNeighborHouses(House h)
	{
		HouseNetwork network = new HouseNetwork();
		Queue<House> open = new Queue<House>();
		network.Add(h);
		open.Enqueue(h);
		HashSet<Building> houses = BuildingManager.Houses();
		while (open.Count > 0)
		{
			House current = open.Dequeue();
			foreach (Building b in houses)
			{
				House other = (House)b;
				if (network.Contains(other))
					continue;
				if (current.block.Position.BlockDistance(other.block.Position) <= neighborDistance)
				{
					network.Add(other);
					open.Enqueue(other);
				}
			}
		}
		foreach (House member in network)
			member.parentHouseNetwork = network;
	}
}
