/*
 * Base for path-like structures such as roads and pipes that join neighboring blocks.
 * CalcNeighborPathConnections fills per-direction arrays: a neighbor "matches" when its path type
 * is compatible, and is "connected" when both sides have outlets facing each other. These arrays
 * drive inlet counting, solo-direction lookup and clearing of neighbors on removal. CalcRoadMesh
 * builds the road mesh from the nav node's corner heights and a bitmask of matching neighbors.
 * Awake sizes the three arrays by NumConnectionDirections before calling base.Awake.
 */
using UnityEngine;

public class AgentPath : Structure
{
	public bool[] matchingNeighbors = null;

	public int numMatchingNeighbors = 0;

	public bool[] connectedNeighbors = null;

	public int numConnectedNeighbors = 0;

	public AgentPath[] matchingNeighborStructures = null;

	public GameObject[] pathRenders = null;

	public MeshFilter roadMesh = null;

	protected override void Awake()
	{
		matchingNeighbors = new bool[NumConnectionDirections()];
		connectedNeighbors = new bool[NumConnectionDirections()];
		matchingNeighborStructures = new AgentPath[NumConnectionDirections()];
		base.Awake();
	}

	protected override void OnCreatedFromCursor(StructureType type)
	{
		base.OnCreatedFromCursor(type);
		if (Structure.IsHouseMarketConnector(base.type))
		{
			BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
		}
	}

	public override void SetVisibility(bool shouldShow)
	{
		base.SetVisibility(shouldShow);
		GameObject[] array = pathRenders;
		foreach (GameObject gameObject in array)
		{
			gameObject.SetActive(shouldShow);
		}
	}

	protected virtual int NumConnectionDirections()
	{
		// Steam and mana pipes use GameManager.maxPipeDirs slots, and every other path uses 4. The
		// arrays are indexed by MoveDir value.
		if (this is SteamPipe || this is ManaPipe)
		{
			return GameManager.maxPipeDirs;
		}
		return 4;
	}

	public virtual bool AcceptsInputFrom(MoveDir moveDir)
	{
		return true;
	}

	protected static bool HasMatchingDir(int dir, int combinedNeighbors)
	{
		// Tests one bit of a direction mask; for example, dir 2 against mask 5 (binary 0101) gives
		// 4 & 5 = 4, which is true.
		return ((1 << dir) & combinedNeighbors) > 0;
	}

	public override void CalcNeighborPathConnections()
	{
		base.CalcNeighborPathConnections();
		numMatchingNeighbors = 0;
		numConnectedNeighbors = 0;
		for (int i = 0; i < matchingNeighbors.Length; i++)
		{
			MoveDir moveDir = (MoveDir)i;
			Block block = null;
			// With a nav node and at most 4 directions, the neighbor comes from the node's
			// matching path neighbor, falling back to its plain nav neighbor. Otherwise it is read
			// from the block grid.
			if (null != cachedNavNode && NumConnectionDirections() <= 4)
			{
				NavData navData = cachedNavNode.matchingPathNeighbors[i];
				if (null != navData)
				{
					block = navData.parentBlock;
				}
				else
				{
					NavData navData2 = cachedNavNode.navNeighbors[i];
					if (null != navData2)
					{
						block = navData2.parentBlock;
					}
				}
			}
			else
			{
				block = base.block.NeighborBlock(moveDir);
			}
			if (null != block && IsCompatiblePathType(block))
			{
				matchingNeighbors[i] = true;
				numMatchingNeighbors++;
				matchingNeighborStructures[i] = block.pathStructure;
				// A matching neighbor counts as connected only if this side has an outlet toward
				// it and the neighbor has an outlet facing back.
				if (HasPathOutletFacing(moveDir))
				{
					if (null != block.pathStructure && block.pathStructure.HasPathOutletFacing(GridData.InverseMove(moveDir)))
					{
						numConnectedNeighbors++;
						connectedNeighbors[i] = true;
					}
					else
					{
						connectedNeighbors[i] = false;
					}
				}
				else
				{
					connectedNeighbors[i] = false;
				}
			}
			else
			{
				matchingNeighbors[i] = false;
				connectedNeighbors[i] = false;
				matchingNeighborStructures[i] = null;
				// A non-matching neighbor holding an obstructing building raises
				// numConnectedNeighbors when this path has an outlet that way, but leaves
				// connectedNeighbors false for that direction.
				if (null != block && null != block.obstructingBuilding && HasPathOutletFacing(moveDir))
				{
					numConnectedNeighbors++;
				}
			}
		}
	}

	private bool IsCompatiblePathType(Block other)
	{
		// A power conduit matches any neighbor structure that has a power producer, whatever its
		// path type.
		if (null != powerConduit && null != other.structure && null != other.structure.powerProducer)
		{
			return true;
		}
		if (null != other.pathStructure && Structure.PathTypeForStructure(type) == Structure.PathTypeForStructure(other.pathStructure.type))
		{
			return true;
		}
		return false;
	}

	public virtual bool HasPathOutletFacing(MoveDir moveDir)
	{
		return true;
	}

	public virtual bool HasDirectionalOutletFacing(MoveDir dir)
	{
		return HasPathOutletFacing(dir);
	}

