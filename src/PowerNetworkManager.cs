/*
 * Keeps the list of steam networks and moves power through them each game frame. Creating or
 * removing a conduit, producer or consumer sets the shared static isStale flag. The next Update
 * then rebuilds every network before distributing, so a change counts in the same frame. A rebuild
 * floods out from each conduit structure not yet reached. It spreads across the four cardinal
 * neighbours and gathers the producers and consumers in each visited column.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the steam networks (touching conduits on the steam layer, with the producers and
/// consumers in their columns) and each frame shares what the producers make among the consumers.
/// </summary>
public class PowerNetworkManager : MonoBehaviour
{
	public class PowerNetwork
	{
		public List<PowerConduit> conduits = new List<PowerConduit>();
		public List<PowerProducer> producers = new List<PowerProducer>();
		public List<PowerConsumer> consumers = new List<PowerConsumer>();
		public float lastSupply;
		public float lastDemand;
	}

	/// <summary>
	/// Set in Awake. While it is null, RecalcAllPowerNetworks returns before clearing isStale, so
	/// the rebuild waits until a manager exists.
	/// </summary>
	static PowerNetworkManager instance;
	public static bool isStale;
	public List<PowerNetwork> networks = new List<PowerNetwork>();

	void Awake()
	{
		instance = this;
	}

	public void Clear()
	{
		networks.Clear();
		isStale = false;
	}

	void Update()
	{
		if (isStale)
			RecalcAllPowerNetworks();
		// Rebuilds still happen while paused; only the flow of power stops.
		if (TimeManager.isPaused)
			return;
		float delta = TimeManager.deltaGameTime;
		foreach (PowerNetwork n in networks)
			Distribute(n, delta);
	}

	/// <summary>
	/// Each consumer gets the same share of the supply as of the total demand.
	/// </summary>
	static void Distribute(PowerNetwork n, float delta)
	{
		float supply = 0f;
		foreach (PowerProducer p in n.producers)
			supply += p.TakeOutput(delta);
		float demand = 0f;
		foreach (PowerConsumer c in n.consumers)
			demand += c.Demand();
		n.lastSupply = supply;
		n.lastDemand = demand;
		// Example: supply 3 and demand 4 give a share of 0.75, so a consumer wanting 2 receives
		// 1.5. When supply exceeds demand the share caps at 1. TakeOutput has already emptied the
		// producers, so the extra is not kept.
		float share = demand > 0f ? Mathf.Min(1f, supply / demand) : 0f;
		foreach (PowerConsumer c in n.consumers)
			c.Receive(c.Demand() * share, delta);
	}

	public static void RecalcAllPowerNetworks()
	{
		if (null == instance)
			return;
		instance.networks.Clear();
		isStale = false;
		if (null == BuildingManager.Instance)
			return;
		// The visited set is shared by every start structure, so each conduit structure ends up in
		// exactly one network.
		HashSet<Structure> visited = new HashSet<Structure>();
		foreach (KeyValuePair<StructureType, HashSet<Structure>> kvp in BuildingManager.Instance.structures.dictionary)
		{
			foreach (Structure s in kvp.Value)
			{
				if (null == s.powerConduit || visited.Contains(s))
					continue;
				instance.networks.Add(BuildNetwork(s, visited));
			}
		}
	}

	static PowerNetwork BuildNetwork(Structure start, HashSet<Structure> visited)
	{
		PowerNetwork n = new PowerNetwork();
		Queue<Structure> open = new Queue<Structure>();
		// Marking a structure when it is queued, not when it is taken out, keeps it from being
		// queued twice.
		visited.Add(start);
		open.Enqueue(start);
		while (open.Count > 0)
		{
			Structure s = open.Dequeue();
			n.conduits.Add(s.powerConduit);
			s.powerConduit.parentPowerNetwork = n;
			// Several conduits can share a column. The Contains checks in AddColumnMembers keep a
			// building from joining this network's lists twice.
			AddColumnMembers(n, s.block.Position);
			for (int dir = 0; dir < GridData.cardinalMax; dir++)
			{
				// A path structure only links through sides where it has an outlet. The neighbour
				// must also have an outlet facing back, so both ends must agree before the link
				// forms.
				if (s is AgentPath && !((AgentPath)s).HasPathOutletFacing((MoveDir)dir))
					continue;
				Block b = BlockManager.Instance.GetBlock(s.block.Position.Offset(dir));
				if (null == b)
					continue;
				// One block can hold a conduit in its path, overlay and main structure slots, and
				// each slot is tried.
				foreach (Structure next in new Structure[] { b.pathStructure, b.overlayStructure, b.structure })
				{
					if (null != next && null != next.powerConduit && !visited.Contains(next)
						&& !(next is AgentPath && !((AgentPath)next).HasPathOutletFacing(GridData.InverseMove((MoveDir)dir))))
					{
						visited.Add(next);
						open.Enqueue(next);
					}
				}
			}
		}
		return n;
	}

	/// <summary>
	/// The building in the conduit's column, and any producing structure at the ground there.
	/// </summary>
	static void AddColumnMembers(PowerNetwork n, GridPos p)
	{
		Building b = BlockManager.TerrainBuilding(p.x, p.z);
		if (null != b)
		{
			if (null != b.powerProducer && !n.producers.Contains(b.powerProducer))
			{
				n.producers.Add(b.powerProducer);
				b.powerProducer.parentPowerNetwork = n;
			}
			if (null != b.powerConsumer && !n.consumers.Contains(b.powerConsumer))
			{
				n.consumers.Add(b.powerConsumer);
				b.powerConsumer.parentPowerNetwork = n;
			}
		}
		int ground = BlockManager.Instance.GetTerrainGlobalMinY(p.x, p.z);
		// The scan checks the ground level and the two levels above it. Example: ground 5 checks y
		// 5, 6 and 7.
		for (int y = ground; y <= ground + 2; y++)
		{
			Block cell = BlockManager.Instance.GetBlock(new GridPos(p.x, y, p.z));
			if (null != cell && null != cell.structure && null != cell.structure.powerProducer && !n.producers.Contains(cell.structure.powerProducer))
			{
				n.producers.Add(cell.structure.powerProducer);
				cell.structure.powerProducer.parentPowerNetwork = n;
			}
		}
	}
}
