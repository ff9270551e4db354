using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single scene-wide registry of placed buildings, structures and item sources. Awake stores this
/// object as Instance, so only one should exist.
/// </summary>
public class BuildingManager : MonoBehaviour
{
	private static BuildingManager instance;
	public DictionarySet<BuildingType, Building> buildings;
	public DictionarySet<StructureType, Structure> structures;
	public HashSet<LogicStructure> logicStructures;
	bool isRunningExternalActivationChecks = false;

	public List<ItemSource> animatingItemSources;
	public List<ItemSource> growingItemSources;

	/// <summary>
	/// Set when houses change so the network can be rebuilt later in one pass.
	/// CalcHouseNetworkMetadata clears it.
	/// </summary>
	public static bool isHouseNetworkMetadataStale = false; // used when the houses used to calc pop/happiness change so we can defer calculation

    public static BuildingManager Instance
    {
        get { return instance; }
    }

	void Awake()
	{
		Debug.Log("Building Manager Awake");
		instance = this;
		buildings = new DictionarySet<BuildingType, Building>(new BuildingEqualityComparer());
		structures = new DictionarySet<StructureType, Structure>(new StructureEqualityComparer());
		logicStructures = new HashSet<LogicStructure>();
		animatingItemSources = new List<ItemSource>(20);
		growingItemSources = new List<ItemSource>(50);
	}

	public void InitializeBuildings()
	{
		foreach (BuildingType type in Data.Instance.buildingTypes)
			buildings.InitializeList(type);
	}

    void Update()
    {
		if (TimeManager.isPaused)
			return;
		
		// run animations for fake collected items
		for (int a = 0; a < animatingItemSources.Count; a++)
			animatingItemSources[a].UpdateAnimation(TimeManager.deltaGameTime);
		
		// Finished animations are dropped only after the loop, so the list is never changed while
		// being indexed.
		animatingItemSources.RemoveAll(x => x.isAnimationComplete);

		// run animations for growing resources
		for (int a = 0; a < growingItemSources.Count; a++)
			growingItemSources[a].UpdateGrowth();
		growingItemSources.RemoveAll(x => x.IsGrown());
    }

	public void ClearAll()
	{
		buildings.Clear();
		// Re-creating the per-type lists right after clearing keeps GetList returning empty sets
		// instead of null for known types.
		InitializeBuildings();
		
		structures.Clear();

		animatingItemSources.Clear();
		growingItemSources.Clear();

		logicStructures.Clear();
	}

	public static HashSet<Building> Houses()
	{
		return Instance.buildings.GetList(BuildingType.Lodge);
	}

	/// <summary>
	/// Counts houses with at least testUpgradeCount upgrades. A value of 0 counts every house.
	/// </summary>
	public static int HousesAtLevel(int testUpgradeCount)
	{
		int numPassing = 0;
		foreach (Building building in Houses())
		{
			if (((House)building).numLevelUpgrades >= testUpgradeCount)
				numPassing++;
		}

		return numPassing;
	}

	/// <summary>
	/// Includes hidden (ghost) buildings recorded by the block manager, so the count can exceed the
	/// number of real building objects.
	/// </summary>
	public int NumBuildingsOfType(BuildingType type)
	{
		int ghostBuildingsOfType = 0;
		foreach (KeyValuePair<Coord, BuildingType> pair in BlockManager.Instance.hiddenBuildings)
		{
			if (pair.Value == type)
				ghostBuildingsOfType++;
		}

		HashSet<Building> realBuildings = buildings.GetList(type);
		if (realBuildings != null)
			return ghostBuildingsOfType + realBuildings.Count;
		else
			return ghostBuildingsOfType;
	}

	/// <summary>
	/// Unlike the single-type overload, this counts only real buildings and ignores hidden ones.
	/// </summary>
	public int NumBuildingsOfType(List<BuildingType> typeList)
	{
		if (typeList == null)
			return 0;

		int totalBuildings = 0;
		foreach (BuildingType type in typeList)
		{
			HashSet<Building> realBuildings = buildings.GetList(type);
			if (realBuildings != null)
				totalBuildings += realBuildings.Count;
		}
		
		return totalBuildings;
	}

	/// <summary>
	/// The building must be removed under its old key before the type changes, or the set keyed by
	/// the old type would keep a stale entry.
	/// </summary>
	public static void SwitchType(Building b, BuildingType nextType)
	{
		Instance.buildings.Remove(b.type, b);
		b.type = nextType;
		Instance.buildings.Add(nextType, b);
	}