	public virtual bool HasPathInletFacing(MoveDir moveDir)
	{
		return true;
	}

	public override void UpdatePathRenders()
	{
		base.UpdatePathRenders();
		if (null != roadMesh)
		{
			CalcRoadMesh();
		}
	}

	protected void CalcRoadMesh()
	{
		if (null == roadMesh)
		{
			Debug.LogError("Tried to calc road mesh when none existed: " + block.Position);
			return;
		}
		if (null == cachedNavNode)
		{
			Debug.LogError("Tried to calc road mesh with null node: " + block.Position);
			return;
		}
		roadMesh.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		float[] cornerHeights = new float[4];
		for (int i = 0; i < 4; i++)
		{
			// Makes each corner height relative to the block's own base by subtracting y times
			// blockHeight.
			cornerHeights[i] = cachedNavNode.globalNavCorners[i] - (float)block.Position.y * GridPos.blockHeight;
		}
		int neighborMask = 0;
		for (int j = 0; j < 4; j++)
		{
			if ((bool)cachedNavNode.matchingPathNeighbors[j])
			{
				// For example, matching neighbors in directions 0 and 2 give a mask of 1 | 4 = 5.
				neighborMask |= 1 << j;
			}
		}
		roadMesh.mesh = MeshManager.Instance.MeshWithDirections(neighborMask, cornerHeights);
	}

	public override MoveDir DefaultMoveDir(NavData originNode)
	{
		// A specified one-way direction wins. Otherwise the first direction that leads out of this
		// node and into the matching neighbor is chosen, and None is returned if there is no such
		// direction.
		if (cachedNavNode.specifiedOneWayDirection != MoveDir.None)
		{
			return cachedNavNode.specifiedOneWayDirection;
		}
		for (int i = 0; i < cachedNavNode.matchingPathNeighbors.Length; i++)
		{
			MoveDir moveDir = (MoveDir)i;
			NavData navData = cachedNavNode.matchingPathNeighbors[i];
			if (cachedNavNode.IsNavigableDirectionOut(moveDir) && null != navData && navData.IsNavigableDirectionIn(moveDir))
			{
				return moveDir;
			}
		}
		return MoveDir.None;
	}

	protected void ClearPathRenders()
	{
		ClearOutlines();
		for (int i = 0; i < pathRenders.Length; i++)
		{
			if (null != pathRenders[i])
			{
				UnityEngine.Object.Destroy(pathRenders[i].gameObject);
			}
			pathRenders[i] = null;
		}
	}

	public int NumPathInlets()
	{
		int inlets = 0;
		MoveDir[] moveDirections = GridData.moveDirections;
		foreach (MoveDir moveDir in moveDirections)
		{
			AgentPath agentPath = matchingNeighborStructures[(int)moveDir];
			// Counts matching neighbors whose outlet points back at this block.
			if (null != agentPath && agentPath.HasPathOutletFacing(GridData.InverseMove(moveDir)))
			{
				inlets++;
			}
		}
		return inlets;
	}

	public override void RemoveNeighborPathsFacingThis()
	{
		for (int i = 0; i < matchingNeighborStructures.Length; i++)
		{
			AgentPath agentPath = matchingNeighborStructures[i];
			if (null != agentPath)
			{
				MoveDir dir = GridData.moveDirections[i];
				// Each matching neighbor clears its pipe direction that points back at this block.
				agentPath.ClearPipeDir(GridData.InverseMove(dir));
			}
		}
	}

	public virtual bool IsLocalPathOutletForMoveDir(MoveDir moveDir, MoveDir outletDir)
	{
		return connectedNeighbors[(int)outletDir];
	}

	public MoveDir GetSoloMoveDirection(NavData testNode)
	{
		if (null == testNode)
		{
			return MoveDir.None;
		}
		if (null != block.overlayStructure)
		{
			// An overlay that can override outlets, or a transmitter that has a paired connector,
			// means there is no single direction.
			if (Structure.CanOverrideOutlet(block.overlayStructure.type))
			{
				return MoveDir.None;
			}
			if (block.overlayStructure is PipeItemTransmitter)
			{
				PipeItemTransmitter pipeItemTransmitter = (PipeItemTransmitter)(object)block.overlayStructure;
				if (null != pipeItemTransmitter.pairedConnector)
				{
					return MoveDir.None;
				}
			}
		}
		MoveDir result = MoveDir.None;
		for (int i = 0; i < testNode.matchingPathNeighbors.Length; i++)
		{
			NavData navData = testNode.matchingPathNeighbors[i];
			if (null != navData && HasDirectionalOutletFacing((MoveDir)i))
			{
				if (result != MoveDir.None)
				{
					// A second qualifying direction returns None, so a direction comes back only
					// when exactly one qualifies; zero also gives None.
					return MoveDir.None;
				}
				result = (MoveDir)i;
			}
		}
		return result;
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		if (Structure.IsHouseMarketConnector(base.type))
		{
			// Removing a house-market connector marks the road network stale, just as creating one
			// does.
			BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
		}
		base.RemoveFromGame(updateMetadata);
	}

	public virtual string PrintDebug(MoveDir moveDir, MoveDir outletDir)
	{
		return "No info";
	}
}
