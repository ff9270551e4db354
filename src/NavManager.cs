/*
 * Keeps one NavData node per GridPos in navDataCache, creates, refreshes and destroys those nodes
 * from terrain and block data, and runs searches over each node's four neighbor links. The
 * searches store scratch state on the nodes themselves (costFromStart, costToGoal,
 * excludeFromSearch, isInOpenList, searchParent) and call FlagForTempData on the nodes they
 * change. ClearAllTempSearchData resets the nodes held in modifiedNavPositions, and every search
 * calls it before it starts. MinStepsToMatchingNode and NavListWithCondition walk breadth-first
 * through openQueue. ClosestNodeMatchingCondition walks first-in first-out through openList, and
 * NavPathWithCondition does a best-first search on openList that ranks nodes by costFromStart plus
 * costToGoal and rebuilds its path through searchParent links. Because all searches share this
 * state and these collections, a search result that lives in a shared collection is only valid
 * until the next search starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scene singleton: Awake stores the component in the static instance field and allocates every
/// collection, so no member below may be used before Awake has run.
/// </summary>
public class NavManager : MonoBehaviour {

    public static int preferredTerrainCost = 6;
    public static int nonPreferredTerrainCost = 10;
    public static int directionalPenalty = 2;

    private static NavManager instance;

    /// <summary>
    /// Caps node expansions in ClosestNodeMatchingCondition and NavPathWithCondition, and sets the
    /// starting capacity of openList. ClosestNodeMatchingCondition fails when the count passes
    /// 2000, so it expands at most 2000 nodes. NavPathWithCondition fails when the count reaches
    /// 2000, so it expands at most 1999.
    /// </summary>
    private static int maxPathSearch = 2000;

    /// <summary>
    /// FIFO frontier for the two breadth-first searches. Each of them clears it itself, because
    /// ClearAllTempSearchData does not.
    /// </summary>
    public Queue<NavData> openQueue;
    /// <summary>
    /// Frontier list for ClosestNodeMatchingCondition and NavPathWithCondition.
    /// ClearAllTempSearchData empties it.
    /// </summary>
    public List<NavData> openList;
    /// <summary>
    /// Nodes whose scratch search data ClearAllTempSearchData resets and then forgets.
    /// </summary>
    public HashSet<NavData> modifiedNavPositions;
    /// <summary>
    /// The only record of which positions have a node. GetData reads it, CreateNavDataForPosition
    /// adds to it, ClearNavData and ClearAll remove from it.
    /// </summary>
    Dictionary<GridPos, NavData> navDataCache;

    /// <summary>
    /// One position can hold several access points, keyed by each point's worldPosition.
    /// </summary>
    public DictionarySet<GridPos, AccessPoint> accessPoints;

    /// <summary>
    /// Public expansion counter. The two capped searches reset it to zero and increment it once per
    /// expanded node.
    /// </summary>
    public int safetyCount = 0;

    public bool drawDebugLines = false;
    public bool useDebugText = false;
    public bool drawDebugNodes = false;
    public bool detailedDebug = false;
    public bool drawDebugOneWay = false;
    public bool logAgentNavigation = false;
    public bool drawNavTestLines = false;
    public bool drawNavDebugTiles = false;
    public Color debugColor;

    public DynamicPool<DebugTextMesh> debugTextMeshPool;

    /// <summary>
    /// The search conditions below are created once in Awake and shared by every caller. Any field
    /// a caller or NavPathWithCondition sets on them keeps its value for later searches.
    /// </summary>
    public NavSearchConditionAny searchConditionAny;
    public NavSearchConditionMarketPath searchConditionMarketPath;
    public NavSearchConditionBuildingType searchConditionBuildingType;
    public NavSearchConditionHouseNeighbors searchConditionHouseNeighbors;
    public NavSearchCondition searchConditionPreviewPath;
    public NavSearchConditionConnectedWater searchConditionConnectedWater;
    /// <summary>
    /// NavListWithCondition returns this same set. MinStepsToMatchingNode and NavListWithCondition
    /// clear it, so a caller that needs the result later must copy it first.
    /// </summary>
    private HashSet<NavData> reusableNavResultSet;

    #region Startup/Update
    /// <summary>
    /// Null until Awake has run on the scene component.
    /// </summary>
    public static NavManager Instance {
        get {
            return instance;
        }
    }

    GameManager gm
    {
        get{
            return GameManager.Instance;
        }
    }

    BlockManager bm
    {
        get{
            return BlockManager.Instance;
        }
    }

    /// <summary>
    /// Allocations happen here rather than in field initializers, so every collection exists before
    /// any other component calls in through Instance.
    /// </summary>
    void Awake()
    {
        instance = this;

        navDataCache = new Dictionary<GridPos, NavData>();
        accessPoints = new DictionarySet<GridPos, AccessPoint>();
        openList = new List<NavData>( maxPathSearch );
        openQueue = new Queue<NavData>();
        modifiedNavPositions = new HashSet<NavData>();

        searchConditionAny = new NavSearchConditionAny();
        searchConditionAny.overrideIsWalkablePositions = new List<GridPos>();

        searchConditionMarketPath = new NavSearchConditionMarketPath();
        // The market condition takes its radius, squared radius limit and cost cap from Data. A
        // zero cap would mean no limit in NavListWithCondition.
        searchConditionMarketPath.includeRadius = Data.MarketIncludeRadius;
        searchConditionMarketPath.maxSqrRadius = Data.MarketMaxBlockRadiusSqr;
        searchConditionMarketPath.maxPathCost = Data.MarketMaxPathLength;

        searchConditionConnectedWater = new NavSearchConditionConnectedWater();
        searchConditionConnectedWater.maxBlockRadius = Data.LinkResourceRangeFishery;
        // The path cost cap is twice the block radius. For example, a range of 5 gives
        // maxBlockRadius 5 and maxPathCost 10.
        searchConditionConnectedWater.maxPathCost = Data.LinkResourceRangeFishery * 2;
        searchConditionConnectedWater.overrideIsWalkablePositions = new List<GridPos>();
        // Makes NavListWithCondition check direction-by-direction entry and exit before it steps
        // to a neighbor.
        searchConditionConnectedWater.testWalkabilityDirection = true;

        searchConditionBuildingType = new NavSearchConditionBuildingType();

        searchConditionHouseNeighbors = new NavSearchConditionHouseNeighbors();
        // NavListWithCondition stops expanding past 16 steps. With
        // ignoreWalkabilityOnMatchingTargets it still collects matching nodes that are unwalkable
        // or beyond the cap, but it never expands from them.
        searchConditionHouseNeighbors.maxPathCost = 16;
        searchConditionHouseNeighbors.includeRadius = 1;
        searchConditionHouseNeighbors.ignoreWalkabilityOnMatchingTargets = true;

        searchConditionPreviewPath = new NavSearchCondition();

        reusableNavResultSet = new HashSet<NavData>();
    }

    /// <summary>
    /// Runs only debug visualisation. Each flag that is set costs one full pass over navDataCache
    /// every frame.
    /// </summary>
    private void Update()
    {
        if (drawDebugLines)
        {
            Dictionary<GridPos, NavData>.Enumerator triangleItr = navDataCache.GetEnumerator();
            while(triangleItr.MoveNext())
            {
                NavData data = triangleItr.Current.Value;

                data.UpdateDebugLines();
                // Only split nodes have subNodes, so the null check skips whole nodes.
                if (data.subNodes != null)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        data.subNodes[i].UpdateDebugLines();
                    }
                }
            }
        }

        if (drawDebugNodes == true){
            Dictionary<GridPos, NavData>.Enumerator triangleItr = navDataCache.GetEnumerator();
            while(triangleItr.MoveNext())
            {
                NavData data = triangleItr.Current.Value;
                data.TryAddDebugNode();
                if (data.subNodes != null){
                    for (int i = 0; i < data.subNodes.Length; i++)
                    {
                        data.subNodes[i].TryAddDebugNode();
                    }
                }

                // The else-if chain is a priority order, and only the first matching state picks
                // the colour. Any leftover search scratch data shows as magenta before any terrain
                // type is considered, so stale search state stands out.
                if (null != data.debugNode) {
                    data.debugNode.transform.position = data.transform.position;
                    if (data.excludeFromSearch || data.isInOpenList || data.costFromStart > 0 || data.costToGoal > 0 || null != data.searchParent) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugMagenta;
                    } else if (data.isBuildingObstructed) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugMagenta;
                    } else if (data.navModifier == NavModifier.OverheadBlocked) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugMagenta;
                    } else if (data.navModifier == NavModifier.WaterBlocked) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugBlue;

                    } else if (data.navPathType == NavPathType.OceanSurface) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugBlue;
                    }  else if (data.navPathType == NavPathType.OceanShore) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugCyan;
                    } else if (data.navPathType == NavPathType.Chute || data.navPathType == NavPathType.ConveyorBelt) {
                        // Chutes and conveyors are raised 0.4 so their markers sit above the
                        // surface they run on. The position is reset from the node at the start of
                        // every frame, so the offset does not accumulate.
                        data.debugNode.transform.position += new Vector3(0, 0.4f, 0);
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugYellow;
                    } else if (data.navPathType == NavPathType.FootPath) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugYellow;
                    } else if (data.navPathType == NavPathType.Road) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugGrey;
                    } else if (data.navPathType == NavPathType.TerrainGrass) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugGreen;
                    } else if (data.navPathType == NavPathType.Unwalkable) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugRed;
                    } else if (data.isQueuedForReAssess) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugGrey;
                    }
                     else {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugWhite;
                    }
                }

            }

        }


        if (drawDebugOneWay) {
            Dictionary<GridPos, NavData>.Enumerator triangleItr = navDataCache.GetEnumerator();
            while(triangleItr.MoveNext())
            {
                NavData data = triangleItr.Current.Value;
                if (data.isFixedOneWay) {
                   // The arrow runs from 1.2 above the node down to 1.0 above it, reaching 0.75
                   // units out in the fixed one-way direction. No duration is passed, so it lasts
                   // a single frame.
                   Vector3 directionIndicator = GridPos.VectorForBlockDir(data.specifiedOneWayDirection) * 0.75f;
                   Vector3 arrowStart = data.transform.position + new Vector3(0f,1f,0f);
                    
                    Debug.DrawLine(arrowStart + new Vector3(0f,0.2f,0f), arrowStart + directionIndicator, Color.green);
                }
            }

        }
     }
    /// <summary>
    /// Destroys every cached node's GameObject before clearing the cache. Then it drops access
    /// points and the list of scratch-data nodes, which would otherwise refer to destroyed nodes.
    /// </summary>
    public void ClearAll() {
		foreach (KeyValuePair<GridPos, NavData> datum in navDataCache) {
			Destroy(datum.Value.gameObject);
		}
        accessPoints.Clear();
		navDataCache.Clear();
        modifiedNavPositions.Clear();
    }
    #endregion

    #region Node Data Getters
    /// <summary>
    /// Rounds x and z, and y divided by blockHeight, to the nearest grid cell. Mathf.RoundToInt
    /// sends halves to the even integer, so 2.5 becomes 2 and 3.5 becomes 4. An exact hit is
    /// returned at once. Otherwise it scans the column upward and returns the lowest node at or
    /// above the rounded height.
    /// </summary>
    public NavData GetDataNearby(Vector3 vector) {
        GridPos pos = new GridPos(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y / GridPos.blockHeight), Mathf.RoundToInt(vector.z));
        NavData data = GetData(pos);
        if (null != data) {
            return data;
        }
        TerrainColumn terrain = bm.GetTerrain(pos);

        if (terrain != null) {
            //check from the bottom up
            int minY = Mathf.Max(terrain.globalMinBlockY, pos.y );
            // Without a block column the scan runs up to BlockManager.maxY, excluding that value.
            // With a column it runs to column.blockMaxY, including it.
            int maxY = BlockManager.maxY;
            BlockColumn column = BlockManager.Instance.GetBlockColumn(pos.x, pos.z);
            if (column != null) {
                maxY = column.blockMaxY + 1; // add 1 to max Y, b/c iteration is max-1
            }
            for (int i = minY; i < maxY; i++) {
                GridPos searchPos = new GridPos(pos.x, i, pos.z);
                NavData newData = GetData(searchPos);
                if (null != newData) {
                    return newData;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Exact lookup only. Unlike the Vector3 overload, it does no column scan.
    /// </summary>
    public NavData GetDataNearby(GridPos position) {
        return GetData(position);
    }

    /// <summary>
    /// Both failure paths log an error and return null. That covers a string PositionData cannot
    /// parse and a position that has no node.
    /// </summary>
    public static NavData GetNodeFromString(string s) {
        GridPos pos;
        if (PositionData.ReadPosition(s, out pos)) {
            NavData node = Instance.GetData(pos);
            if ( null == node) {
                Debug.LogError("Couldn't find node at position " + pos);
            }
            return node;
        }
        Debug.LogError("Couldn't read grid pos from string " + s);
        return null;

    }

    /// <summary>
    /// Returns null for any position without a cached node.
    /// </summary>
    public NavData GetData(GridPos position) {
        NavData d;
		if (navDataCache.TryGetValue(position, out d)) {
			return d;
		}
        return null;
    }

    /// <summary>
    /// Returns whichever point the set enumerates first. When several share a position, the choice
    /// among them is not defined.
    /// </summary>
    public AccessPoint GetAccessPoint(GridPos position) {
        HashSet<AccessPoint> point =  accessPoints.GetList(position);
        if (point != null) {
            foreach (AccessPoint item in point) {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// The key is the point's worldPosition at the time it is added. RemoveAccessPoint looks it up
    /// by the current worldPosition, so a point must be removed before that position changes.
    /// </summary>
    public void AddAccessPoint(AccessPoint a) {
        accessPoints.Add(a.worldPosition, a);
    }
    public void RemoveAccessPoint(AccessPoint a) {
        accessPoints.Remove(a.worldPosition, a);
    }
    #endregion

    /** Removes the given node (if it exists). No guarantees about path integrity 
        If the given node or any of its subnodes is occupied, it is queued for reassessment instead.

        Explicitly not considered when removing a node
        - Adjacency to one way paths
        - Adjacency to any other non-standard terrain (water, etc) 
    **/
    public void TryClearParentNode(GridPos p) {
        // A node that is occupied, checked recursively through its sub-nodes, stays in the cache
        // and is queued for reassessment instead.
        NavData d = GetData(p);
        if (null == d) {
            return;
        }

        if ( d.IsOccupiedRecursive() ) {
            d.QueueForReAssess();
            return;
        }
        ClearNavData(d);
    }

    /// <summary>
    /// Dependent data is stripped from the node, each sub-node and the alt node before the node is
    /// removed from the cache.
    /// </summary>
    public void ClearNavData(NavData dataToRemove) {
        dataToRemove.RemoveDependentData();
        if (dataToRemove.subNodes != null) {
                for (int i = 0; i < dataToRemove.subNodes.Length; i++)
                {
                    dataToRemove.subNodes[i].RemoveDependentData();
                }
            }
        if (null != dataToRemove.altNode) {
            dataToRemove.altNode.RemoveDependentData();
        }
        // The node leaves the cache before its delegates fire, so a listener that calls GetData at
        // this position gets null.
        navDataCache.Remove(dataToRemove.position);
        if (dataToRemove.nodeDestroyDelegate != null) {
            dataToRemove.nodeDestroyDelegate();
        }
        if (dataToRemove.nodeChangeDelegate != null) {
            dataToRemove.nodeChangeDelegate();
        }
        // Unity destroys the GameObject at the end of the frame, so the NavData reference stays
        // usable by callers until then.
        Destroy(dataToRemove.gameObject);
    }

    /// <summary>
	/// Scans all nodes so path finding can start
    /// used only to rebuild on entire map at once (to spawn some terrain in offscreen in testing)
	/// </summary>
	public void ScanAll() {
        // Four passes in order. First, non-temporary terrain scans its local nodes. Second, blocks
        // whose path structure still has no cached node get one. Third, all nodes link to their
        // neighbors. Fourth, building access points are relinked and registered.
        foreach (KeyValuePair<Coord, TerrainContainer> t in TerrainManager.Instance.terrainDictionary) {
            if (t.Value.isTemporary) {
                continue;
            }
            t.Value.ScanLocalNavData();
        }
        
        foreach (KeyValuePair<GridPos, Block> pos in BlockManager.Instance.blocks) {
            Block b = pos.Value;
            // This catches path blocks the terrain scan did not give a node, and logs each one as
            // a warning.
            if (null != b.pathStructure && null == b.pathStructure.cachedNavNode) {
                Debug.LogWarning("Needed specific nav data at " + b.Position + " for path " + b.pathStructure);
                Instance.UpdateLocalNavDataAtPosition(b.Position);
            }
        }

        // Neighbor matching runs only after every node exists, so links to nodes created later in
        // the scan are not missed.
        foreach (KeyValuePair<GridPos, NavData> d in navDataCache) {
            d.Value.CalcMatchingNeighbors();
        }
        foreach ( KeyValuePair<BuildingType, HashSet<Building>> typeList in BuildingManager.Instance.buildings.dictionary) {
            foreach (Building building in typeList.Value) {
                if (null != building.accessPoints) {
                    foreach (AccessPoint accessPoint in building.accessPoints) {
                        accessPoint.RecalcNavLink();
                         // Each access point is relinked to the fresh nodes before it goes into
                         // the accessPoints lookup.
                         AddAccessPoint(accessPoint);
                    }
                }
            }
        }


	}

    //replaces only the calculation of the navData itself
    //position should work if the terrain is added
    public void UpdateLocalNavDataAtPosition(GridPos p) {
        // When the position qualifies, the node is made if it is missing. Then its block
        // attributes, its sub-node state and its sub-node attributes are recalculated in that
        // order, each step building on the one before.
        if (ShouldHaveNavData(p)) {
            NavData node = GetData(p);
            if (null == node) {
                node = CreateNavDataForPosition(p); 
            }
            node.CalcLocalBlockAttributes();
            node.CheckSubNodeState();
            node.CalcLocalSubNodeAttributes();
        } else {
            // The node may survive this call if it is occupied, since TryClearParentNode then only
            // queues it for reassessment.
            TryClearParentNode(p);
        }

        // Block structures cache the node at their position. GetData runs again after the update,
        // so they get null if the node was removed, or the kept node if it was only queued.
        Block block = BlockManager.Instance.GetBlock(p);
        if (null != block) {
            if (null != block.pathStructure) {
                block.pathStructure.cachedNavNode = GetData(p);
            }
            if (null != block.overlayStructure) {
                block.overlayStructure.cachedNavNode = GetData(p);
            }
        }

    }

    /// <summary>
    /// A position needs both a terrain column and a non-zero summary path type to have a node.
    /// </summary>
    private bool ShouldHaveNavData(GridPos p) {
        if (BlockManager.Instance.GetTerrain(p) == null ) {
            return false;
        }
        if (0 == Block.GetSummaryNavPathType(p)) {
            return false;
        }

        return true;
    }

    //Do this once on creation
    private NavData CreateNavDataForPosition(GridPos pos) {
        // Only called after GetData returned null, so the indexer assignment adds a new entry. The
        // GameObject is placed at the terrain-average point of the cell.
        NavData data = new GameObject(){
            transform = { position = BlockManager.CreateVectorForPos(pos, OffsetType.TerrainAverage)}
        }.AddComponent<NavData>();
        data.position = pos;
        navDataCache[pos] = data;
        return data;
    }

    /// <summary>
	/// Determines whether the position is in bounds
	/// </summary>
	private bool InBounds(GridPos p)
	{
        return BlockManager.Instance.InBounds(p);
	}

    /// <summary>
    /// Passing a null agent marks the node free and calls OnBecameUnoccupied, even if it was
    /// already free. A null node is ignored.
    /// </summary>
    public void SetOccupied(NavData data, ItemConveyor occupyingAgent) {
        if (null != data) {
            data.occupyingAgent = occupyingAgent;
            data.isOccupied = (null != occupyingAgent);
            if (!data.isOccupied) {
                data.OnBecameUnoccupied();
            }
        }
    }


   /// <summary>
   /// Basic test to see how many steps it takes to reach a certain condition
   /// Used for things like simple radius source/destination checks
   /// </summary>
   /// <param name="startNode">Start node.</param>
   /// <param name="searchCondition">Search condition.</param>
   public int MinStepsToMatchingNode(NavData startNode, NavSearchCondition searchCondition) {
        // Breadth-first search where every step costs 1. It returns the step count to the first
        // node that meets the requirement, or -1 if none is found. It does not check movement
        // direction. For example, if a neighbor of the start matches, the result is 1.
        openQueue.Clear();
        ClearAllTempSearchData();
        reusableNavResultSet.Clear();
        if (null == startNode) {
            Debug.LogError("no start node:" + searchCondition);
            return -1;
        }

        // Walkability is tested before the requirement, so an unwalkable start returns -1 even if
        // it would match.
        if ( !searchCondition.WalkabilityResult(startNode)  ) {
            return -1;
        }
        if (searchCondition.MeetsRequirement(startNode)) {
            return 0;
        }
        NavData currentNode = null;

        openQueue.Enqueue(startNode);

        do {
            currentNode = openQueue.Dequeue();
            currentNode.isInOpenList = false;
            for (var i = 0; i < 4; i++) {
                NavData testNode = currentNode.navNeighbors[i];
                if (null == testNode){ continue; }
                if (testNode.excludeFromSearch){ continue;}
                // A positive costFromStart marks a node already queued. The node count is the cost
                // because every edge costs 1.
                if (testNode.costFromStart > 0){ continue; }
                //check here to see if it is ok according to node requirements

                int edgeCost = 1;
                int pathCost = currentNode.costFromStart + edgeCost;

                // A maxPathCost of zero means no cap. With a cap of 3, a node first reached at 4
                // steps is excluded for the rest of this search.
                if (searchCondition.maxPathCost > 0 && pathCost > searchCondition.maxPathCost) {
                    testNode.excludeFromSearch = true;
                    testNode.FlagForTempData();
                    continue;
                }


                // Targets are tested before walkability, so a matching node counts even if nothing
                // could step past it.
                if (searchCondition.MeetsRequirement(testNode)) {
                    return pathCost;
                }

                if (! searchCondition.WalkabilityResult(testNode)) {
                    testNode.excludeFromSearch = true;
                    testNode.FlagForTempData();
                    continue;
                }
                
                testNode.costFromStart = pathCost;

                openQueue.Enqueue(testNode);
                testNode.isInOpenList = true;
                testNode.FlagForTempData();
                
            }
        }
        while (openQueue.Count > 0);

        return -1;
   }

   /// <summary>
   /// Breadth-first flood from startNode. It collects every reached neighbor that meets the
   /// requirement into the shared result set, and expands only walkable nodes within maxPathCost.
   /// The start node itself is not tested against the requirement before the loop.
   /// </summary>
   public HashSet<NavData> NavListWithCondition(NavData startNode, NavSearchCondition searchCondition) {
        // With no radius, distance, squared radius or cost limit set, only the condition's
        // walkability bounds the flood, so this warns.
        if (searchCondition.maxBlockRadius == 0 && searchCondition.maxPathCost == 0 && searchCondition.maxBlockDistance == 0 && searchCondition.maxSqrRadius == 0  ) {
            Debug.LogWarning("Calling for nav group without max radius, distance, or cost!");
        }
        openQueue.Clear();
        ClearAllTempSearchData();
        reusableNavResultSet.Clear();
        bool startTargetFlag = false;
        if (null == startNode) {
            Debug.LogError("no start node:" + searchCondition);
            return reusableNavResultSet;
        }

        if ( !searchCondition.WalkabilityResult(startNode)  ) {
            return reusableNavResultSet;
        }
        NavData currentNode = null;

        openQueue.Enqueue(startNode);

        do {
            currentNode = openQueue.Dequeue();
            currentNode.isInOpenList = false;
            for (var i = 0; i < 4; i++) {
                NavData testNode = currentNode.navNeighbors[i];
                if (null == testNode){ continue; }
                if (testNode.excludeFromSearch){ continue; }
                // The neighbor index doubles as the MoveDir value, so slot i is the direction used
                // for both the exit and entry checks.
                if (searchCondition.testWalkabilityDirection) {
                    MoveDir testDir = (MoveDir)i;
                    if (!searchCondition.IsNavigableDirectionOut(currentNode, testDir)){
                        continue;
                    }
                    if (!searchCondition.IsNavigableDirectionIn(testNode, testDir)){
                        continue;
                    }
                }

                int edgeCost = 1;
                int pathCost = currentNode.costFromStart + edgeCost;

                // startTargetFlag ends up true only for a walkable node within the cost cap. It
                // decides both collection and expansion.
                startTargetFlag = searchCondition.WalkabilityResult(testNode);

                if (startTargetFlag && searchCondition.maxPathCost > 0 && pathCost > searchCondition.maxPathCost) {
                    startTargetFlag = false;
                }

                // costFromStart equal to 0 keeps a node from being collected twice. With
                // ignoreWalkabilityOnMatchingTargets, a matching node 17 steps away under the
                // house-neighbor cap of 16 is still collected, then excluded below.
                if (startTargetFlag || searchCondition.ignoreWalkabilityOnMatchingTargets ) {
                    if (testNode.costFromStart == 0 && searchCondition.MeetsRequirement(testNode)) {
                        reusableNavResultSet.Add(testNode);
                    }
                }

                // Nodes that fail walkability or the cap are excluded for the rest of the search,
                // so later paths do not test them again.
                if (! startTargetFlag) {
                    testNode.excludeFromSearch = true;
                    testNode.FlagForTempData();
                    continue;
                }

                if (testNode.costFromStart == 0) {
                    testNode.costFromStart = pathCost;
                    
                    openQueue.Enqueue(testNode);
                    testNode.isInOpenList = true;
                    testNode.FlagForTempData();
                } else if ( searchCondition.maxPathCost != 0 && pathCost < testNode.costFromStart) {
                    testNode.costFromStart = pathCost;
                    if (!testNode.isInOpenList){
                        openQueue.Enqueue(testNode);
                        testNode.isInOpenList = true;
                        testNode.FlagForTempData();
                    }
                }
            }
        }
        while (openQueue.Count > 0);

        return reusableNavResultSet;
    }

    /// <summary>
    /// Entries that compare equal to null, which includes destroyed Unity objects, are skipped.
    /// openQueue is not cleared here.
    /// </summary>
    public void ClearAllTempSearchData() {
        foreach (NavData navData in modifiedNavPositions) {
            if (null != navData) {
                navData.ClearTempSearchData();
            }
        }
        openList.Clear();
        modifiedNavPositions.Clear();
    }

        /// <summary>
        /// Despite the name, this does no cost ranking. It takes openList from the front and
        /// appends at the back, so nodes are visited in breadth-first order. costFromStart is set
        /// to 1 only as a visited mark.
        /// </summary>
        public NavData ClosestNodeMatchingCondition(NavData startNode, NavSearchCondition searchCondition){
        
        ClearAllTempSearchData();

        openList.Add(startNode);

        
        NavData currentNode = null;
        bool debugDrawFlag = false;
        safetyCount = 0;

        do {

            // safetyCount counts the nodes this search expands; past maxPathSearch it gives up.
            safetyCount++;
            if (safetyCount > maxPathSearch) {
                Debug.LogWarning("Exceeded safety count");
                return null;
            }

            currentNode = openList[0];
            openList.Remove(currentNode);
            currentNode.isInOpenList = false;

            if (debugDrawFlag == true) {
                Debug.DrawLine(currentNode.transform.position, currentNode.transform.position + Vector3.up * 5f, Color.cyan, 5);
            }

            // The start node itself can be the answer.
            if ( searchCondition.MeetsRequirement(currentNode) ) {
                return currentNode;
            }
            for (var i = 0; i < 4; i++) {
                NavData testNode = currentNode.navNeighbors[i];
                if (null == testNode){ continue; }

                // A matching neighbor is returned before the direction, distance and walkability
                // tests, so it does not need to be enterable.
                if ( searchCondition.MeetsRequirement(testNode) ) {
                    return testNode;
                }

                if (!searchCondition.IsNavigableDirectionOut(currentNode, (MoveDir)i) || !searchCondition.IsNavigableDirectionIn(testNode, (MoveDir)i)) {
                    continue;
                }
                // Nodes past maxBlockDistance from the start are excluded so they are not measured
                // again from other neighbors. Zero disables this check.
                if (searchCondition.maxBlockDistance > 0 && testNode.position.BlockDistance(startNode.position) > searchCondition.maxBlockDistance) {
                    testNode.excludeFromSearch = true;
                    testNode.FlagForTempData();
                    continue;
                }


                // Unwalkable nodes are not excluded here, so they are tested again each time
                // another neighbor reaches them.
                if (! searchCondition.WalkabilityResult(testNode) ){
                    continue;
                }

                if (testNode.costFromStart > 0) {continue;} // already in system

                if (debugDrawFlag ) {
                    DebugDrawPartialConnection(currentNode.DebugVector(), testNode.DebugVector(), Color.magenta, 0.8f);
                }
                
                testNode.costFromStart = 1;
                testNode.isInOpenList = true;
                testNode.FlagForTempData();
                openList.Add(testNode);
            }
        }
        while (openList.Count > 0);

        return null;
   }



   /// <summary>
   /// Draws a line covering only the given fraction of the way from start to end, kept for 2
   /// seconds, so arrows show direction.
   /// </summary>
   public void DebugDrawPartialConnection(Vector3 start, Vector3 end, Color color, float progress){
       Debug.DrawLine(start, Vector3.Lerp(start, end, progress), color, 2);
   }

	/// <summary>
	/// Path from the start node to the first node meeting the search condition. Returns null if there's no path.
	/// </summary>
	/// <param name="startNode">Start node.</param>
	/// <param name="searchCondition">Search condition.</param>
    /// <param name="agent">Agent that will walk the path, may be null.</param>
	public List<NavData> NavPathWithCondition(NavData startNode, NavSearchCondition searchCondition, ItemAgent agent) {
        // Scratch data is reset first, so leftover costs from an earlier search cannot look like
        // visited nodes.
        ClearAllTempSearchData();

        if (logAgentNavigation) {
            Debug.Log("Seeking path from " + startNode + " with condition " + searchCondition);
        }


        if (null == startNode) {
            Debug.LogError("no start node:" + agent + " " + searchCondition);
            return null;
        }
        

        NavData targNode = searchCondition.targetNode;

        if (startNode == targNode) {
            Debug.LogError("start node is end node!");
            return null;
        }

        // Nodes the agent has already found blocked are excluded up front. This runs before the
        // target is cleared below, so the destination stays searchable even if it was among them.
        if (null != agent) {
            foreach (NavData blockedNav in agent.encounteredObstructions) {
                blockedNav.excludeFromSearch = true;
                blockedNav.FlagForTempData();
            }
        }
        
        if (null != targNode) {
            targNode.excludeFromSearch = false;//always make sure the destination is pathable
        }
        

        // A start that already matches returns a one-node path holding just the start.
        if ( searchCondition.MeetsRequirement(startNode) ) {
            if (!DebugCommands.isCapturingTrailer) {
                Debug.LogWarning("Search hit on start node! probably ok");
            }
            List<NavData> simplePath = new List<NavData>();
            simplePath.Add(startNode);
            return simplePath;
        }

        // Always false here, so LowestScoreNode scans openList from the back and ties go to the
        // most recently added node.
        bool searchFromStart = false;
        if (startNode.isBuildingObstructed) { 
            //NOTE: we should actually have a target for every node that has a building on it, but there may be edge cases
            //   where we should have it but dont yet. If this status is ever wrong, this is likely the issue.
            Building bld = startNode.GetBuilding();
            if (null != bld) {
                // This replaces the condition's overrideIsWalkablePositions with the positions the
                // building covers, based on its type, this position and its facing. The change
                // stays on the condition object after the call.
                searchCondition.overrideIsWalkablePositions = Building.OccupyingPositions(bld.type, startNode.position, bld.facingDir);
            }
        }

        bool matchFound = false;

        NavData currentNode = null;

        openList.Add(startNode);
        safetyCount = 0;

        do {
            safetyCount++;
            // safetyCount counts the nodes this search expands. Once it reaches maxPathSearch, the
            // search stops and returns null with no log.
            if ( safetyCount >= maxPathSearch ) {
              //To help when there is an infinite loop!
              return null;
            }
            
            // Picks the open node with the lowest costFromStart plus costToGoal, where costToGoal
            // is the GuessCostToTarget estimate stored when the node was first reached.
            currentNode = LowestScoreNode(openList, searchFromStart);

            if ( null == currentNode) {
                Debug.LogError("Null node to eval in NavPathWithCondition!");
                matchFound = false;
                break;
            }
            openList.Remove(currentNode);
            currentNode.isInOpenList = false;

			if ( searchCondition.MeetsRequirement(currentNode) ) {
                matchFound = true;
                break;
            }
            for (var dirIdx = 0; dirIdx < 4; dirIdx++) {
                if (detailedDebug) Debug.Log("Checking dir " + dirIdx + " from " + currentNode);
                NavData testNode = null;
                // Agents using sub-paths first try the sub-node neighbor in this direction. If
                // there is none and the agent stands on a full node, they step into the current
                // node's own sub-node for that direction. Otherwise they fall back to the ordinary
                // neighbor.
                if (null != agent && agent.useSubPaths) {
                    testNode = currentNode.subNodeNeighbors[dirIdx];
                    if (null == testNode && null != agent.occupiedNode && ! agent.occupiedNode.isSubNode && null != currentNode.subNodes) {
                        testNode = currentNode.subNodes[dirIdx];
                    }
                }
                if (null == testNode) {
                    testNode = currentNode.navNeighbors[dirIdx];
                }
                
                if (null == testNode) {
                    if (detailedDebug) Debug.Log(" no node found");
                    continue; 
                } 
                
                if (testNode.excludeFromSearch){
                    continue;
                }


				// A matching neighbor ends the search at once, without the direction, occupancy or
				// walkability checks below. currentNode becomes the match so the path rebuild
				// starts from it.
				if ( searchCondition.MeetsRequirement(testNode) ) {
                    testNode.searchParent = currentNode;
                    testNode.FlagForTempData();
                    currentNode = testNode;

                    matchFound = true;
                    DebugDrawPartialConnection(currentNode.DebugVector(), testNode.position.WorldVector, Color.green, 0.75f);
                    break;
                }

                MoveDir nextDir = (MoveDir)dirIdx;
                if ( ! searchCondition.IsNavigableDirectionOut(currentNode, nextDir) ){
                    if (drawNavTestLines) {
                        Debug.DrawLine(currentNode.DebugVector(), testNode.DebugVector(), Color.blue, 5);
                    }
                    continue;
                }

                if (! searchCondition.IsNavigableDirectionIn(testNode, nextDir) ){
                    if (drawNavTestLines) {
                        DebugDrawPartialConnection(currentNode.DebugVector(), testNode.DebugVector(), Color.gray, 0.8f);
                    }
                    continue;
                }

                if (detailedDebug) Debug.Log("--Testing potential next " + testNode + " in dir " + dirIdx + " " + testNode.navPathType);

                // An occupied node other than the target is skipped outright when excludeOccupied
                // is set. Otherwise it is skipped only when its occupant is idle, so nodes held by
                // moving occupants stay passable.
                if (testNode.isOccupied && testNode != searchCondition.targetNode) {
                    if (searchCondition.excludeOccupied) {
                        continue;
                    }
                    if ( testNode.occupyingAgent.moveState == MoveState.Idle && testNode != searchCondition.targetNode ) {
                        continue;
                    }
                }


                if (searchCondition.WalkabilityResult(testNode)) {
                    if (detailedDebug) Debug.Log("   is valid, calc cost and continue evaluating");
                    if (testNode.excludeFromSearch == false) {

                        // Step cost comes from the node for this agent and direction. The agent
                        // may be null.
                        int moveCost = testNode.MovementCost(agent, dirIdx);
                        int pathCost = currentNode.costFromStart + moveCost;

                        // A costFromStart of 0 means first reach, so the node gets its cost,
                        // heuristic and parent. A later cheaper route replaces cost and parent and
                        // puts the node back in the open list.
                        if (testNode.costFromStart == 0) {
                            testNode.costFromStart = pathCost;
                            testNode.costToGoal = testNode.GuessCostToTarget(targNode, startNode, agent);
                            testNode.searchParent = currentNode;
                            if (useDebugText){testNode.UpdateDebugText();}
                            openList.Add(testNode);
                            testNode.isInOpenList = true;
                            testNode.FlagForTempData();
                            if (drawNavTestLines) {
                                DebugDrawPartialConnection(currentNode.transform.position + new Vector3(0,0.5f,0), testNode.transform.position + new Vector3(0,0.6f,0), Color.yellow, 0.8f); 
                            }
                        } else if (pathCost < testNode.costFromStart) {
                            testNode.costFromStart = pathCost;
                            testNode.searchParent = currentNode;
                            if (useDebugText){testNode.UpdateDebugText();}
                            if (!testNode.isInOpenList){
                                openList.Add(testNode);
                                testNode.isInOpenList = true;
                                testNode.FlagForTempData();
                            }
                            if (drawNavTestLines) {
                                DebugDrawPartialConnection(currentNode.transform.position + new Vector3(0,0.5f,0), testNode.transform.position + new Vector3(0,0.6f,0), Color.cyan, 0.8f); 
                            }
                        }
                        

                        
                    }
                } else {
                    DebugDrawPartialConnection(currentNode.DebugVector(), testNode.position.WorldVector, Color.magenta, 0.75f); 
                    // Unwalkable nodes are excluded for the rest of this search.
                    testNode.excludeFromSearch = true;
                    testNode.FlagForTempData();
                    if (detailedDebug) {
                        Debug.Log("   is NOT valid:");
                        Debug.Log("     potentially walkable:" + testNode.IsPotentiallyWalkable(agent.type));

                    }
                    continue;
                }
            }
        } while ( openList.Count > 0 && ! matchFound);
        if (! matchFound){
            return null;
        }
        if (currentNode == null) {
            Debug.LogError("FINAL MATCHING NODE WAS NULL");
            return null;
        }
        // The path is rebuilt from the match back to startNode through searchParent, inserting
        // each node at the front. For start S, then A, then goal B, the list grows [B], [A,B],
        // [S,A,B], and the loop stops on reaching S, so the start is included.
        List<NavData> path = new List<NavData>();
        path.Insert(0, currentNode);

        if (null == currentNode.searchParent) {
            Debug.LogError("FINAL TARGET NODE DID NOT HAVE A SEARCH PARENT! PROBABLY SOURCE OF NULL PATH NODES");
        }

        do {
            // If a parent is missing, the null is inserted once with a log, and the next pass
            // breaks out of the loop.
            if (null == currentNode) { break; }
            currentNode = currentNode.searchParent;
            if (null == currentNode) {
                Debug.LogError("INSERTING NULL NODE INTO PATH. cur length " + path.Count );
                Debug.Log("    was seeking from " + startNode + " via " + searchCondition );
                Debug.Log("    prev node, missing search parent: " + path[path.Count - 1]);
            }
            path.Insert(0, currentNode);
        }
        while (currentNode != startNode);

		return path;
    }

    /// <summary>
    /// Given a path of nodes, see how many get to a target node of a certain resource type
    /// </summary>
    /// <returns>The resource node in path.</returns>
    /// <param name="path">Path.</param>
    /// <param name="seekItemType">Seek item type.</param>
    public static NavData TargetResourceNodeInPath(List<NavData> path, ItemType seekItemType) {
        // Walks backward from the last node and returns the earliest node of the trailing run
        // whose resourceItem matches seekItemType. For example, with [a,b,c,d] where c and d match
        // and b does not, it returns c. If d does not match, it returns null.
        NavData result = null;
        if (path == null || path.Count == 0) {
            return null;
        }
        for (int i = path.Count - 1; i >= 0; i--) {
            NavData nData = path[i];
            if (nData.resourceItem == ItemType.None || !Item.MatchesFilterCache(nData.resourceItem, seekItemType)) {
                return result;
            }
            result = nData;
        }
        // Reached only when every node matched, and then it returns the last node of the path.
        if (path.Count > 0) {
            return path[path.Count - 1];
        }
        return null;
    }

    /// <summary>
    /// Strict less-than keeps the first minimum found. With scores [5,3,3], the forward scan
    /// returns index 1 and the backward scan returns index 2. An empty list returns null.
    /// </summary>
    private NavData LowestScoreNode(List<NavData> testList, bool searchFromStart) {
        int score = int.MaxValue;
        NavData result = null;
        if (searchFromStart) {
            for (int i = 0; i < testList.Count; i++) {
                NavData eval = testList[i];
                int estimatedCost = eval.costFromStart + eval.costToGoal;
                if (estimatedCost < score) {
                    score = estimatedCost;
                    result = eval;
                }
            }
        } else {
            for (int i = testList.Count - 1; i >= 0; i--) {
                NavData eval = testList[i];
                int estimatedCost = eval.costFromStart + eval.costToGoal;
                if (estimatedCost < score) {
                    score = estimatedCost;
                    result = eval;
                }
            }
        }
        
        return result;
    }

    

    /// <summary>
    /// Builds a fresh condition on each call, so it does not touch the shared conditions. agent and
    /// startNode are used before any null check, so both must be non-null.
    /// </summary>
    public NavData ClosestIdleNode(ItemAgent agent, NavData startNode) {
        NavSearchCondition searchCondition = new NavSearchCondition();
        searchCondition.idleSpaceFlag = true;
        searchCondition.agentWalkabilityFilter = agent.type;
        searchCondition.origin = startNode.position; //So pathing can avoid walls

        // A start that is already a safe idle spot is returned without any search.
        if ( startNode.IsSafeIdleNode()  ) {
            return startNode;
        }

        List<NavData> path = NavManager.Instance.NavPathWithCondition(startNode, searchCondition, agent);
        // The idle node is the last node of the found path.
        if (null != path && path.Count > 0) {
            return path[path.Count - 1];
        }

        return null;
    }





    /// <summary>
    /// Returns "Empty" for null. Otherwise it writes the count and then each position followed by a
    /// comma, so two nodes give "Count:2;" followed by both positions, each with a trailing comma.
    /// </summary>
    public static string PrintedNavList(List<NavData> list) {
        if (null == list) { return "Empty";}
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("Count:" + list.Count + ";");
        foreach (NavData nd in list) {
            sb.Append(nd.position.ToString());
            sb.Append(",");
        }
        return sb.ToString();
    }

}