	public void RemoveItemSource(ItemSource source)
	{
		if (source == null)
			return;
		
		animatingItemSources.Remove(source);
		growingItemSources.Remove(source);
	}

	//
	// updates functions for buildings and structures
	//

	public void AddStructure(Structure s)
	{
		structures.Add(s.type, s);
		if (s is LogicStructure)
			logicStructures.Add((LogicStructure)s);
	}

	public void AddBuilding(Building b)
	{
		 buildings.Add(b.type, b);
	}

	public void RemoveBuilding(Building b)
	{
		buildings.Remove(b.type, b);
	}

	public void RemoveStructure(Structure s)
	{
		structures.Remove(s.type, s);

		if (Structure.IsPath(s.type))
			AgentManager.RemoveTarget(s);

		if (s is LogicStructure)
			logicStructures.Remove((LogicStructure)s);
	}

	/// <summary>
	/// Auto movers are never removed from the agent manager's target list here.
	/// </summary>
	public void RemoveBehaviorTarget(BehaviorTarget b)
	{
		if (b is AutoMover)
			return;

		AgentManager.RemoveTarget(b);
	}

	/// <summary>
	/// Only structures on the y layer that matches the overlay are toggled. Any other layer value
	/// leaves everything unchanged.
	/// </summary>
	public static void TestOverlayVisbility(StructureType t, StructureOverlayLayer currentOverlayLayer, bool visibilityState)
	{
		HashSet<Structure> set = Instance.structures.GetList(t);
		if (set != null)
		{
			// structures will be assumed to be visible
			if (currentOverlayLayer == StructureOverlayLayer.Steam) 
			{
				foreach (Structure building in set)
				{
					if (building.block.Position.y == GridPos.steamLayer)
						building.gameObject.SetActive(visibilityState);
				}
			}
			else if (currentOverlayLayer == StructureOverlayLayer.Mana) 
			{
				foreach (Structure building in set)
				{
					if (building.block.Position.y == GridPos.manaLayer)
						building.gameObject.SetActive(visibilityState);
				}
			}
			else if (currentOverlayLayer == StructureOverlayLayer.Omni) 
			{
				foreach (Structure building in set)
				{
					if (building.block.Position.y == GridPos.omniLayer)
						building.gameObject.SetActive(visibilityState);
				}
			}
		}
	}

	public static void SetStructureVisbility(StructureType t, bool shouldShow)
	{
		HashSet<Structure> set = Instance.structures.GetList(t);
		if (set != null)
		{
			foreach (Structure building in set)
			{
				building.gameObject.SetActive(shouldShow);
			}
		}
	}

	//
	// behavior target finders
	//

	public NavData ClosestNaturalResource(ItemAgent agent, ItemType searchFilter, NavData startNode, int maxBlockDistance, bool requireUnobstructed)
	{
		NavSearchCondition condition = new NavSearchCondition();
		condition.seekResourceType = searchFilter;
		condition.agentHarvestFilter = agent.harvestableFilter;
		condition.excludeOccupied = requireUnobstructed;
		condition.origin = startNode.position;
		condition.maxBlockDistance = maxBlockDistance;
		
		// The last node of the returned path is the destination; an empty or null path means
		// nothing was found.
		IList<NavData> result = NavManager.Instance.NavPathWithCondition(startNode, condition, agent);
		if (result != null && result.Count > 0)
			return result[result.Count - 1];

		return null;
	}

	/// <summary>
	/// A building wins only if it is strictly closer than maxDistance, so a building exactly
	/// maxDistance away is not chosen. When natural resources are allowed, a resource found within
	/// the nearest building's distance takes priority over that building.
	/// </summary>
	public static TargetData ClosestTargetProviding(ItemType itemType, ItemAgent agent, GridPos pos, BehaviorTarget excludeTarget, bool includeResources, bool requireCurrentInventory, int maxDistance)
	{
		BehaviorTarget closestBuilding = null;
		int minBuildingDist = maxDistance;

		foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in Instance.buildings.dictionary)
		{
			foreach (Building b in pair.Value)
			{
				if (null == b || b == excludeTarget)
					continue;

				if (!b.ProvidesItem(itemType))
					continue;

				if (requireCurrentInventory && !b.inventory.HasItemWithFilter(itemType))
					continue;

				int dist = pos.BlockDistance(b.TargetPos());
				if (dist < minBuildingDist)
				{
					closestBuilding = b;
					minBuildingDist = dist;
				}
			}
		}

