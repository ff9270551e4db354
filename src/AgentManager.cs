/*
 * Singleton registry and factory for moving entities. Item agents and rail carts are created with
 * Instantiate and tracked in sets, while mana pipe items and physical item movers come from
 * dynamic pools. Each create path resolves a nav node, gets the object, registers it with
 * TargetManager under an ID, then places it on the node. ClearAll removes every tracked and pooled
 * object without metadata updates, then empties the sets and pools. Awake sets Instance, so the
 * static helpers cannot be used before it has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AgentManager : MonoBehaviour
{
	private static AgentManager instance = null;

	public HashSet<ItemAgent> agents = null;

	public HashSet<RailCart> railCarts = null;

	public DynamicPool<PhysicalItemMover> physicalMoverPool = null;

	public DynamicPool<ManaPipeItem> manaPipeItemPool = null;

	public int debugDiscardedMovers = 0;

	public static AgentManager Instance => instance;

	private void Awake()
	{
		// The most recent Awake replaces any earlier instance.
		instance = this;
		agents = new HashSet<ItemAgent>();
		railCarts = new HashSet<RailCart>();
		physicalMoverPool = new DynamicPool<PhysicalItemMover>(PrefabManager.Instance.physicalItemMover, 0, null);
		manaPipeItemPool = new DynamicPool<ManaPipeItem>(PrefabManager.Instance.manaPipeItem, 0, null);
	}

	public void ClearAll()
	{
		foreach (ItemAgent agent in agents)
		{
			agent.RemoveFromGame(updateMetadata: false);
		}
		agents.Clear();
		foreach (RailCart railCart in railCarts)
		{
			railCart.RemoveFromGame(updateMetadata: false);
		}
		railCarts.Clear();
		foreach (PhysicalItemMover mover in physicalMoverPool)
		{
			mover.RemoveFromGame(updateMetadata: false);
		}
		physicalMoverPool.Clear();
		foreach (ManaPipeItem manaPipeItem in manaPipeItemPool)
		{
			manaPipeItem.RemoveFromGame(updateMetadata: false);
		}
		manaPipeItemPool.Clear();
	}

	public static void AddAgent(ItemAgent agent)
	{
		Instance.agents.Add(agent);
	}

	public static void RemoveAgent(ItemAgent agent)
	{
		Instance.agents.Remove(agent);
		GameManager.Instance.OnRemoveAgent(agent);
	}

	public static void RemoveTarget(WorldEntity e)
	{
		foreach (ItemAgent agent in Instance.agents)
		{
			agent.RemoveFromBehaviors(e);
		}
	}

	public ItemAgent CreateAgent(ItemType agentType, GridPos pos)
	{
		NavData nodeForPosition = NavManager.Instance.GetData(pos);
		if (null == nodeForPosition)
		{
			Debug.LogError("No nav node at " + pos);
			return null;
		}
		return CreateAgent(agentType, nodeForPosition);
	}

	public ItemAgent CreateAgent(ItemType agentType, NavData node)
	{
		// The ID comes from TargetManager.Index here. The WithID variants let a caller supply a
		// specific ID instead.
		uint objectTargetID = TargetManager.Index;
		ItemAgent itemAgent = CreateAgentWithID(agentType, node.position, objectTargetID);
		itemAgent.PerformCreateFromCursor(agentType);
		itemAgent.LoadDefaultBehaviors();
		// Agents are placed at the node's transform position, while conveyors use
		// node.AgentPosition().
		itemAgent.transform.position = node.transform.position;
		itemAgent.SetTerrainAndOccupied(node);
		itemAgent.SetAsIdle();
		itemAgent.SetEntityAlertState(EntityAlertType.AgentIsIdle);
		return itemAgent;
	}

	public ItemAgent CreateAgentWithID(ItemType agentType, GridPos pos, uint targetID)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(ItemAgent.AgentPrefab(agentType), pos.WorldVector, Quaternion.identity);
		ItemAgent component = gameObject.GetComponent<ItemAgent>();
		gameObject.transform.SetAsFirstSibling();
		// Agents stay hidden in the hierarchy unless the debug flag shows them, and they are
		// hidden during trailer capture even when it does.
		if (!DebugCommands.showAgentsInHierarchy || DebugCommands.isCapturingTrailer)
		{
			gameObject.hideFlags = HideFlags.HideInHierarchy;
		}
		AddAgent(component);
		TargetManager.Add(component, targetID);
		return component;
	}

	public ItemConveyor CreateConveyor(ItemType conveyorType, GridPos pos)
	{
		NavData nodeForPosition = NavManager.Instance.GetData(pos);
		if (null == nodeForPosition)
		{
			Debug.LogError("No nav node at " + pos);
			return null;
		}
		return CreateConveyor(conveyorType, nodeForPosition);
	}

	public ItemConveyor CreateConveyor(ItemType conveyorType, NavData node)
	{
		if (node == null)
		{
			Debug.LogError("Trying to create conveyor at null node");
			return null;
		}
		uint objectTargetID = TargetManager.Index;
		ItemConveyor itemConveyor = CreateItemConveyorWithID(conveyorType, node.position, objectTargetID);
		itemConveyor.PerformCreateFromCursor(conveyorType);
		itemConveyor.transform.position = node.AgentPosition();
		itemConveyor.SetTerrainAndOccupied(node);
		return itemConveyor;
	}

	public ItemConveyor CreateItemConveyorWithID(ItemType conveyorType, GridPos pos, uint targetID)
	{
		// Only rail carts are instantiated and tracked in railCarts. Pipe items and movers are
		// taken from their pools, reset and flagged isPooled.
		if (conveyorType == ItemType.RailCart)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(PrefabManager.Instance.railCart, pos.WorldVector, Quaternion.identity);
			RailCart component = gameObject.GetComponent<RailCart>();
			railCarts.Add(component);
			TargetManager.Add(component, targetID);
			return component;
		}
		if (conveyorType == ItemType.ManaPipeItem)
		{
			ManaPipeItem manaPipeItem = manaPipeItemPool.PooledObject();
			manaPipeItem.ResetState();
			manaPipeItem.isPooled = true;
			manaPipeItem.transform.position = pos.WorldVector;
			TargetManager.Add(manaPipeItem, targetID);
			return manaPipeItem;
		}
		if (conveyorType == ItemType.PhysicalItemMover)
		{
			PhysicalItemMover mover = physicalMoverPool.PooledObject();
			mover.ResetState();
			mover.isPooled = true;
			mover.transform.position = pos.WorldVector;
			TargetManager.Add(mover, targetID);
			return mover;
		}
		// Any other type logs an error and returns null, and the CreateConveyor overloads pass
		// that null on to their callers.
		Debug.LogError("Not a valid conveyor type: " + conveyorType);
		return null;
	}

	public static void TestAgentsWaitingFor(BehaviorTarget target)
	{
		foreach (ItemAgent agent in Instance.agents)
		{
			// Only agents whose current behavior is blocked waiting for an inventory change are
			// told that the target changed.
			if (null != agent.currentBehavior && agent.currentBehavior.invalidReason == InvalidBehaviorReason.WaitForInventoryChange)
			{
				agent.currentBehavior.OnTargetStateChanged(target);
			}
		}
	}

	/// <summary>
	/// Linear scan over all agents; for example, three agents of the given type out of ten returns
	/// 3.
	/// </summary>
	public static int NumAgentsOfType(ItemType type)
	{
		int result = 0;
		foreach (ItemAgent agent in Instance.agents)
		{
			if (agent.type == type)
			{
				result++;
			}
		}
		return result;
	}
}
