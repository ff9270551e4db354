using System.Collections.Generic;

/// <summary>
/// Houses standing close together. Deliveries meant for one house may go to whichever house of its
/// network needs the goods most.
/// </summary>
public class HouseNetwork : HashSet<House>
{
	/// <summary>
	/// Gathers every house reachable from h through neighbours the house neighbour search finds
	/// (over paths and grass) and gives them all one shared network.
	/// </summary>
	public static void LoadNeighborHouses(House h)
	{
		HouseNetwork network = new HouseNetwork();
		Queue<House> open = new Queue<House>();
		network.Add(h);
		open.Enqueue(h);
		NavSearchConditionHouseNeighbors condition = NavManager.Instance.searchConditionHouseNeighbors;
		while (open.Count > 0)
		{
			House current = open.Dequeue();
			condition.origin = current.block.Position;
			// the search reuses its result set, so it is copied before the next one
			List<NavData> found = new List<NavData>(NavManager.Instance.NavListWithCondition(NavManager.Instance.GetData(current.block.Position), condition));
			foreach (NavData n in found)
			{
				House other = n.parentBlock.obstructingBuilding as House;
				if (null != other && network.Add(other))
					open.Enqueue(other);
			}
		}
		foreach (House member in network)
			member.parentHouseNetwork = network;
	}
}