		// if we are harvestible and this search type is harvestible, search for a harvestible source
		if (includeResources && null != agent && agent.harvestableFilter != ItemType.Invalid && Data.Instance.naturalResourceFilters.Contains(itemType))
		{
			NavData startNode = NavManager.Instance.GetData(pos);
			if (null != startNode)
			{
				int searchMaxBlocksForResource = Item.MaxResourceSearchDistance(itemType);
				if (null != closestBuilding)
					searchMaxBlocksForResource = minBuildingDist; // if we found a building, only check up to it's width for resources

				NavData resourceNode = Instance.ClosestNaturalResource(agent, itemType, startNode, searchMaxBlocksForResource, false);
				if ( null != resourceNode )
				{
					// agent can walk here, but must dig a bit to retrieve the item
					if ( null != resourceNode.parentBlock &&  null != resourceNode.parentBlock.itemSource )
						return new TargetData(resourceNode.parentBlock.itemSource);
					// otherwise its a generic target
					else
						return new TargetData(resourceNode);
				}
			}
		}

		if (null != closestBuilding)
			return new TargetData(closestBuilding);

		return null;
	}

	public static TargetData ClosestPlantTargetNode(ItemAgent agent, ItemType seedToPlant, NavData startNode, int maxBlockDistance, bool requireUnobstructed)
	{
		StructureType searchStructure = Structure.SeedAcceptingStructure(seedToPlant);
		NavSearchCondition condition = new NavSearchCondition();
		condition.seekStructureType = searchStructure;
		condition.excludeOccupied = requireUnobstructed;
		condition.origin = startNode.position;
		condition.maxBlockDistance = maxBlockDistance;

		IList<NavData> result = NavManager.Instance.NavPathWithCondition(startNode, condition, agent);
		if (result != null && result.Count > 0)
		{
			NavData resultNode = result[result.Count - 1];
			return new TargetData(resultNode){specifiedItem = seedToPlant, structure = resultNode.GetStructure()};
		}

		return null;
	}
	
	public static TargetData ClosestTargetAccepting( ItemType itemType, NavData originNode, ItemType seekingAgentType, BehaviorTarget excludeTarget, bool allowAutoPathSuggestions )
	{
		if (null != originNode)
		{
			NavSearchConditionItemDropoff condition = new NavSearchConditionItemDropoff();
			condition.itemType = itemType;
			// Chutes are only offered for rollable items, and conveyors only when auto path
			// suggestions are allowed.
			condition.allowChutes = allowAutoPathSuggestions && Item.MatchesFilterCache(itemType, ItemType.FilterRollable);
			condition.allowConveyors = allowAutoPathSuggestions;
			condition.maxBlockDistance = Data.MaxSuggestionDistance;
			condition.excludeTarget = excludeTarget;
			condition.agentWalkabilityFilter = seekingAgentType;

			NavData resultData = NavManager.Instance.ClosestNodeMatchingCondition(originNode, condition);
			if (null != resultData)
			{
				// if the building is 'blocked', calculate an actual route path for the agent to take
				// this is necessary because some targets, like roller coasters, occupy multiple spaces and we want to find that parent target
				// otherwise we'd head towards a possibly invalid internal component leading to infinite deliver/pickup loops
				if (null != resultData.parentBlock)
				{
					Building resultBuilding = resultData.parentBlock.obstructingBuilding;
					if (null != resultBuilding)
						return new TargetData(resultBuilding);

					Structure resultStructure = resultData.GetPathStructure();
					if (null != resultStructure)
						return new TargetData(resultStructure);
				}
				return new TargetData(resultData);
			}
		}
		else
			Debug.LogError("Null origin node, can't calculate closestTargetAccepting");

		return null;
	}

	/// <summary>
	/// Adds the positions of buildings that would accept any of the cursor's transfer items, plus
	/// valid chutes when any item is rollable. It adds to the existing highlight set and never
	/// clears it.
	/// </summary>
	public static void CalcValidDropoffTargets()
	{
		// cached dictionary of hashsets
		// each hashset is an item type that will be 'seought'
		HashSet<ItemType> itemTypes = CustomCursor.Instance.transferItemTypes.hashSet;
		
		// actual result!
		// will be read by TileHighlightManager, which handles highlighting squares
		HashSet<GridPos> validDropoffs = TileHighlightManager.Instance.validDropoffTargets;
		
		// test non-conveyor buildings first
		foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in Instance.buildings.dictionary)
		{
			foreach (Building building in pair.Value)
			{
				foreach (ItemType itemType in itemTypes)
				{
					if (building.ShouldSuggestAsDropoff(itemType))
					{
						validDropoffs.Add(building.block.Position);
						// One matching item type is enough to mark the building, so the remaining
						// types are skipped.
						break;
					}
				}
			}
		}

		// test chutes / conveyors last
		bool anyRollable = false;
		foreach (ItemType itemType in itemTypes)
		{
			if (Item.MatchesFilterCache(itemType, ItemType.FilterRollable))
			{
				anyRollable = true;
				break;
			}
		}


		if (anyRollable)
		{
			// pre-test chutes only - we can skip conveyors cause they only work into non-convey storages
			HashSet<Structure> chutes = Instance.structures.GetList(StructureType.Chute);
			if (chutes != null)
			{
				foreach (Chute chute in chutes)
				{
					if (chute.IsValidDropoff())
						validDropoffs.Add(chute.block.Position);
				}
			}
		}


	}

	//
	// query functions
	//

	public Building ClosestBuilding(BuildingType type, Vector3 position)
	{
		Building closestBuilding = null;
		// Compares squared distances, which keeps the same order as true distances without a
		// square root.
		float closestSqrDistance = Mathf.Infinity;
        HashSet<Building> buildingsOfType = buildings.GetList(type);
        if (buildingsOfType != null)
        {
            foreach (Building building in buildingsOfType)
            {
                float curDistance = Vector3.SqrMagnitude(building.transform.position - position);
                if (curDistance < closestSqrDistance)
                {
                    closestSqrDistance = curDistance;
                    closestBuilding = building;
                }
            }
        }

        return closestBuilding;
	}

	public bool HasFarmInRange(GridPos p, int maxRange)
	{
		HashSet<Building> list = buildings.GetList(BuildingType.Farm);
		if (list == null)
			return false;

		foreach (Building b in list)
		{
			if (b.block.Position.BlockDistance(p) <= maxRange)
				return true;
		}
		return false;
	}

	public Farm ClosestFarm(GridPos p, int maxRange)
	{
		HashSet<Building> list = buildings.GetList(BuildingType.Farm);
		if (list == null)
			return null;

		Farm closestFarm = null;
		// The range check and closest check are combined, so this returns null when no farm lies
		// within maxRange.
		int closestDist = int.MaxValue;

		foreach (Building b in list)
		{
			int blockDist = b.block.Position.BlockDistance(p);
			if (blockDist <= maxRange && blockDist < closestDist)
			{
				closestFarm = (Farm)b;
				closestDist = blockDist;
			}
		}

		return closestFarm;
	}

	//
	// handle re-linking markets, farms, etc. after load by deferring
	//

	public void LoadConnectedFromParent(BuildingType type)
	{
	}
	
	public void AddLinkableBuildingsToMetadataQueue(ItemType resourceType, GridPos pos)
	{
		if (Item.MatchesFilterCache(resourceType, ItemType.FilterMineOutput))
			Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Mine, Data.LinkResourceRangeMine, pos);

		if (Item.MatchesFilterCache( resourceType, ItemType.FilterFarmOutput))
			Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Farm, Data.LinkResourceRangeFarm, pos);

		if (Item.MatchesFilterCache( resourceType, ItemType.FilterForesterOutput))
			Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Forester, Data.LinkResourceRangeForester, pos);
		
		if (Item.MatchesFilterCache( resourceType, ItemType.FilterEarthShrineRechargeable))
			Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.EarthShrine, Data.LinkResourceRangeEarthShrine, pos);
	}

	// radius of '0' interperted as no maximum
	public void AddLinkableBuildingsToMetadataQueue(BuildingType type, int maxRadiusInclusive, GridPos origin)
	{
		HashSet<Building> list = buildings.GetList(type);
		if (list == null)
			return;

		foreach (Building b in list)
		{
			if (maxRadiusInclusive > 0)
			{
				if (Mathf.Abs(b.block.Position.x - origin.x) > maxRadiusInclusive)
					continue;

				if (Mathf.Abs(b.block.Position.z - origin.z) > maxRadiusInclusive)
					continue;
			}

			BlockManager.Instance.TryQueueMetadata(b.block.Position);
		}
	}

	public static void CalcHouseNetworkMetadata()
	{
		// update data for lodges
		foreach (Building b in Houses())
			HouseNetwork.LoadNeighborHouses((House)b);

		isHouseNetworkMetadataStale = false;
	}
	
	/// <summary>
	/// First refreshes markets and clears their house links, then rebuilds the links from each
	/// house's side, then recomputes market production. Production must come last because it
	/// depends on the rebuilt links.
	/// </summary>
	public static void CalcAllHouseMarketLinks(bool recalcLinkedPositions)
	{
		// markets have two pieces of data we may need to get up to date:
		// first, the markets CACHED linked position - these are the spaces around the markets that we consider to be within range of the given market
		// this computation is expensive so it's set up to be batched in the background using a queue on the block manager
		// the second way to get these up to date is to check if they have become stale, and if so, updating them right there
		// if we just need this information once, we can do that here
		// since we are doing this natively in there needs to be a check that we don't do a lot of redundant calcs
		foreach (BuildingType type in Data.Instance.marketTypes)
		{
			HashSet<Building> list = Instance.buildings.GetList(type);
			if (list != null)
			{
				foreach (Building b in list)
				{
					Market m = (Market)b;

					if (recalcLinkedPositions && m.isCachedNetworkStale)
						b.CalcAllLinkedPositions();

					// Clearing every market's links before the house pass stops stale links from
					// surviving when a house falls out of range.
					m.linkedHouses.Clear();
				}
			}
		}

		// next, we look at all houses and build links going backwards
		// any market with it's link network touching a house will be considered in range
		bool linkedToHouse = false;
		foreach(House house in Instance.buildings.GetList(BuildingType.Lodge))
		{
			if (recalcLinkedPositions && house.isCachedNavFootprintStale)
				house.CalcAllLinkedPositions();
			
			house.linkedMarkets.Clear();
			foreach (BuildingType type in Data.Instance.marketTypes)
			{
				HashSet<Building> list = Instance.buildings.GetList(type);
				if (list != null)
				{
					foreach (Building b in list)
					{
						Market m = (Market)b;
						// A market links to a house when its influence network and the house's
						// navigation footprint share a position, and the link is recorded on both
						// sides.
						if (GridPos.IsSetInSet(m.cachedInfluenceNetwork, house.cachedNavFootprint))
						{
							house.linkedMarkets.Add(m);
							m.linkedHouses.Add(house);
							linkedToHouse = true;
						}
					}
				}
			}
		}

		foreach (BuildingType type in Data.Instance.marketTypes)
		{
			HashSet<Building> list = Instance.buildings.GetList(type);
			if (list != null)
			{
				foreach (Building b in list)
					((Market)b).CalcStaticProductionModifier();
			}
		}

		BlockManager.Instance.isHouseMarketRoadNetworkStale = false;

		if (linkedToHouse)
			TutorialManager.Instance.OnConnectedMarketToHouse();
	}

	// generic accessor for checking various building types
	public void AddLinkableBuildingsToMetadataQueue(BuildingType type)
	{
		HashSet<Building> list = buildings.GetList(type);
		if (list == null)
			return;

		foreach (Building b in list)
			BlockManager.Instance.TryQueueMetadata(b.block.Position);
	}

	// a given item input has been added to any connected resource that needs it
	// in this case, check to see if this allows a recipe to be fulfilled, and, switch the building active
	public void CheckForExternalRecipeActivation()
	{
		// This guard stops re-entry while the buildings are being scanned, for example when a scan
		// triggers another activation check.
		if (isRunningExternalActivationChecks)
			return;

		isRunningExternalActivationChecks = true;
		ScanAllBuildingsForState(ProductionState.SharedInputStarved);
		isRunningExternalActivationChecks = false;
	}

	// general utility function to perform a given action for every building of any type
	public static void ScanAllBuildingsForState(ProductionState testState)
	{
		foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in Instance.buildings.dictionary)
		{
			foreach (Building b in pair.Value)
				b.ScanForRecipeState(testState);
		}
	}
	
	/// <summary>
	/// Returns the displayed base whatever position is given.
	/// </summary>
	public Base NearestBaseForPosition(GridPos p)
	{
		return (Base)GameManager.Instance.baseToDisplay;
	}
	
	public static void RecalcBeltType(StructureType beltType)
	{
		HashSet<Structure> structList = Instance.structures.GetList(beltType);
		if (structList != null)
		{
			using (var en = structList.GetEnumerator())
			{
				while (en.MoveNext())
				{
					if (en.Current is ConveyorBelt)
						((ConveyorBelt)en.Current).ConfigureBeltFromType();
				}
			}
		}
	}
}
