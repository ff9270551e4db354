/*
 * Holds the navigation data for one grid position. This covers the terrain and structure state
 * cached from its block, the heights of its four edges and corners, its links to neighboring
 * nodes, and the scratch fields a path search writes. CalcLocalBlockAttributes refreshes the
 * cached block data and heights. CalcMatchingNeighbors then rebuilds links from those heights, so
 * heights must be current first. Footpaths and roads get four quarter-block sub-nodes and
 * crossover pipes get an alt node; each is itself a NavData child that CheckSubNodeState creates
 * and destroys. Agents and the search ask nodes about walkability, move directions and cost
 * estimates, and nodes round-trip through a position string with an optional suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// SelectionBase makes the Unity editor pick this object when a child, such as a sub-node or debug
/// mesh, is clicked in the scene.
/// </summary>
[SelectionBase]
public class NavData : MonoBehaviour
{
	// Parent Pos
	public bool isBuildingObstructed;
	/// <summary>
	/// Read by IsOccupiedRecursive to decide whether sub-nodes and the alt node may be destroyed
	/// and whether a structure may be built here.
	/// </summary>
	public bool isOccupied;
	/// <summary>
	/// Set by CheckSubNodeState when occupied nodes block sub-node removal. OnAgentLeft clears it
	/// and queues a metadata recalculation once nothing occupies the node.
	/// </summary>
	public bool isQueuedForReAssess;
	/// <summary>
	/// Removed and refunded by CalcLocalBlockAttributes when the new path type does not suit its
	/// type, and by ClearAutoMovers when it is an item mover or mana pipe item.
	/// </summary>
	public ItemConveyor occupyingAgent;
	public GridPos position;
	/// <summary>
	/// Sized to GameManager.maxPipeDirs in Awake; slot i holds the neighbor in direction
	/// GridData.faceDirections[i] as found by CalcMatchingNeighbors. A sub-node also gets an entry
	/// here when the adjacent node has no sub-nodes.
	/// </summary>
	public NavData[] navNeighbors;
	/// <summary>
	/// Same slots as navNeighbors, filled only where the neighbor has the same path type and
	/// IsCompatiblePathDir accepts the direction; numMatchingNeighbors counts the filled entries.
	/// </summary>
	public NavData[] matchingPathNeighbors;
	/// <summary>
	/// Four horizontal slots of sub-node links: for a plain node, the facing sub-node of a neighbor
	/// that has them; for a sub-node, its siblings and neighboring sub-nodes.
	/// </summary>
	public NavData[] subNodeNeighbors;
	/// <summary>
	/// Null unless the node is a footpath or road; otherwise four child nodes indexed by quadrant
	/// as in OffsetForSubNodeIndex.
	/// </summary>
	public NavData[] subNodes;
	/// <summary>
	/// Second node at the same position for a crossover pipe; it owns direction slots 1 and 3 while
	/// this node keeps 0 and 2 (see CalcAgentPathNeighbor).
	/// </summary>
	public NavData altNode;

	// Terrain Pos
	public NavPathType navPathType;
	public NavModifier navModifier;
	public GroundFillState pathFillState;
	public GroundFillData supportFillData;

	/// <summary>
	/// Item gathered here: a grown or empty-harvestable item source's item, otherwise Water on
	/// water-blocked or ocean nodes, otherwise None.
	/// </summary>
	public ItemType resourceItem;
	/// <summary>
	/// Vertical placement passed to BlockManager.CreateVectorForPos; TerrainAverage unless the
	/// structure supplies its own offset.
	/// </summary>
	public OffsetType navOffset;

	// References from Blocks
	public Structure cachedStructure;
	/// <summary>
	/// These block caches are rebuilt only by CalcLocalBlockAttributes, so the getters near the end
	/// return whatever its last run found.
	/// </summary>
	public AgentPath cachedPathStructure;
	public Structure cachedOverlayStructure;
	public Structure cachedNavStructure;
	public Building cachedBuilding;
	public Building cachedObstructingBuilding;
	public ItemSource cachedItemSource;

	// References to sensors on this structure
	public List<SensorStructure> sensors;

	/// <summary>
	/// Number of sub-nodes, also the length of every per-edge array.
	/// </summary>
	public const int subNodeMax = 4;
	/// <summary>
	/// Allocates every fixed-size array, so later methods index them without null checks. Unity
	/// runs Awake inside AddComponent, so CreateSubNode and CreateAltNode get allocated arrays
	/// before they set any field.
	/// </summary>
	private void Awake()
	{
		int maxPipeDirs = GameManager.maxPipeDirs;
		navNeighbors = new NavData[maxPipeDirs];
		matchingPathNeighbors = new NavData[maxPipeDirs];
		subNodeNeighbors = new NavData[subNodeMax];
		

		globalFoundationEdges = new float[subNodeMax];
		waterNavigability = new bool[subNodeMax];
		globalNavEdges = new float[subNodeMax];
		globalNavCorners = new float[subNodeMax];
		pathSlopes = new float[subNodeMax];
		enabled = false;
		numMatchingNeighbors = 0;
		specifiedOneWayDirection = MoveDir.None;
	}

	/// <summary>
	/// Terrain edge heights clamped to the block's vertical span; written by CalcFoundations for
	/// top-level nodes only.
	/// </summary>
	public float[] globalFoundationEdges;
	/// <summary>
	/// World height of each of the four edges agents walk on; a sub-node stores the same
	/// interpolated height in all four.
	/// </summary>
	public float[] globalNavEdges;
	/// <summary>
	/// Corner heights in the quadrant order of OffsetForSubNodeIndex; HeightForLocalCoordinate
	/// interpolates between them. Sub-nodes leave them at zero.
	/// </summary>
	public float[] globalNavCorners;
	/// <summary>
	/// Per edge, whether boats may cross; only ocean shore and surface nodes can have true entries.
	/// </summary>
	public bool[] waterNavigability;
	/// <summary>
	/// Each edge height minus pathNavCenter; for example, edges 1.0, 1.5, 1.0 and 0.5 give a center
	/// of 1.0 and slopes 0, 0.5, 0 and -0.5.
	/// </summary>
	public float[] pathSlopes;
	public float pathNavCenter;
	/// <summary>
	/// Taken from the block; when not None, moves out go only this way and moves in against it are
	/// refused.
	/// </summary>
	public MoveDir specifiedOneWayDirection;

	/// <summary>
	/// Keeps FlagForTempData from adding the node to NavManager's modified list more than once
	/// before ClearTempSearchData resets it.
	/// </summary>
	private bool flagForTempDataClear;

	/// <summary>
	/// Path-search scratch state; ClearTempSearchData resets it and HasTempSearchData reports
	/// whether any of it is set.
	/// </summary>
	public bool excludeFromSearch;
	public bool isInOpenList;
	public int costFromStart;
	public int costToGoal;
	public NavData searchParent;

	public TextMesh debugMesh;
	public NavDebug debugNode;

	/// <summary>
	/// Owner of a sub-node or alt node; null on top-level nodes.
	/// </summary>
	public NavData parentNode;
	public int subNodeIndex;
	
	/// <summary>
	/// Count of non-null matchingPathNeighbors; IsDefaultAutoPathDropoff requires exactly one.
	/// </summary>
	public int numMatchingNeighbors;
	public Block parentBlock;

	public delegate void NodeEventDelegate(NodeEvent nodeEvent);
	/// <summary>
	/// Invoked with NodeEvent.BecameUnoccupied by OnBecameUnoccupied.
	/// </summary>
	public NodeEventDelegate nodeEventDelegate;

	public delegate void NodeDestroyDelegate();
	public NodeDestroyDelegate nodeDestroyDelegate;

	public delegate void NodeChangeDelegate();
	/// <summary>
	/// Invoked at the end of each CalcLocalBlockAttributes, after all fields are updated.
	/// </summary>
	public NodeChangeDelegate nodeChangeDelegate;

	public bool isSubNode;
	public bool isAltNode;
	
	/// <summary>
	/// Set by CalcMatchingNeighbors from the path structure for mana pipes and conveyor belts; None
	/// on every other node.
	/// </summary>
	public MoveDir onlyViableNextMoveDir;

	/// <summary>
	/// Registers the node in NavManager.modifiedNavPositions so its search data can be cleared
	/// later. The flag keeps the node from entering that collection twice.
	/// </summary>
	public void FlagForTempData()
	{
		if (flagForTempDataClear)
		{
			return;
		}
		NavManager.Instance.modifiedNavPositions.Add(this);
		flagForTempDataClear = true;
	}

	/// <summary>
	/// True if any search field differs from the state ClearTempSearchData leaves.
	/// </summary>
	public bool HasTempSearchData()
	{
		return excludeFromSearch 
		       || isInOpenList 
		       || costFromStart > 0 
		       || costToGoal > 0 
		       || searchParent != null 
		       || flagForTempDataClear;
	}

	/// <summary>
	/// Also clears debug assessments and text, and recurses into the four sub-nodes and the alt
	/// node, so clearing a top-level node resets its whole family.
	/// </summary>
	public void ClearTempSearchData()
	{
		excludeFromSearch = false;
		isInOpenList = false;
		costFromStart = 0;
		costToGoal = 0;
		searchParent = null;
		flagForTempDataClear = false;
		if (null != debugNode)
		{
			debugNode.assessments.Clear();
		}
		if (NavManager.Instance.useDebugText)
		{
			ClearDebugText();
		}

		// Indexes 0 to 3 directly, relying on CheckSubNodeState filling all subNodeMax entries.
		if (!isSubNode && subNodes != null && subNodes != null)
		{
			subNodes[0].ClearTempSearchData();
			subNodes[1].ClearTempSearchData();
			subNodes[2].ClearTempSearchData();
			subNodes[3].ClearTempSearchData();
		}

		if (null != altNode)
		{
			altNode.ClearTempSearchData();
		}
	}

	/// <summary>
	/// For each horizontal neighbor, draws a short green line in the direction MovingDirFrom
	/// reports, or a tall red line when no direction matches. Sub-nodes skip every iteration and
	/// draw nothing.
	/// </summary>
	public void UpdateDebugLines()
	{
		var origin = DebugVector();
		for (int i = 0; i < 4; i++)
		{
			if (isSubNode)
			{
				continue;
			}
			var testNode = navNeighbors[i];
			if (null == testNode)
			{
				continue;
			}
			MoveDir dir = testNode.MovingDirFrom(this);
			if (dir != MoveDir.None)
			{
				Debug.DrawLine(origin, origin + GridPos.VectorForBlockDir(dir) * 0.4f, Color.green);
			}
			else
			{
				Debug.DrawLine(origin, origin + new Vector3(0f , 5f , 0f), Color.red);
			}
		}
	}

	/// <summary>
	/// Creates a child TextMesh on first use and stacks sub-node labels above the parent's:
	/// sub-node 2 sits at 0.4 + 0.2 = 0.6, against 0.3 for a plain node. The text is the cost from
	/// the start and the cost to the goal, such as "12-30", and it is also appended to the debug
	/// node's history.
	/// </summary>
	public void UpdateDebugText()
	{
		if (null == debugMesh)
		{
			var meshHolder = new GameObject();
			meshHolder.transform.parent = transform;
			float yOffset = 0.3f;
			if (isSubNode)
			{
				yOffset = 0.4f + 0.1f * subNodeIndex;
			}
			meshHolder.transform.localPosition = new Vector3(0f, yOffset, 0f);
			meshHolder.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			debugMesh = meshHolder.AddComponent<TextMesh>();
			debugMesh.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			debugMesh.fontSize = 20;
			debugMesh.alignment = TextAlignment.Center;
			debugMesh.anchor = TextAnchor.MiddleCenter;
			debugMesh.color = Color.black;
		}
		debugMesh.text = costFromStart + "-" + costToGoal;
		if (null != debugNode)
		{
			debugNode.assessments.Add(costFromStart + "-" + costToGoal);
		}
	}

	public void ClearDebugText()
	{
		if (null != debugMesh)
		{
			debugMesh.text = string.Empty;
		}		
	}

	/// <summary>
	/// Resets path type, modifiers, heights and links; the loop runs subNodeMax times, so it covers
	/// only the first four slots of each neighbor array.
	/// </summary>
	private void Clear()
	{
		navPathType = NavPathType.None;
		navModifier = NavModifier.None;
		navOffset = OffsetType.None;
		for (int i = 0; i < subNodeMax; i++)
		{
			globalFoundationEdges[i] = 0f;
			globalNavEdges[i] = 0f;
			globalNavCorners[i] = 0f;
			navNeighbors[i] = null;
			matchingPathNeighbors[i] = null;
			pathSlopes[i] = 0f;
			subNodeNeighbors[i] = null;
		}
		numMatchingNeighbors = 0;
		pathNavCenter = 0f;
		specifiedOneWayDirection = MoveDir.None;
	}

	/// <summary>
	/// Indexes navNeighbors by the enum's integer value, so that value must be below maxPipeDirs.
	/// </summary>
	public NavData GetNeighbor(MoveDir moveDir)
	{
		return navNeighbors[(int) moveDir];
	}

	public bool isFixedOneWay
	{
		get
		{
			return specifiedOneWayDirection != MoveDir.None;
		}
	}

	/// <summary>
	/// Recomputes the alt node and each sub-node. Sub-nodes take their position and edge heights
	/// from this node through SubNodeVector and HeightForLocalCoordinate, so this node's own
	/// attributes should be current first.
	/// </summary>
	public void CalcLocalSubNodeAttributes()
	{
		if (null != altNode)
		{
			altNode.CalcLocalBlockAttributes();
		}
		if (null == subNodes)
		{
			return;
		}
		for (var i = 0; i < subNodes.Length; i++)
		{
			subNodes[i].CalcLocalBlockAttributes();
		}
	}

	/// <summary>
	/// Checks water and overhead blockage unless the block is a pipe path, then defers to the
	/// block's own modifier. Returns None when there is no block.
	/// </summary>
	public NavModifier CurrentNavModifier()
	{
		// Pipe paths skip the checks below, so a pipe below sea level or under another structure
		// is not blocked for those reasons.
		bool exception = null != parentBlock && parentBlock.IsPipePath();
		if (!exception)
		{
			if (position.y < BlockManager.seaLevel)
			{
				return NavModifier.WaterBlocked;
			}

			if (null != parentBlock && null != parentBlock.waterColumn)
			{
				return NavModifier.WaterBlocked;
			}
			
			// Blocked overhead by a structure above whose center is not navigable, or by any path
			// structure above.
			Block aboveBlock = BlockManager.Instance.GetBlock(position.Up);
			if (null != aboveBlock)
			{
				if (null != aboveBlock.structure && !Structure.IsCenterNavigable(aboveBlock.structure.type))
				{
					return NavModifier.OverheadBlocked;
				}

				if (null != aboveBlock.pathStructure)
				{
					return NavModifier.OverheadBlocked;
				}
			}
		}
		
		if (null != parentBlock)
		{
			return parentBlock.CurrentNavModifier();
		}

		return NavModifier.None;
	}

	/// <summary>
	/// Refreshes everything taken from the block at this position, then recomputes heights. Order
	/// matters: navPathType feeds the occupant check and the resource choice, and the structure
	/// feeds navOffset and the edge heights. CalcPathSlopes reads the edges CalcNavEdges writes,
	/// and CalcWaterNavigability reads the support fill CalcFoundations stores.
	/// </summary>
	public void CalcLocalBlockAttributes()
	{
		// Fetched anew on each call, so a block replaced at this position is picked up here.
		parentBlock = BlockManager.Instance.GetBlock(position);
		Block myBlock = parentBlock;
		
		//Structure systems
		isBuildingObstructed = false;
		// Every cache is reset first, so anything the block no longer holds ends as null.
		cachedStructure = null;
		cachedPathStructure = null;
		cachedOverlayStructure = null;
		cachedNavStructure = null;
		cachedBuilding = null;
		cachedObstructingBuilding = null;
		cachedItemSource = null;

		if (null != myBlock)
		{
			isBuildingObstructed = null != myBlock.obstructingBuilding;
			cachedNavStructure = myBlock.GetNavStructure();
			if (null != myBlock.structure)
			{
				cachedStructure = myBlock.structure;
			}
			
			if (null != myBlock.pathStructure && myBlock.pathStructure != null)
			{
				cachedPathStructure = myBlock.pathStructure;
			}

			
			if (null != myBlock.overlayStructure)
			{
				cachedOverlayStructure = myBlock.overlayStructure;
			}
			
			if (null != myBlock.building)
			{
				cachedBuilding = myBlock.building;
			}

			if (null != myBlock.obstructingBuilding)
			{
				cachedObstructingBuilding = myBlock.obstructingBuilding;
			}

			if (null != myBlock.itemSource)
			{
				cachedItemSource = myBlock.itemSource;
			}

			specifiedOneWayDirection = (MoveDir) myBlock.CalcSpecifiedOneWayDirection();
		}
		else
		{
			specifiedOneWayDirection = MoveDir.None;
			navOffset = OffsetType.None;
			// Without a block the node sits at the terrain average height.
			transform.position = BlockManager.CreateVectorForPos(position, OffsetType.TerrainAverage);
		}
		
		navModifier = CurrentNavModifier();
		
		navPathType = Block.GetSummaryNavPathType(position);

		// Removes an occupant that can no longer travel on the new path type, such as a mana pipe
		// item once the pipe becomes a road.
		if (null != occupyingAgent && !IsNavigationCompatible(occupyingAgent.type, navPathType))
		{
			occupyingAgent.RemoveAndRefund();
		}

		if (null != myBlock && null != myBlock.itemSource
		    && (myBlock.itemSource.IsGrown() || myBlock.itemSource.isHarvestableWhenEmpty))
		{
			resourceItem = myBlock.itemSource.item;
		}
		else if (navModifier == NavModifier.WaterBlocked 
		         || navPathType == NavPathType.OceanShore 
		         || navPathType == NavPathType.OceanSurface)
		{
			resourceItem = ItemType.Water;
		}
		else
		{
			resourceItem = ItemType.None;
		}

		navOffset = OffsetType.TerrainAverage;
		if (null != cachedStructure)
		{
			navOffset = Structure.GetNavOffset(cachedStructure.type);
		}
		
		// A sub-node is placed in its parent's quadrant using the parent's edges; a top-level node
		// uses the block position with navOffset.
		if (isSubNode)
		{
			transform.position = parentNode.SubNodeVector(subNodeIndex);
		}
		else
		{
			transform.position = BlockManager.CreateVectorForPos(position, navOffset);
		}

		CalcFoundations();
		CalcNavEdges();
		CalcPathSlopes();
		CalcWaterNavigability();

		if (null != nodeChangeDelegate)
		{
			nodeChangeDelegate();
		}
	}

	/// <summary>
	/// Bilinear interpolation over the corner heights. x and z run from -0.5 to 0.5 and map to 0 to
	/// 1, clamped by InverseLerp; corners 3 and 0 form the +z side, corners 2 and 1 the -z side.
	/// For example, corners 2, 0, 0, 0 at sub-node 0's offset (0.25, 0.25) give x = z = 0.75, a =
	/// 1.5, b = 0 and a result of 1.125.
	/// </summary>
	public float HeightForLocalCoordinate(float x, float z)
	{
		x = Mathf.InverseLerp(-.5f, .5f, x);
		z = Mathf.InverseLerp(-.5f, .5f, z);
		float a = Mathf.Lerp(globalNavCorners[(3)], globalNavCorners[(0)], x);
		float b = Mathf.Lerp(globalNavCorners[(2)], globalNavCorners[(1)], x);
		return Mathf.Lerp(b, a, z);
	}
	
	/// <summary>
	/// Top-level nodes only. Stores the fill state here and the fill data of the cell below, then
	/// clamps each terrain edge into the range from y * blockHeight to that plus CornerMax. A
	/// missing terrain column logs an error and leaves the old edges.
	/// </summary>
	public void CalcFoundations()
	{
		if (isSubNode)
		{
			return;
		}

		pathFillState = BlockManager.Instance.CombinedFillDataForPos(position).fillState;
		supportFillData = BlockManager.Instance.CombinedFillDataForPos(position.Down);

		TerrainColumn column = BlockManager.Instance.GetTerrain(position);
		
		if (column == null)
		{
			Debug.LogError("Null terrain column at " + position);
			return;
		}

		for (int i = 0; i < 4; i++)
		{
			float foundationHeight = column.GlobalEdgeHeight(i);
			float minHeight = position.y * GridPos.blockHeight;
			globalFoundationEdges[i] = Mathf.Clamp(foundationHeight, minHeight, minHeight + GridPos.CornerMax);
		}
	}

	/// <summary>
	/// A sub-node copies its parent's interpolated height at its offset into all four edges and
	/// zeroes its corners. A top-level node derives each edge and corner from terrain and
	/// structure.
	/// </summary>
	public void CalcNavEdges()
	{
		TerrainColumn column = BlockManager.Instance.GetTerrain(position);
		for (int i = 0; i < 4; i++)
		{
			if (isSubNode)
			{
				Vector3 subNodeOffset = OffsetForSubNodeIndex(subNodeIndex);
				globalNavEdges[i] = parentNode.HeightForLocalCoordinate(subNodeOffset.x, subNodeOffset.z);
				globalNavCorners[i] = 0f;
			}
			else
			{
				globalNavEdges[i] = GlobalNavEdgeForDir(i, column);
				globalNavCorners[i] = GlobalNavCornerForDir(i, column);
			}
		}
	}

	/// <summary>
	/// On ocean shore or surface, edge i is water-navigable when the support fill's lowest corner
	/// in that direction is at or below sea level; other path types get false. Without a terrain
	/// column the old values stay.
	/// </summary>
	public void CalcWaterNavigability()
	{
		var column = BlockManager.Instance.GetTerrain(position);
		if (column == null)
		{
			return;
		}
		
		for (int i = 0; i < 4; i++)
		{
			if (navPathType == NavPathType.OceanSurface || navPathType == NavPathType.OceanShore)
			{
				waterNavigability[i] = supportFillData.MinCornerInDirection(i) <= BlockManager.seaLevel ;
			}
			else
			{
				waterNavigability[i] = false;
			}
		}
	}

	/// <summary>
	/// Mana pipes use the fixed logic height on every edge. With a structure, the result is the
	/// higher of the structure's edge (plus its world height) and the terrain edge. Otherwise the
	/// terrain edge is raised to at least the block base, so a base of 3.0 and a terrain edge of
	/// 2.6 give 3.0.
	/// </summary>
	private float GlobalNavEdgeForDir(int testDir, TerrainColumn c)
	{
		if (navPathType == NavPathType.ManaPipe)
		{
			return GridPos.logicHeight;
		}

		if (c == null)
		{
			Debug.LogError("Null terrain column at " + position);
			return 0;
		}
		float defaultEdgeHeight = c.GlobalEdgeHeight(testDir);
		Structure structure = GetStructure();
		if (null != structure)
		{
			return Mathf.Max(structure.NavEdgeHeightForWorldDir(testDir) + structure.worldHeight, defaultEdgeHeight);
		}
		
		float minHeight = position.y * GridPos.blockHeight;
		if (defaultEdgeHeight < position.y * GridPos.blockHeight)
		{
			return minHeight;
		}
		return defaultEdgeHeight;
	}

	/// <summary>
	/// Asks the cached path structure; None when there is none.
	/// </summary>
	public MoveDir DefaultMoveDir() {
		if(cachedPathStructure != null) {
			return cachedPathStructure.DefaultMoveDir(this);
		}
		return MoveDir.None;
	}

	/// <summary>
	/// Corner counterpart of GlobalNavEdgeForDir; the structure is asked for direction testDir + 4,
	/// so its corner directions follow its four edge directions.
	/// </summary>
	private float GlobalNavCornerForDir(int testDir, TerrainColumn c)
	{
		if (navPathType == NavPathType.ManaPipe)
		{
			return GridPos.logicHeight;
		}
		if (c == null)
		{
			Debug.LogError("Null terrain column at " + position);
			return 0;
		}
		float defaultEdgeHeight = c.GetGlobalCorner(testDir);
		Structure structure = GetStructure();
		if (null != structure)
		{
			
			return Mathf.Max(structure.NavEdgeHeightForWorldDir(testDir+4) + structure.worldHeight, defaultEdgeHeight);
		}
		
		float minHeight = position.y * GridPos.blockHeight;
		if (defaultEdgeHeight < position.y * GridPos.blockHeight)
		{
			return minHeight;
		}
		return defaultEdgeHeight;
	}

	/// <summary>
	/// Built semi-lazily, needs to be cleaned up when no longer used.
	/// </summary>
	public void CheckSubNodeState()
	{
		// Creates all four sub-nodes when the path type calls for them and removes them otherwise,
		// then does the same for the alt node.
		if (ShouldHaveSubNodes())
		{
			// Only created when none exist; an existing set is kept and relinked by
			// CalcMatchingNeighbors.
			if (subNodes == null)
			{
				subNodes = new NavData[subNodeMax];
				for(int i = 0; i < subNodeMax; i++)
				{
					CreateSubNode(i);
				}
				// Agents whose valid path includes this node are told to replan, since its
				// internal links have just changed.
				QueuePathRecalcIfInAgentPath();
			}
		}
		else
		{
			//Try to destroy existing sub-nodes
			if (subNodes != null && subNodes.Length > 0)
			{
				if (IsOccupiedRecursive()) //Only destroy (remove) subNodes if the nav/sub nodes aren't occupied.
				{
					// The removal waits: OnAgentLeft clears this flag and queues a metadata
					// recalculation once everything is empty. Returning here also skips the
					// alt-node step below.
					QueueForReAssess();
					return;
				}

				// Clean up sub-nodes when they are no longer necessary
				for (int i = 0; i < subNodeMax; i++)
				{
					NavData subNode = subNodes[i];
					if (null == subNode)
					{
						continue;
					}
					subNode.RemoveDependentData();
					// Unity destroys the object at the end of the frame; the array reference is
					// dropped right after the loop.
					Destroy(subNode.gameObject);
				}
				subNodes = null;
			}
		}

		//Create or remove the alt node as needed.
		if (ShouldHaveAltNode())
		{
			if(null == altNode)
			{
				CreateAltNode();
				QueuePathRecalcIfInAgentPath();
				
				// An agent already on this node is asked whether it should move onto the new alt
				// node.
				if (null != occupyingAgent)
				{
					occupyingAgent.TestRepositionToNewAltNode();
				}
			}
		}
		else
		{
			if (null != altNode)
			{
				altNode.RemoveDependentData();
				Destroy(altNode.gameObject);
				altNode = null;
			}
		}
	}

	/// <summary>
	/// Runs before a sub-node or alt node is destroyed: removes item movers on it, makes agents
	/// routed through it replan, and destroys its debug marker.
	/// </summary>
	public void RemoveDependentData()
	{
		ClearAutoMovers();
		QueuePathRecalcIfInAgentPath();

		if (null != debugNode)
		{
			Destroy(debugNode.gameObject);
			debugNode = null;
		}
	}

	// Checks navNode, subNodes and altNode. NOT parent.
	public bool IsOccupiedRecursive()
	{
		if (isOccupied)
		{
			return true;
		}

		if (subNodes != null)
		{
			for (int i = 0; i < subNodes.Length; i++)
			{
				if (subNodes[i].isOccupied)
				{
					return true;
				}
			}
		}

		if (null != altNode)
		{
			if (altNode.isOccupied)
			{
				return true;
			}
		}
		return false;
	}

	public void QueueForReAssess()
	{
		isQueuedForReAssess = true;
	}

	/// <summary>
	/// Only item movers and mana pipe items are removed and refunded; workers, wagons and other
	/// agents stay. Checks this node and its alt node, not its sub-nodes.
	/// </summary>
	public void ClearAutoMovers()
	{
		ItemConveyor agent = occupyingAgent;
		if (null != agent)
		{
			if (agent.type == ItemType.PhysicalItemMover || agent.type == ItemType.ManaPipeItem)
			{
				agent.RemoveAndRefund();
			}
		}

		if (null != altNode && null != altNode.occupyingAgent)
		{
			ItemConveyor altAgent = altNode.occupyingAgent;
			if (null != altAgent)
			{
				if (altAgent.type == ItemType.PhysicalItemMover || altAgent.type == ItemType.ManaPipeItem)
				{
					altAgent.RemoveAndRefund();
				}
			}
		}
	}

	/// <summary>
	/// True only for a top-level node at or above the overlay layer whose path structure is a
	/// crossover PipePath and whose overlay is not a PipeItemTransmitter.
	/// </summary>
	public bool ShouldHaveAltNode()
	{
		if (isAltNode)
		{
			return false;
		}

		if (position.y < GridPos.minOverlayLayer)
		{
			return false;
		}
		
		if (null == cachedPathStructure)
		{
			return false;
		}
		
		if (!(cachedPathStructure is PipePath))
		{
			return false;
		}

		//Item transmitters shouldn't have an alt node, mana pipes should.
		if (null != cachedOverlayStructure && cachedOverlayStructure is PipeItemTransmitter)
		{
			return false;
		}
        
		return ((PipePath) cachedPathStructure).isCrossover;
	}

	/// <summary>
	/// Footpaths and roads get sub-nodes; sub-nodes never get their own.
	/// </summary>
	public bool ShouldHaveSubNodes()
	{
		if (isSubNode)
		{
			return false;
		}
		return navPathType == NavPathType.FootPath || navPathType == NavPathType.Road;
	}

	/// <summary>
	/// Maps a sub-node index to its sibling outlet: 0→3, 1→0, 2→1, 3→2.
	/// </summary>
	public int InternalSubNodeOutlet(int subNodeIndex)
	{
		if (subNodeIndex == 0)
		{
			return 3;
		}
		return subNodeIndex - 1;

	}

	/// <summary>
	/// Reverse of InternalSubNodeOutlet: 0→1, 1→2, 2→3, 3→0, so passing one's result through the
	/// other returns the start.
	/// </summary>
	public int ExternalSubNodeInlet(int subNodeIndex)
	{
		if (subNodeIndex == 3)
		{
			return 0;
		}
		return subNodeIndex + 1;
	}

	/// <summary>
	/// Unwalkable and grass accept only horizontal directions, and mana pipes accept every
	/// direction. Other types reject directions past the four edges. On partial or steep ramps,
	/// they also reject an edge level with its opposite edge, leaving only the slope axis. For
	/// example, edges 1.5 and 1.0 on one axis and 1.25 and 1.25 on the other let only the first
	/// axis pass.
	/// </summary>
	public bool IsCompatiblePathDir(int worldDir)
	{
		switch (navPathType)
		{
			case NavPathType.Unwalkable:
			case NavPathType.TerrainGrass:
				return worldDir < 4;
			case NavPathType.ManaPipe:
				return true;
		}
		if (worldDir >= globalNavEdges.Length)
		{
			return false;
		}
		if (pathFillState == GroundFillState.PartialRamp || pathFillState == GroundFillState.SteepRamp)
		{
			if (globalNavEdges[worldDir] == globalNavEdges[GridData.Inverse(worldDir)])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Rebuilds each neighbor slot from current heights through CalcAgentPathNeighbor, along with
	/// the matching-path subset, links into neighbor sub-nodes, the alt node's links and the
	/// internal sub-node graph. It reads neighbors' subNodes as they are at call time, so a
	/// neighbor that gains sub-nodes later is linked only when this runs again.
	/// </summary>
	public void CalcMatchingNeighbors()
	{
		navModifier = CurrentNavModifier();
		numMatchingNeighbors = 0;
		for (int i = 0; i < navNeighbors.Length; i++)
		{
			// faceDirections maps slot to direction; CalcAgentPathNeighbor treats 8 and 9 as up
			// and down.
			int testDir = GridData.faceDirections[i];
			NavData neighbor = CalcAgentPathNeighbor(testDir);
			navNeighbors[i] = neighbor;
			if (null != neighbor && neighbor.navPathType == this.navPathType && IsCompatiblePathDir(testDir))
			{
				matchingPathNeighbors[i] = neighbor;
				numMatchingNeighbors++;
			}
			else
			{
				matchingPathNeighbors[i] = null;
			}

			// Calculate crossside sub-node in each direction
			if (testDir < 4)
			{
				// Only a node without sub-nodes links straight into a neighbor's sub-node, namely
				// the one chosen by ExternalSubNodeInlet(i).
				if (subNodes == null && null != neighbor && neighbor.subNodes != null)
				{
					subNodeNeighbors[i] = neighbor.subNodes[ExternalSubNodeInlet(i)];
				}
				else
				{
					subNodeNeighbors[i] = null;
				}
			}
		}

		if(null != altNode)
		{
			altNode.CalcMatchingNeighbors();
		}

		// Hook up sub-node connections
		bool emitRotateConnections = true;
		// emitRotateConnections is set true just above and not changed, so both rotate blocks run
		// for each sub-node. Each sub-node links to its outlet sibling and to the sibling reached
		// by rotation. It also links outward in its own index direction and in the rotated
		// direction: to the neighbor's sub-node where that neighbor has them, and otherwise to the
		// neighbor itself through navNeighbors.
		if (subNodes != null)
		{
			for (int subNodeIndex = 0; subNodeIndex < subNodes.Length; subNodeIndex++)
			{
				NavData subNode = subNodes[subNodeIndex];
				if (null == subNode)
				{
					continue;
				}

				//Emit outlet
				int externalOutlet = InternalSubNodeOutlet(subNodeIndex);
				// For example, sub-node 2 gets sub-node 1 in slot 1.
				subNode.subNodeNeighbors[externalOutlet] = subNodes[externalOutlet];

				//Emit alt connection
				if (emitRotateConnections)
				{
					//I could calculate this by subtracting 2 every iteration but this seems less error prone
					subNode.subNodeNeighbors[GridData.Inverse(subNodeIndex)] = subNodes[GridData.Rotate(subNodeIndex)];
				}
				
				//Emit three internal 
				NavData subNeighbor = navNeighbors[subNodeIndex];
				if (null != subNeighbor)
				{
					if (subNeighbor.subNodes != null)
					{
						subNode.subNodeNeighbors[subNodeIndex] =
							subNeighbor.subNodes[ExternalSubNodeInlet(subNodeIndex)];
					}
					else
					{
						subNode.navNeighbors[subNodeIndex] = subNeighbor;
					}
				}

				//Emit two more neighbor connections.
				if (emitRotateConnections)
				{
					int rotIndex = GridData.Rotate(subNodeIndex);
					NavData rotateNavNeighbor = navNeighbors[rotIndex];
					if (null != rotateNavNeighbor)
					{
						if (rotateNavNeighbor.subNodes != null)
						{
							int subNodeNextOut = GridData.Rotate(subNodeIndex, -1);
							subNode.subNodeNeighbors[rotIndex] = rotateNavNeighbor.subNodes[subNodeNextOut];
						}
						else
						{
							subNode.navNeighbors[rotIndex] = rotateNavNeighbor;
						}
					}
				}
			}
		}

		// Mana pipes and conveyor belts with a path structure record the single direction that
		// structure reports for the next move.
		if (null != cachedPathStructure
		    && (navPathType == NavPathType.ManaPipe || navPathType == NavPathType.ConveyorBelt))
		{
			onlyViableNextMoveDir = cachedPathStructure.GetSoloMoveDirection(this);
		}
		else
		{
			onlyViableNextMoveDir = MoveDir.None;
		}
	}

	/// <summary>
	/// Finds the midpoint of the edge heights and stores each edge's offset from it. minEdge starts
	/// at GameManager.minWorldY and rises to the highest edge; maxEdge starts at maxWorldY and
	/// falls to the lowest, provided every edge lies between those bounds.
	/// </summary>
	public void CalcPathSlopes()
	{
		float minEdge = GameManager.minWorldY;
		float maxEdge = GameManager.maxWorldY;
		for (int i = 0; i < 4; i++)
		{
			float navEdge = globalNavEdges[i];
			if (navEdge > minEdge)
			{
				minEdge = navEdge;
			}
			if (navEdge < maxEdge)
			{
				maxEdge = navEdge;
			}
		}

		pathNavCenter = (minEdge + maxEdge) * 0.5f;

		for (int i = 0; i < 4; i++)
		{
			pathSlopes[i] = globalNavEdges[i] - pathNavCenter;
		}
	}

	/// <summary>
	/// Clears the link each horizontal neighbor holds back to this node; this node's own array is
	/// left as it is.
	/// </summary>
	public void RemoveFromNeighbors()
	{
		for (int i = 0; i < 4; i++)
		{
			NavData neighbor = navNeighbors[i];
			if (null != neighbor)
			{
				neighbor.navNeighbors[GridData.Inverse(i)] = null;
			}
		}
	}

	public float InverseEdgeHeight(int dirInt)
	{
		return globalNavEdges[GridData.Inverse(dirInt)];
	}

	/// <summary>
	/// Edges within 0.25 of each other connect: 1.0 and 1.2 do, 1.0 and 1.25 do not.
	/// </summary>
	public bool IsNavigableHeightDifference(float edge1, float edge2, NavPathType navPathType)
	{
		return Mathf.Abs(edge1 - edge2) < 0.25f;
	}

	/// <summary>
	/// A fixed one-way node refuses every other direction. Past that check, chutes accept all
	/// directions and mana pipes accept only directions whose pathDirs entry is 1.
	/// </summary>
	public bool IsNavigableDirectionOut(MoveDir moveDirectionOut)
	{
		if (isFixedOneWay && moveDirectionOut != specifiedOneWayDirection)
		{
			return false;
		}

		if (navPathType == NavPathType.Chute)
		{
			return true;
		}

		if (navPathType == NavPathType.ManaPipe)
		{
			ManaPipe pathStructure = (ManaPipe) GetPathStructure();
			if (pathStructure.pathDirs[(int) moveDirectionOut] != 1)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// For chutes, mana pipes and rails with a path structure, the move must arrive through an
	/// inlet facing back the way the mover came, that is, opposite its movement. A fixed one-way
	/// node also refuses entry moving against its direction.
	/// </summary>
	public bool IsNavigableDirectionIn(MoveDir movementDirectionIntoNode)
	{
		switch (navPathType)
		{
			case NavPathType.Chute:
			case NavPathType.ManaPipe:
			case NavPathType.Rail:
				AgentPath pathStructure = GetPathStructure();
				if (null != pathStructure)
				{
					MoveDir invInDir = GridData.InverseMove(movementDirectionIntoNode);
					if (!pathStructure.HasPathInletFacing(invInDir))
					{
						return false;
					}
				}
				break;
		}
		
		if (isFixedOneWay && movementDirectionIntoNode == GridData.InverseMove(specifiedOneWayDirection))
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Finds the node a step in dirInt lands on. Up (8) and down (9) are direct lookups, and a
	/// crossover splits the axes between the alt node and its owner. At overlay layers the
	/// same-level node is taken, preferring its alt node on 1 and 3. Below them, a level neighbor
	/// that is not fully filled connects when its facing edge is within 0.25 of this edge.
	/// Otherwise the search tries levels up or down, then DefaultTerrainNeighbor.
	/// </summary>
	public NavData CalcAgentPathNeighbor(int dirInt)
	{
		if (dirInt == 8)
		{
			return NavManager.Instance.GetData(position.Up);
		}

		if (dirInt == 9)
		{
			return NavManager.Instance.GetData(position.Down);
		}

		if (isAltNode)
		{
			if (dirInt == 0 || dirInt == 2)
			{
				return null;
			}
		}
		
		if ( null != altNode)
		{
			if ((dirInt == 1 || dirInt == 3))
			{
				return null;
			}
		}

		float edge = globalNavEdges[dirInt];
		GridPos neighborPos = position.Offset(dirInt);

		NavData dataAtNeighborPos = NavManager.Instance.GetData(neighborPos);
		if (position.y >= GridPos.minOverlayLayer)
		{
			if (dirInt == 1 || dirInt == 3)
			{
				if( null != dataAtNeighborPos && null != dataAtNeighborPos.altNode)
				{
					return dataAtNeighborPos.altNode;
				}
			}
			return dataAtNeighborPos;
		}

		if (null != dataAtNeighborPos && dataAtNeighborPos.pathFillState != GroundFillState.Full)
		{
			float inverseEdgeHeight = dataAtNeighborPos.InverseEdgeHeight(dirInt);
			if (IsNavigableHeightDifference(edge, inverseEdgeHeight, navPathType))
			{
				return dataAtNeighborPos;
			}
		}
		
		// The level is chosen by this edge's height above the block base. More than 0.5 tries two
		// blocks up, up to 0.5 tries one up, and at or below the base tries one down then two
		// down. An edge 0.3 above the base checks only one up.
		float minHeight = position.y * GridPos.blockHeight;
		float localDif = edge - minHeight;
		if (localDif > 0f)
		{
			if (localDif > 0.5f)
			{
				NavData twoUp = NavManager.Instance.GetData(neighborPos.Up.Up);
				if (null != twoUp)
				{
					float inverseEdgeHeight = twoUp.InverseEdgeHeight(dirInt);
					if (IsNavigableHeightDifference(edge, inverseEdgeHeight, navPathType))
					{
						return twoUp;
					}
				}
			}
			else
			{
				NavData up = NavManager.Instance.GetData(neighborPos.Up);
				if (null != up)
				{
					float inverseEdgeHeight = up.InverseEdgeHeight(dirInt);
					if (IsNavigableHeightDifference(edge, inverseEdgeHeight, navPathType))
					{
						return up;
					}
				}
			}
		}
		else
		{
			NavData down = NavManager.Instance.GetData(neighborPos.Down);
			if (null != down)
			{
				float inverseEdgeHeight = down.InverseEdgeHeight(dirInt);
				if (IsNavigableHeightDifference(edge, inverseEdgeHeight, navPathType))
				{
					return down;
				}
			}
			
			NavData twoDown = NavManager.Instance.GetData(neighborPos.Down.Down);
			if (null != twoDown)
			{
				float inverseEdgeHeight = twoDown.InverseEdgeHeight(dirInt);
				if (IsNavigableHeightDifference(edge, inverseEdgeHeight, navPathType))
				{
					return twoDown;
				}
			}
		}
		
		return DefaultTerrainNeighbor(dirInt, neighborPos.x, neighborPos.z);
	}

	/// <summary>
	/// Last resort for grass. Connects to the node at the neighbor column's lowest block when both
	/// blocks allow terrain edge connections and the facing edge heights match exactly.
	/// </summary>
	public NavData DefaultTerrainNeighbor(int dirInt, int x, int z)
	{
		if (null != parentBlock && !parentBlock.QualifiesForTerrainEdgeConnection())
		{
			return null;
		}

		if (navPathType != NavPathType.TerrainGrass)
		{
			return null;
		}

		TerrainColumn terrainColumn = BlockManager.Instance.GetTerrain(x, z);
		if (terrainColumn == null)
		{
			return null;
		}

		GridPos pos = new GridPos(x, terrainColumn.globalMinBlockY, z);
		NavData defaultTerrainNav = NavManager.Instance.GetData(pos);
		if (null != defaultTerrainNav)
		{
			if (null != defaultTerrainNav.parentBlock && !defaultTerrainNav.parentBlock.QualifiesForTerrainEdgeConnection())
			{
				return null;
			}
			// Exact float equality, not the 0.25 tolerance used by CalcAgentPathNeighbor.
			if (defaultTerrainNav.globalNavEdges[GridData.Inverse(dirInt)] == globalNavEdges[dirInt])
			{
				return defaultTerrainNav;
			}
		}

		return null;
	}

	/// <summary>
	/// Draws the nav edges as a red loop and the corners as a magenta loop, each point 0.4 from the
	/// block center in its direction.
	/// </summary>
	public void DebugDrawHeights(float duration)
	{
		for (int i = 0; i < 4; i++)
		{
			int i2 = GridData.Rotate(i);
			Vector3 v = position.WorldVector + GridPos.VectorForBlockDir(i) * 0.4f;
			Vector3 v2 = position.WorldVector +  GridPos.VectorForBlockDir(i2) * 0.4f;
			Debug.DrawLine( new Vector3(v.x, globalNavEdges[i], v.z), new Vector3(v2.x, globalNavEdges[i2], v2.z), Color.red, duration);
		}

		for (int i = 0; i < 4; i++)
		{
			int i2 = GridData.Rotate(i);
			
			Vector3 v = position.WorldVector + GridPos.VectorForBlockDir(i+4) * 0.4f;
			Vector3 v2 = position.WorldVector +  GridPos.VectorForBlockDir(i2+4) * 0.4f;
			Debug.DrawLine( new Vector3(v.x, globalNavCorners[i], v.z), new Vector3(v2.x, globalNavCorners[i2], v2.z), Color.magenta, duration );
		}
	}

	public bool CanDestroyObstacles(ItemType type)
	{
		return false;
	}

	/// <summary>
	/// Which path types each agent type may use; None fits every path, and any agent type not
	/// listed fits none.
	/// </summary>
	public static bool IsNavigationCompatible(ItemType agentType, NavPathType pathType)
	{
		switch (agentType)
		{
			case ItemType.PhysicalItemMover:
				return (pathType == NavPathType.Chute
				        || pathType == NavPathType.ConveyorBelt);
			case ItemType.ManaPipeItem:
				return pathType == NavPathType.ManaPipe;
			case ItemType.Worker:
				return (pathType == NavPathType.TerrainGrass
				        || pathType == NavPathType.FootPath
				        || pathType == NavPathType.Road
				        || pathType == NavPathType.Rail
				        || pathType == NavPathType.OceanShore);
			case ItemType.Wagon:
			case ItemType.Harvester:
			case ItemType.Caravan:
				return (pathType == NavPathType.TerrainGrass
				        || pathType == NavPathType.FootPath
				        || pathType == NavPathType.Road
				        || pathType == NavPathType.Rail
				        || pathType == NavPathType.OceanShore);
			case ItemType.RailCart:
				return (pathType == NavPathType.Rail 
						|| pathType == NavPathType.TerrainGrass); //Allowed to cross terrain to relocate.
			case ItemType.FishingBoat:
			case ItemType.CargoBoat:
				return (pathType == NavPathType.OceanShore
				        || pathType == NavPathType.OceanSurface);
			case ItemType.None:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Checks run in order: None always passes, even on obstructed nodes. Then come obstruction,
	/// the Unwalkable check (skipped while queued for reassessment), overhead and gate blocks, path
	/// compatibility, water, difficult ground (workers only) and per-type rules.
	/// </summary>
	public bool IsPotentiallyWalkable(ItemType agentType)
	{
		if (agentType == ItemType.None)
		{
			return true;
		}

		if (isBuildingObstructed)
		{
			return false;
		}
		
		if (navPathType == NavPathType.Unwalkable && !isQueuedForReAssess)
		{
			return false;
		}
		
		if (navModifier == NavModifier.OverheadBlocked)
		{
			return false;
		}
		
		if (navModifier == NavModifier.GateBlocked)
		{
			return false;
		}

		if (!IsNavigationCompatible(agentType, navPathType))
		{
			return false;
		}
		
		if (navModifier == NavModifier.WaterBlocked)
		{
			return false;
		}
		
		if (navModifier == NavModifier.Difficult && agentType != ItemType.Worker)
		{
			return false;
		}

		// Wagons and caravans also avoid rails, resource nodes and cliff or steep uneven ground;
		// harvesters avoid cliffs and rails; workers avoid cliffs.
		if (agentType == ItemType.Wagon || agentType == ItemType.Caravan)
		{
			if (navPathType == NavPathType.Rail)
			{
				return false;
			}
			
			if (resourceItem != ItemType.None) //Wagons shouldn't collect resources.
			{
				return false;
			}
			
			if (pathFillState == GroundFillState.CliffBase 
			    || pathFillState == GroundFillState.CliffSide 
			    || pathFillState == GroundFillState.SteepUneven)
			{
				return false;
			}
		}
		else if (agentType == ItemType.Harvester)
		{
			if (pathFillState ==
			    GroundFillState.CliffBase 
			    || pathFillState == GroundFillState.CliffSide)
			{
				return false;
			}
			
			if (navPathType == NavPathType.Rail)
			{
				return false;
			}
		}
		else if (agentType == ItemType.Worker)
		{
			if (pathFillState == GroundFillState.CliffBase 
			    || pathFillState == GroundFillState.CliffSide)
			{
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Cost of leaving through dirInt as the agent rates it. A sub-node uses its parent's penalty
	/// halved by integer division, so 5 becomes 2 and 1 becomes 0. A null agent costs 1.
	/// </summary>
	public int MovementCost(ItemAgent agent, int dirInt)
	{
		if (null == agent)
		{
			return 1;
		}

		if (isSubNode)
		{
			return agent.MovePenaltyForNode(parentNode, dirInt) / 2;
		}
		return agent.MovePenaltyForNode(this, dirInt);
	}

	/// <summary>
	/// Returns NavManager.directionalPenalty when test lies beyond start on the side away from
	/// target, otherwise 1. With start 5 and target 10, test 3 is penalized and 7 is not; when
	/// start equals target nothing is penalized.
	/// </summary>
	private int DirectionalPenalty(int start, int target, int test)
	{
		if ((start < target && test < start) || (start > target && test > start))
		{
			return NavManager.directionalPenalty;
		}
		return 1;
	}

	/// <summary>
	/// Search heuristic: x and z distance plus the directional penalties, scaled by the agent's
	/// guess penalty for this node; height is ignored. For start (5,0), target (10,0) and this node
	/// at (3,0), the sum is directionalPenalty + 7 + 1 + 0 before scaling. A null target or agent
	/// gives 1.
	/// </summary>
	public int GuessCostToTarget(NavData target, NavData start, ItemAgent agent)
	{
		if (null == target || null == agent)
		{
			return 1;
		}

		GridPos startPos = start.position;
		GridPos targetPos = target.position;
		GridPos checkPos = position;
		
		int xDirectionalModifier = DirectionalPenalty(startPos.x, targetPos.x, checkPos.x);
		int zDirectionalModifier = DirectionalPenalty(startPos.z, targetPos.z, checkPos.z);

		int xDifference = Mathf.Abs(targetPos.x - checkPos.x);
		int zDifference = Mathf.Abs(targetPos.z - checkPos.z);
	
		int pathPenalty = agent.GuessPenaltyForNode(this);
		return  (xDirectionalModifier + xDifference + zDirectionalModifier + zDifference) * pathPenalty;
	}

  /// <summary>
  /// Parses the SerializedValue format: "position", "position/alt" for the alt node, or
  /// "position/index" for a sub-node. Each failure logs and returns null; a string with more than
  /// two parts returns the top-level node.
  /// </summary>
  public static NavData DeserializedNode(string nodeString)
    {
	    if (null == nodeString)
	    {
		    return null;
	    }
	    
	    string[] nodeArr = nodeString.Split('/');
		if (nodeArr.Length == 0)
		{
			Debug.LogError("Unable to parse node: " + nodeString);
			return null;
		}

		GridPos nodePos;
		if (PositionData.ReadPosition(nodeArr[0], out nodePos))
		{
			NavData nodeData = NavManager.Instance.GetData(nodePos);
			if (null == nodeData)
			{
				Debug.LogError("Unable to load nav at pos " + nodePos);
				return null;
			}

			// Sub node
			if (nodeArr.Length == 2)
			{
				if (nodeArr[1] == "alt")
				{
					if (null == nodeData.altNode)
					{
						Debug.LogError("Tried to load alt node but couldn't find it " + nodePos);
						return null;
					}
					return nodeData.altNode;
				}
				else
				{
					if (nodeData.subNodes == null)
					{
						Debug.LogError("Tried to load sub nodes but couldn't find them " + nodePos);
						return null;
					}

					int subNodeIndex;
					if (Int32.TryParse(nodeArr[1], out subNodeIndex))
					{
						if (subNodeIndex < nodeData.subNodes.Length)
						{
							return nodeData.subNodes[subNodeIndex];
						}
						Debug.LogError("Sub node index " + subNodeIndex + " out of bounds of node " + nodeData.position);
						return null;
					}
					Debug.LogError("Unable to parse subNode Index " + nodeArr[1] + " on " + nodeData.position);
					return null;
				}
			}
			return nodeData;
		}

		return null;
    }



	// Use individual node's serialized data instead of nav data relatively pointless serialization to store.
	public string SerializedValue()
	{
		// Mirror of DeserializedNode: a sub-node appends its index and an alt node appends "/alt".
		if (isSubNode)
		{
			return PositionData.Write(position) + "/" + subNodeIndex;
		}
		else if (isAltNode)
		{
			return PositionData.Write(position) + "/alt";
		}
		return PositionData.Write(position);
	}

	public override string ToString()
	{
		// Alt nodes print like top-level nodes.
		if (isSubNode)
		{
			return "SubNode " + position + "/" + subNodeIndex;
		}
		return "NavNode " + position;
	}

	/// <summary>
	/// First horizontal slot holding other, or -1.
	/// </summary>
	public int DirTo(NavData other)
	{
		for (int i = 0; i < 4; i++)
		{
			if (navNeighbors[i] == other)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Direction of the step from startNode into this node. Scans startNode's horizontal slots,
	/// plus subNodeNeighbors when this is a sub-node, then treats slots 4 and 5 as Up and Down.
	/// Logs a warning and returns None when nothing matches; UpdateDebugLines draws such cases in
	/// red.
	/// </summary>
	public MoveDir MovingDirFrom(NavData startNode)
	{
		if (null == startNode)
		{
			UnityEngine.Debug.LogWarning("null start node");
			return MoveDir.None;
		}
		
		for (int i = 0; i < 4; i++)
		{
			if (isSubNode)
			{
				if (null != startNode.subNodeNeighbors && startNode.subNodeNeighbors[i] == this)
				{
					return (MoveDir) i;
				}
			}
			
			if (startNode.navNeighbors[i] == this)
			{
				return (MoveDir) i;
			}
		}

		if (startNode.navNeighbors.Length >= 4)
		{
			if (startNode.navNeighbors[4] == this)
			{
				return MoveDir.Up;
			}
			if (startNode.navNeighbors[5] == this)
			{
				return MoveDir.Down;
			}
		}

		UnityEngine.Debug.LogWarning("Unable to calculate moving dir from start: " + startNode + " to " + this);
		return MoveDir.None;
	}

	/// <summary>
	/// The child shares its parent's position and block; its heights are filled when
	/// CalcLocalSubNodeAttributes runs.
	/// </summary>
	private void CreateSubNode(int index)
	{
		GameObject subNodeObj = new GameObject();
		NavData subNodeData = subNodeObj.AddComponent<NavData>();
		
		//Let's make sure they the sub nodes are managed and destroyed as a child of their parent.
		subNodeObj.transform.parent = transform;

		subNodeData.parentNode = this;
		subNodeData.isSubNode = true;
		subNodeData.parentBlock = parentBlock;
		subNodeData.position = position;
		subNodeData.subNodeIndex = index;
		subNodeData.transform.position = SubNodeVector(index);
		subNodes[index] = subNodeData;
	}

	/// <summary>
	/// The alt node starts with its parent's path type and world position; its links come from the
	/// parent's CalcMatchingNeighbors.
	/// </summary>
	private void CreateAltNode()
	{
		GameObject altNodeObj = new GameObject();
		NavData altNodeData = altNodeObj.AddComponent<NavData>();
		
		//Let's make sure the alt node is managed and destroyed as a child of its parent.
		altNodeObj.transform.parent = transform;

		altNodeData.parentNode = this;
		altNodeData.isAltNode = true;
		altNodeData.parentBlock = parentBlock;
		altNodeData.position = position;
		altNodeData.navPathType = navPathType;
		altNodeData.transform.position = transform.position;
		altNode = altNodeData;
	}

	private Vector3 SubNodeVector(int index)
	{
		Vector3 subNodeOffset = OffsetForSubNodeIndex(index);
		// Height is the average of the two edges bordering the quadrant, so 1.0 and 1.5 give 1.25.
		float height = (globalNavEdges[index] + globalNavEdges[GridData.Rotate(index)]) * 0.5f;

		return new Vector3(transform.position.x + subNodeOffset.x, height, transform.position.z + subNodeOffset.z);
	}

	/// <summary>
	/// Quadrant offsets in x and z: 0 is (+,+), 1 is (+,-), 2 is (-,-), 3 is (-,+); any other index
	/// gives zero.
	/// </summary>
	private Vector3 OffsetForSubNodeIndex(int index)
	{
		const float offset = 0.25f;
		switch (index)
		{
			case 0:
				return new Vector3(offset, 0f, offset);
			case 1:
				return new Vector3(offset, 0f, -offset);
			case 2:
				return new Vector3(-offset, 0f, -offset);
			case 3:
				return new Vector3(-offset, 0f, offset);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Scans every agent. Only those with a Valid path containing this node replan, and one whose
	/// current behavior targets this node is also set to PendingAssess.
	/// </summary>
	public void QueuePathRecalcIfInAgentPath()
	{
		foreach (ItemAgent agent in AgentManager.Instance.agents)
		{
			if (!agent.IsNodeInPath(this))
			{
				continue;
			}

			if (agent.pathState != PathfindState.Valid)
			{
				continue;
			}
			
			agent.QueuePathRecalc();
			if (null != agent.currentBehavior && agent.currentBehavior.targetNode == this)
			{
				UnityEngine.Debug.Log("Was target! force full target reassess");
				agent.moveState = MoveState.PendingAssess;
			}
		}
	}

	/// <summary>
	/// Instantiates the debug prefab once, smaller for sub-nodes, and parents it while keeping its
	/// world placement.
	/// </summary>
	public void TryAddDebugNode()
	{
		if (null != debugNode)
		{
			return;
		}
		GameObject node = GameObject.Instantiate(PrefabManager.Instance.navDataDebugPrefab, transform.position, Quaternion.identity);
		debugNode = node.GetComponent<NavDebug>();
		debugNode.LinkData(this);
		if (isSubNode)
		{
			node.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
		}
		else
		{
			node.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
		}
		node.transform.SetParent(transform, true);
	}

	/// <summary>
	/// Like the getters below, returns the reference stored by the last CalcLocalBlockAttributes.
	/// </summary>
	public ItemSource GetItemSource()
	{
		return cachedItemSource;
	}

	public Structure GetOverlayStructure()
	{
		return cachedOverlayStructure;
	}

	public AgentPath GetPathStructure()
	{
		return cachedPathStructure;
	}

	public Structure GetNavStructure()
	{
		return cachedNavStructure;
	}

	public Building GetObstructingBuilding()
	{
		return cachedObstructingBuilding;
	}

	public Building GetBuilding()
	{
		return cachedBuilding;
	}

	public Structure GetStructure()
	{
		return cachedStructure;
	}

	/// <summary>
	/// Notifies this node's sensors: agent triggers get the entry event and inventory sensors
	/// evaluate the agent's inventory.
	/// </summary>
	public void OnAgentEntered(ItemConveyor agent)
	{
		if (sensors != null)
		{
			for (int i = 0; i < sensors.Count; i++)
			{
				var sensor = sensors[i];
				if (sensor.type == StructureType.AgentTrigger)
				{
					AgentTrigger trigger = (AgentTrigger) sensor;
					trigger.EvalForOnAgentEntered(agent);
				}
				if (sensor.type == StructureType.InventorySensor)
				{
					InventorySensor sensor2 = (InventorySensor) sensor;
					sensor2.EvalInventory(agent.inventory);
				}
			}
		}
	}

	/// <summary>
	/// After notifying triggers, completes a deferred reassessment. If this node or its parent was
	/// queued and nothing occupies this node or its children, both flags are cleared, metadata for
	/// the position is queued, and the agent is marked as having caused it.
	/// </summary>
	public void OnAgentLeft(ItemConveyor agent)
	{
		if (sensors != null)
		{
			for (int i = 0; i < sensors.Count; i++)
			{
				var sensor = sensors[i];
				if (sensor.type == StructureType.AgentTrigger)
				{
					AgentTrigger trigger = (AgentTrigger) sensor;
					trigger.EvalForOnAgentLeft(agent);
				}
			}
		}
		
		if ((isQueuedForReAssess || (null != parentNode && parentNode.isQueuedForReAssess)) && !IsOccupiedRecursive())
		{
			isQueuedForReAssess = false;
			if (null != parentNode)
			{
				parentNode.isQueuedForReAssess = false;
			}
			BlockManager.Instance.TryQueueMetadata(position);
			agent.didMovementTriggerMetadataCalc = true;
		}
	}

	/// <summary>
	/// True only for a top-level node with no sub-nodes and no access point at its position.
	/// </summary>
	public bool IsSafeIdleNode()
	{
		return (!isSubNode && subNodes == null && NavManager.Instance.GetAccessPoint(position) == null);
	}

	/// <summary>
	/// First horizontal matching neighbor other than excludeNode, or -1.
	/// </summary>
	public int DirToMatchingNeighborExcluding(NavData excludeNode)
	{
		for (int i = 0; i < 4; i++)
		{
			NavData neighbor = matchingPathNeighbors[i];
			if (null == neighbor)
			{
				continue;
			}
			if (neighbor != excludeNode)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Uses the block's world position, not the transform, so sub-node offsets play no part.
	/// </summary>
	public Vector3 AgentPosition()
	{
		return position.WorldVector;
	}

	/// <summary>
	/// If the node is not already pushing/blocking, can this push an item out without occupying the center?
	/// </summary>
	public bool RequiresOutletForDirectionPush()
	{
		return (navPathType == NavPathType.Rail || navPathType == NavPathType.Chute);
	}

	/// <summary>
	/// The debug origin sits higher on chutes and conveyor belts.
	/// </summary>
	public Vector3 DebugVector()
	{
		if (navPathType == NavPathType.Chute || navPathType == NavPathType.ConveyorBelt)
		{
			return position.WorldVector + new Vector3(0f, 0.4f, 0f);
		}
		return position.WorldVector + new Vector3(0f, 0.15f, 0f);
	}

	/// <summary>
	/// True for a path end: exactly one matching neighbor and no horizontal neighbor obstructed by
	/// a building.
	/// </summary>
	public bool IsDefaultAutoPathDropoff()
	{
		if (numMatchingNeighbors != 1)
		{
			return false;
		}

		for (int i = 0; i < 4; i++)
		{
			NavData neighbor = navNeighbors[i];
			if (null != neighbor && neighbor.isBuildingObstructed)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reachable when an agent of this type can stand here or on any horizontal neighbor.
	/// </summary>
	public bool IsReachableHarvestNode(ItemType agentWalkabilityFilter)
	{
		if (IsPotentiallyWalkable(agentWalkabilityFilter))
		{
			return true;
		}
		
		for (int i = 0; i < 4; i++)
		{
			NavData neighbor = navNeighbors[i];
			if (null != neighbor && neighbor.IsPotentiallyWalkable(agentWalkabilityFilter))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// False if this node, any sub-node or the alt node holds an agent that could not travel on
	/// pathType.
	/// </summary>
	private bool IsNavCompatibleForAllOccupyingAgents(NavPathType pathType)
	{
		if (null != occupyingAgent && !IsNavigationCompatible(occupyingAgent.type, pathType))
		{
			return false;
		}

		if(null != subNodes)
		{
			for (int i = 0; i < subNodes.Length; i++)
			{
				ItemConveyor agent = subNodes[i].occupyingAgent;
				if (null != agent && !IsNavigationCompatible(agent.type, pathType))
				{
					return false;
				}
			}
		}

		if (null != altNode)
		{
			if (null != altNode.occupyingAgent && !IsNavigationCompatible(altNode.occupyingAgent.type, pathType))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Only occupied nodes restrict building. A path that would leave the node Unwalkable reports
	/// UnevenTerrain, and a path unsuitable for any occupant reports Occupied. A default structure
	/// is refused when its path type is neither None nor grass. Sub-nodes and then the alt node are
	/// checked the same way, and the first reason other than None is returned.
	/// </summary>
	public InvalidReason BuildStructureResult(StructureType structureType)
	{
		if (IsOccupiedRecursive())
		{
			NavPathType resultType = Structure.PathTypeForStructure(structureType);
			if (Structure.IsPath(structureType))
			{
				if (resultType == NavPathType.Unwalkable)
				{
					return InvalidReason.UnevenTerrain;
				}
				if (!IsNavCompatibleForAllOccupyingAgents(resultType))
				{
					return InvalidReason.Occupied;
				}
			}
			else if(Structure.IsDefaultStructure(structureType))
			{
				if (resultType != NavPathType.None && resultType != NavPathType.TerrainGrass)
				{
					return InvalidReason.Occupied;
				}
			}
		}

		if (null != subNodes)
		{
			for (int i = 0; i < subNodes.Length; i++)
			{
				InvalidReason check = subNodes[i].BuildStructureResult(structureType);
				if (check != InvalidReason.None)
				{
					return check;
				}
			}
		}

		if (null != altNode)
		{
			InvalidReason altCheck = altNode.BuildStructureResult(structureType);
			if (altCheck != InvalidReason.None)
			{
				return altCheck;
			}
		}

		return InvalidReason.None;
	}

	public void OnBecameUnoccupied()
	{
		if (null != nodeEventDelegate)
		{
			nodeEventDelegate(NodeEvent.BecameUnoccupied);
		}
	}

	/// <summary>
	/// Terrain when grass, or when the node is at its column's lowest block level.
	/// </summary>
	public bool IsTerrain()
	{
		if (navPathType == NavPathType.TerrainGrass)
		{
			return true;
		}

		if (position.y == BlockManager.Instance.GetTerrainGlobalMinY(position.x, position.z))
		{
			return true;
		}
		return false;
	}
}
