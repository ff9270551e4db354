/*
 * Models a placed building. Creation from the cursor sets its type, applies its BuildingDef, makes
 * steam links and fixed slots, picks default recipes unless a save is loading, and registers it
 * with BuildingManager. Loading a save then runs PerformLoadFromData and later FinalizeLoad. Each
 * running recipe is a RecipeInstance whose productionState is set by TryStartRecipe:
 * CalcStartState records the first unmet need, and on success ConsumeRecipeInputs takes goods,
 * element power, piped crystals and a harvested resource unit. UpdateBuildingSimulation advances
 * producing recipes and OnCrafted delivers outputs; inventory-change events then rescan waiting
 * recipes. Link sets are rebuilt from the block position and feed per-recipe speed bonuses.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building on the map. It keeps an inventory, runs its assigned recipes on what workers bring,
/// links to nearby resources, water and other buildings, holds workers and upgrade levels, and saves
/// itself as a BuildingData.
/// </summary>
[SelectionBase]
public class Building : BehaviorTarget
{
	public BuildingType type;
	public Block block;
	public int facingDir;

	// recipes
	public List<RecipeInstance> currentlyAssignedRecipes;
	/// <summary>
	/// Distinct goods outputs of all assigned recipes, with agent recipes and non-inventory types
	/// left out. Rebuilt by CalcCombinedRecipeOutputs and cleared together with the recipes.
	/// </summary>
	public List<ItemType> combinedRecipeOutputs;
	public bool allowMultipleRecipes;
	public bool allowAutoManageRecipes;
	public bool isAutoManagingRecipes;
	/// <summary>
	/// Read and reset once by FinalizeLoad.
	/// </summary>
	public bool flagReassessAllRecipes;
	/// <summary>
	/// Read and reset once by FinalizeLoad, which then calls SelectDefaultRecipes.
	/// </summary>
	public bool selectDefaultRecipeDuringFinalize;
	/// <summary>
	/// Set to true whenever slots are rebuilt from recipes or market goods. Nothing here sets it
	/// back.
	/// </summary>
	public bool areInventorySlotsFixed;
	/// <summary>
	/// Always given input slots and always reported by ItemsAccepted, whatever recipes are
	/// assigned.
	/// </summary>
	public List<ItemType> fixedInputItems;
	/// <summary>
	/// For markets these categories become input slots, one per good.
	/// </summary>
	public List<ItemType> distributedGoodsCategories;
	/// <summary>
	/// Storage slot filter, and an extra accepted good for markets and houses. Saved only when not
	/// fixed.
	/// </summary>
	public PropertyItem<ItemType> itemFilter;
	/// <summary>
	/// Depleted on every simulation tick, except on markets. Its happiness values are saved under
	/// "hv" keys.
	/// </summary>
	public ItemConsumer itemConsumer;

	// workers, upgrades and production speed
	public int workersAssigned;
	/// <summary>
	/// While set, CalcStartState returns None, so no recipe can start.
	/// </summary>
	public bool isInactive;
	/// <summary>
	/// Level per upgrade recipe. A missing key means level 0.
	/// </summary>
	public Dictionary<RecipeType, int> upgradeList;
	/// <summary>
	/// Added to 1 to give recipe speed, with a floor of 0.1 in UpdateBuildingSimulation.
	/// </summary>
	public float productionModifierFinal;
	public float happinessBonusMultiplier;
	public int currentHappinessProvided;

	// links
	public HashSet<GridPos> linkedPositions;
	/// <summary>
	/// Their count sets the fishery bonus and the nearby-water resource amount.
	/// </summary>
	public HashSet<GridPos> linkedWaterPositions;
	/// <summary>
	/// Counts each linked item type: one per linked source, plus the water tile count.
	/// </summary>
	public ItemList linkedResources;
	public List<ItemSource> linkedItemSources;
	/// <summary>
	/// Each access point is removed from NavManager when the building leaves the game.
	/// </summary>
	public List<AccessPoint> accessPoints;

	// power and boosters, one progress value per linkable element
	public PowerConsumer powerConsumer;
	public PowerProducer powerProducer;
	public ProgressValue progressValueManaPower;
	public ProgressValue progressValueFireBooster;
	public ProgressValue progressValueWaterBooster;
	public ProgressValue progressValueEarthBooster;
	public ProgressValue progressValueAirBooster;
	public ProgressValue progressValueSteam;
	/// <summary>
	/// Keyed by element. The named fields above point to the same objects, set in
	/// CreateProgressValueForElement.
	/// </summary>
	protected Dictionary<ItemType, ProgressValue> elementProgressValues;

	public EntityAlert entityAlert;
	/// <summary>
	/// The alert state last applied. TestAlertState compares against it to skip redundant work.
	/// </summary>
	protected EntityAlertType currentAlertState;

	/// <summary>
	/// Also the maximum of every element progress value.
	/// </summary>
	public const int defaultSlotCapacity = 10;
	// the School's knowledge slot, as BackwardsCompatibility.UpdateFixedItemSlots sets it on every load
	public const int schoolKnowledgeCapacity = 200;
	/// <summary>
	/// Storage buildings get up to four slots of this size.
	/// </summary>
	public const int storageSlotCapacity = 50;
	public const int maxWorkersPerBuilding = 3;
	/// <summary>
	/// Three workers add 0.75 to the production modifier.
	/// </summary>
	public const float workerBonusPerWorker = 0.25f;

	/// <summary>
	/// Created lazily by PrefabForBuilding. It holds one inactive template per building type.
	/// </summary>
	static Dictionary<BuildingType, GameObject> blankPrefabs;

	/// <summary>
	/// Every collection is allocated here, before any creation or load path can use it.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		currentlyAssignedRecipes = new List<RecipeInstance>();
		combinedRecipeOutputs = new List<ItemType>();
		fixedInputItems = new List<ItemType>();
		distributedGoodsCategories = new List<ItemType>();
		upgradeList = new Dictionary<RecipeType, int>();
		linkedPositions = new HashSet<GridPos>();
		linkedWaterPositions = new HashSet<GridPos>();
		linkedResources = new ItemList();
		linkedItemSources = new List<ItemSource>();
		accessPoints = new List<AccessPoint>();
		// Progress values are keyed by element through ItemEqualityComparer.
		elementProgressValues = new Dictionary<ItemType, ProgressValue>(new ItemEqualityComparer());
	}

	#region Create, save and load

	// Call on (1) initial creation from the cursor, or (2) creation from save
	public void PerformCreateFromCursor(BuildingType createdType)
	{
		OnCreatedFromCursor(createdType);
	}

	protected virtual void OnCreatedFromCursor(BuildingType createdType)
	{
		// The type is set first because the def lookup, the power links and the slot layout all
		// depend on it.
		type = createdType;
		BuildingDef def = Data.GetBuildingDef(type);
		if (null != def)
			def.ConfigureBuilding(this);
		// With no def, both auto-manage flags stay false.
		allowAutoManageRecipes = null != def && def.allowAutoManageRecipes;
		isAutoManagingRecipes = null != def && def.forceAutoManageRecipes;
		CreatePowerLinks();
		// During a load the slots come from here only until LoadFromData replaces them with the
		// saved inventory.
		LoadFixedItemSlots();
		// a loaded building gets its recipes from the save instead
		if (!GameManager.isLoading)
			SelectDefaultRecipes();
		// The building is registered before its modifier is computed and before other linkable
		// buildings of its type are queued for metadata.
		BuildingManager.Instance.AddBuilding(this);
		CalcStaticProductionModifier();
		BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(type);
	}

	public virtual BuildingData GetData()
	{
		BuildingData data = new BuildingData();
		data.targetID = targetID;
		data.type = type;
		data.facingDir = facingDir;
		data.inventory = inventory.itemSlotList.itemSlots;
		data.currentlyAssignedRecipes = new List<RecipeInstanceData>();
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
			data.currentlyAssignedRecipes.Add(new RecipeInstanceData(ri));
		data.upgradeList = new List<RecipeCount>();
		foreach (KeyValuePair<RecipeType, int> kvp in upgradeList)
			data.upgradeList.Add(new RecipeCount(kvp.Key, kvp.Value));
		// Values at their default are not written. On load, a missing "inactive" means false and a
		// missing "autoManage" keeps the current flag.
		if (workersAssigned > 0)
			data.AddInt("workers", workersAssigned);
		if (isAutoManagingRecipes)
			data.AddBool("autoManage", true);
		if (isInactive)
			data.AddBool("inactive", true);
		// Fixed filters are not saved.
		if (null != itemFilter && !itemFilter.isFixed)
			data.AddItem("itemFilter", itemFilter.value);
		foreach (KeyValuePair<ItemType, ProgressValue> kvp in elementProgressValues)
		{
			if (kvp.Value.currentValue > 0f)
				data.AddFloat("pv" + (int)kvp.Key, kvp.Value.currentValue);
		}
		if (null != itemConsumer)
		{
			foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues)
				data.AddProperty("hv" + (int)kvp.Key, kvp.Value.SerializedValue());
		}
		return data;
	}

	// Call on creation from file only, after PerformCreateFromCursor
	public void PerformLoadFromData(BuildingData data)
	{
		LoadFromData(data);
	}

	protected virtual void LoadFromData(BuildingData data)
	{
		// Upgrades are restored first because the Base slot fallback below reads LevelOfUpgrade.
		upgradeList.Clear();
		if (null != data.upgradeList)
		{
			foreach (RecipeCount rc in data.upgradeList)
				upgradeList[rc.recipeType] = rc.count;
		}

		// A saved inventory takes precedence. Without one, fixed slots are rebuilt only if the
		// inventory has no slots at all.
		if (null != data.inventory && data.inventory.Count > 0)
			inventory.InitializeFromSlots(data.inventory);
		else if (inventory.itemSlotList.itemSlots.Count == 0)
			LoadFixedItemSlots();

		// Clears any recipes already present. They are refunded only if they were producing and
		// the game is not clearing.
		DestroyAllActiveRecipes();
		if (null != data.currentlyAssignedRecipes && data.currentlyAssignedRecipes.Count > 0)
		{
			foreach (RecipeInstanceData rid in data.currentlyAssignedRecipes)
			{
				RecipeInstance ri = rid.ToScriptableObject();
				// Saved instances that fail to convert are dropped.
				if (null != ri)
					currentlyAssignedRecipes.Add(ri);
			}
		}
		else if (null != data.recipeInstance || null != data.legacyActiveRecipe)
		{
			// For the older single-recipe format, a legacy load is tried first; if it fails, the
			// invalid recipe is replaced.
			if (!BackwardsCompatibility.TryLoadLegacyRecipes(data, this))
				BackwardsCompatibility.TryReplaceInvalidRecipe(this);
		}
		// Outputs are recomputed once the recipe list is final.
		CalcCombinedRecipeOutputs();

		workersAssigned = data.IntProperty("workers");
		// A missing key keeps the value the def set during creation.
		isAutoManagingRecipes = data.HasProperty("autoManage") ? data.BoolProperty("autoManage") : isAutoManagingRecipes;
		isInactive = data.HasProperty("inactive") && data.BoolProperty("inactive");
		if (null != itemFilter && data.HasProperty("itemFilter"))
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		// Only element values this building already has are restored. Saved keys for any other
		// element are ignored.
		foreach (KeyValuePair<ItemType, ProgressValue> kvp in elementProgressValues)
		{
			string key = "pv" + (int)kvp.Key;
			if (data.HasProperty(key))
				kvp.Value.currentValue = data.FloatProperty(key);
		}
		if (null != itemConsumer)
		{
			foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues)
			{
				string key = "hv" + (int)kvp.Key;
				if (data.HasProperty(key))
					kvp.Value.LoadFromSerialized(data.GetProperty(key));
			}
		}
		CalcInventoryMetadata();
	}

	/// <summary>
	/// Runs once every building of a loaded map exists and is linked.
	/// </summary>
	public virtual void FinalizeLoad()
	{
		// Defaults are chosen here, once every building is linked, rather than during load.
		if (selectDefaultRecipeDuringFinalize)
		{
			SelectDefaultRecipes();
			selectDefaultRecipeDuringFinalize = false;
		}
		if (flagReassessAllRecipes)
		{
			AssessAllRecipeProductionStates();
			flagReassessAllRecipes = false;
		}
		CalcStaticProductionModifier();
	}

	public virtual void CalcNeighborMetadata()
	{
		CalcAllLinkedPositions();
		// Recipes waiting on an external resource are retried against the new links.
		ScanForRecipeState(ProductionState.ExternalInputStarved);
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		// Each linked source drops this building first, so it stops pointing at a removed
		// building.
		foreach (ItemSource s in linkedItemSources)
		{
			if (null != s)
				s.UnlinkBuilding(this);
		}
		linkedItemSources.Clear();
		foreach (AccessPoint a in accessPoints)
			NavManager.Instance.RemoveAccessPoint(a);
		accessPoints.Clear();
		if (null != entityAlert)
			Destroy(entityAlert.gameObject);
		DestroyAllActiveRecipes();
		// Any building on the steam network marks that network for recalculation.
		if (null != powerProducer || null != powerConsumer)
			PowerNetworkManager.isStale = true;
		BuildingManager.Instance.RemoveBuilding(this);
		if (null != block)
		{
			foreach (GridPos p in OccupyingPositions(type, block.Position, facingDir))
			{
				Block b = BlockManager.Instance.GetBlock(p);
				// A block's obstructing reference is cleared only if it still points at this
				// building, so another building's claim is kept.
				if (null != b && b.obstructingBuilding == this)
					b.obstructingBuilding = null;
			}
			if (block.building == this)
				block.building = null;
			if (updateMetadata)
				block.OnComponentRemoved();
		}
		// Removing a house or a market marks the house network metadata as stale.
		if (IsHouse(type) || IsMarket(type))
			BuildingManager.isHouseNetworkMetadataStale = true;
		base.RemoveFromGame(updateMetadata);
		// GameManager.Instance can be null here, so it is checked.
		if (updateMetadata && null != GameManager.Instance)
			GameManager.Instance.OnPlayerRemovedBuilding(this);
	}

	#endregion

	#region Cursor

	public override string Title()
	{
		return TextDisplay.LabelForBuilding(type);
	}

	public override Vector3 ArrowTargetPosition()
	{
		return transform.position + new Vector3(0f, 1.5f, 0f);
	}

	public override Vector3 CubeHighlightSize()
	{
		// The highlight box is d by 1 by d, where d is the footprint diameter.
		float d = BuildingFootprintDiameter(type);
		return new Vector3(d, 1f, d);
	}

	public override GridPos TargetPos()
	{
		return block.Position;
	}

	public override bool DisplaysSelectionDetails()
	{
		return true;
	}

	public override bool IsDeletable()
	{
		// Base cannot be deleted. Construction can be deleted but not moved.
		return type != BuildingType.Base;
	}

	public virtual bool IsMovable()
	{
		return type != BuildingType.Base && type != BuildingType.Construction;
	}

	public override int TargetFacingDirection()
	{
		return facingDir;
	}

	/// <summary>
	/// Contents, cost and upgrades go back to the player outside creative mode.
	/// </summary>
	public override void DeleteFromCursor()
	{
		// The inventory goes back to the player in creative mode as well. Cost and upgrade refunds
		// happen only outside it.
		TransferInventoryToPlayer();
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.AddToShared(Crafting.GetCachedBuildingCost(type));
			GameManager.Instance.RefundUpgrades(this);
		}
		RemoveFromGame(true);
		base.DeleteFromCursor();
	}

	public override void HighlightAllEntityLinks()
	{
		foreach (ItemSource s in linkedItemSources)
		{
			if (null != s)
				TileHighlightManager.HighlightExistingLink(s);
		}
		TileHighlightManager.Instance.HighlightConnectedToBuilding(this);
	}

	public override void OnDoubleClick()
	{
		// Adds every other building of the same type to the selection, skipping those already
		// selected.
		foreach (Building b in BuildingManager.Instance.buildings.GetList(type))
		{
			if (b != this && !CustomCursor.Instance.selectedWorldEntities.worldEntities.Contains(b))
				CustomCursor.Instance.selectedWorldEntities.AddEntity(b);
		}
	}

	public void UpdateBuildingHighlight()
	{
		if (isSelected || isHighlighted || secondaryHighlightType != SecondaryHighlightType.None)
			CalcOutlineDisplay();
	}

	#endregion

	#region Alerts

	protected virtual EntityAlertType GetCurrentEntityAlertState()
	{
		return EntityAlertType.None;
	}

	public void TestAlertState()
	{
		EntityAlertType next = GetCurrentEntityAlertState();
		// Returns early only when the state is unchanged and an alert object exists exactly when
		// the state is not None. For example, a None state with a leftover alert continues on and
		// destroys it.
		if (next == currentAlertState && (next == EntityAlertType.None) == (null == entityAlert))
			return;
		currentAlertState = next;
		if (next == EntityAlertType.None)
		{
			if (null != entityAlert)
				Destroy(entityAlert.gameObject);
			entityAlert = null;
			return;
		}
		if (null == entityAlert)
			entityAlert = Menu.GetAlert<EntityAlert>(Menu.Instance.entityAlertPrefab);
		if (null != entityAlert)
			entityAlert.LoadAlert(this, next);
	}

	/// <summary>
	/// While the data overlay is up its panels stand in for the building's alert.
	/// </summary>
	public void CalcOverlayState()
	{
		TestAlertState();
		if (null != entityAlert)
			entityAlert.gameObject.SetActive(!Menu.Instance.isAltMenuVisible);
	}

	#endregion

	#region Inventory and items

	public override void ProcessInventoryChange(InventoryChangeMode changeMode)
	{
		base.ProcessInventoryChange(changeMode);
		CalcInventoryMetadata();
		// Anything other than a removal retries recipes starved of input or blocked as full.
		// Anything other than an addition retries recipes whose output was full.
		if (changeMode != InventoryChangeMode.Remove)
		{
			ScanForRecipeState(ProductionState.InputStarved);
			ScanForRecipeState(ProductionState.SatisfactionFull);
		}
		if (changeMode != InventoryChangeMode.Add)
			ScanForRecipeState(ProductionState.OutputFull);
		if (inventory.usesSharedInventory)
		{
			// A change to the shared inventory can unblock recipes on other buildings, so they are
			// rechecked.
			GameManager.Instance.isSharedInventoryStale = true;
			BuildingManager.Instance.CheckForExternalRecipeActivation();
		}
		if (null != Menu.Instance)
			Menu.Instance.TestForStateDisplayChange(this);
	}

	public override void CalcInventoryMetadata()
	{
		inventory.CalcItemListMetadata();
	}

	public override void OnPropertyChanged()
	{
		if (null != itemFilter && inventory.isStorage)
		{
			// Empty storage slots take on the new filter. Filled slots keep their type until they
			// are emptied.
			foreach (ItemSlot s in inventory.itemSlotList.itemSlots)
			{
				if (s.baseSlotType == SlotType.Storage && s.itemCount == 0)
					s.AssignDesignatedType(itemFilter.value);
			}
		}
		base.OnPropertyChanged();
	}

	/// <summary>
	/// Types workers may bring: recipe inputs, fixed inputs, the goods a market sells, the filter of
	/// a storage, and anything at all for an unfiltered storage.
	/// </summary>
	public override HashSet<ItemType> ItemsAccepted()
	{
		HashSet<ItemType> accepted = new HashSet<ItemType>();
		// Construction accepts nothing. Callers compare the returned types using
		// Item.MatchesFilterCache, so filter entries match whole groups.
		if (type == BuildingType.Construction)
			return accepted;
		if (inventory.isStorage)
		{
			// Storage reports a single entry: its filter, or FilterAnything when unfiltered.
			ItemType filter = (null != itemFilter && itemFilter.value != ItemType.None) ? itemFilter.value : ItemType.FilterAnything;
			accepted.Add(filter);
			return accepted;
		}
		foreach (ItemType t in fixedInputItems)
			accepted.Add(t);
		foreach (ItemType t in distributedGoodsCategories)
			accepted.Add(t);
		// The filter counts as an extra good only for markets and houses.
		if (null != itemFilter && itemFilter.value != ItemType.None && (IsMarket(type) || IsHouse(type)))
			accepted.Add(itemFilter.value);
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			foreach (ItemCount ic in ri.inputs)
			{
				// Currency, utility, research and upgrade inputs are not brought by workers.
				if (IsInventoryInput(ic.itemType))
					accepted.Add(ic.itemType);
			}
		}
		return accepted;
	}

	public List<ItemType> ItemsInStorage()
	{
		List<ItemType> stored = new List<ItemType>();
		foreach (ItemSlot s in inventory.itemSlotList.itemSlots)
		{
			// Distinct types from non-input slots, in order of first appearance.
			if (s.itemCount > 0 && s.baseSlotType != SlotType.Input && !stored.Contains(s.filledItemType))
				stored.Add(s.filledItemType);
		}
		return stored;
	}

	public HashSet<ItemType> ItemsPotentiallyAvailableForPickup()
	{
		HashSet<ItemType> available = new HashSet<ItemType>();
		// Recipe outputs are listed even before any unit has been made.
		foreach (ItemType t in combinedRecipeOutputs)
			available.Add(t);
		foreach (ItemSlot s in inventory.itemSlotList.itemSlots)
		{
			if (s.itemCount > 0 && s.baseSlotType != SlotType.Input)
				available.Add(s.filledItemType);
		}
		return available;
	}

	public bool ProvidesItem(ItemType itemType)
	{
		// Construction sites and houses never supply items.
		if (type == BuildingType.Construction || IsHouse(type))
			return false;
		return inventory.itemSlotList.CanSupplyItem(itemType);
	}

	public override bool ShouldSuggestAsDropoff(ItemType itemType)
	{
		if (type == BuildingType.Construction)
			return false;
		foreach (ItemType t in ItemsAccepted())
		{
			// The first matching accepted type decides. An expandable house is suggested even when
			// it has no free capacity.
			if (Item.MatchesFilterCache(itemType, t))
				return inventory.itemSlotList.HasAnyCapacity(itemType, SlotFilter.ExcludeOutput) || inventory.isExpandableHouse;
		}
		return false;
	}

	public bool PotentiallyAcceptsAnyItemFromInventory(Inventory other)
	{
		// a carrier that holds nothing (one come to pick up) has nothing refused
		if (other.totalItemCount == 0)
			return true;
		HashSet<ItemType> accepted = ItemsAccepted();
		foreach (ItemSlot s in other.itemSlotList.itemSlots)
		{
			// Empty carried slots are skipped.
			if (s.itemCount <= 0)
				continue;
			foreach (ItemType t in accepted)
			{
				if (Item.MatchesFilterCache(s.filledItemType, t))
					return true;
			}
		}
		return false;
	}

	public override bool CanAfford(ItemType itemType, int count)
	{
		// Currency is checked against the player's pool rather than this inventory.
		if (Item.IsCurrency(itemType))
			return GameManager.CanPlayerAfford(itemType, count);
		return base.CanAfford(itemType, count);
	}

	/// <summary>
	/// Goods the building needs but not from its own inventory: currency, utilities, research and
	/// linked power.
	/// </summary>
	protected static bool IsInventoryInput(ItemType t)
	{
		// Upgrade items are excluded too. Everything else, filters included, counts as a good held
		// in slots.
		return !Item.IsCurrency(t) && !Item.IsUtility(t) && !Item.IsResearch(t) && !Item.IsUpgrade(t);
	}

	/// <summary>
	/// A plain filter is counted across every type it covers. Conversion filters and concrete types
	/// are counted as themselves.
	/// </summary>
	int CountInput(ItemType t)
	{
		if (Item.IsFilter(t) && !Item.IsConversionFilter(t))
			return inventory.CountFilter(t);
		return inventory.itemSlotList.Count(t);
	}

	/// <summary>
	/// A concrete type is removed directly. For a plain filter, non-output slots are walked in
	/// order and matching ones drained until count is met. For example, count 3 with slot A holding
	/// 2 of X and slot B holding 5 of Y takes 2 X and 1 Y, and returns Y.
	/// </summary>
	ItemType RemoveInput(ItemType t, int count)
	{
		if (!Item.IsFilter(t) || Item.IsConversionFilter(t))
		{
			inventory.itemSlotList.RemoveItem(t, count, SlotFilter.None);
			return t;
		}
		foreach (ItemSlot s in inventory.itemSlotList.itemSlots)
		{
			if (count <= 0)
				break;
			if (s.itemCount > 0 && s.baseSlotType != SlotType.Output && Item.MatchesFilterCache(s.filledItemType, t))
			{
				int n = Mathf.Min(count, s.itemCount);
				// The return value is the concrete type of the last slot drawn from.
				t = s.filledItemType;
				s.RemoveItems(n);
				count -= n;
			}
		}
		return t;
	}

	#endregion

	#region Slots

	/// <summary>
	/// Rebuilds the slots a building type always has: storage slots, market goods slots, or input
	/// and output slots for its recipes.
	/// </summary>
	public void LoadFixedItemSlots()
	{
		// Lodge and Construction get no fixed slots.
		if (type == BuildingType.Lodge || type == BuildingType.Construction)
			return;
		if (type == BuildingType.Base)
		{
			int level = LevelOfUpgrade(RecipeType.UpgradeBase);
			// Existing slots are kept and new ones appended up to the level's slot count. For
			// example, 4 slots when the level allows 6 adds 2 at that level's capacity.
			for (int i = inventory.itemSlotList.itemSlots.Count; i < Base.NumSlotsForLevel(level); i++)
				inventory.AddSlot(new ItemSlot(SlotType.Storage, ItemType.None, Base.SlotCapacityForLevel(level)));
			return;
		}
		if (inventory.isStorage)
		{
			ItemType filter = null != itemFilter ? itemFilter.value : ItemType.None;
			// Storage is filled out to four slots of the current filter.
			for (int i = inventory.itemSlotList.itemSlots.Count; i < 4; i++)
				inventory.AddSlot(new ItemSlot(SlotType.Storage, filter, storageSlotCapacity));
			return;
		}
		if (IsMarket(type))
		{
			AddReservedSlots();
			return;
		}
		// Every other building lays out its slots by recipe.
		ReconfigureSlotsFromCurrentRecipes();
	}

	/// <summary>
	/// A market keeps one input slot per good of the categories it sells.
	/// </summary>
	public void AddReservedSlots()
	{
		// Market goods are the categories plus every physical item in the filter's recursive
		// contents.
		HashSet<ItemType> goods = new HashSet<ItemType>();
		foreach (ItemType category in distributedGoodsCategories)
			goods.Add(category);
		if (null != itemFilter && itemFilter.value != ItemType.None)
		{
			foreach (ItemType t in Data.PhysicalItemsInRecursiveFilter(itemFilter.value))
				goods.Add(t);
		}
		foreach (ItemType t in goods)
		{
			// Filter types never get a slot, and goods that already have a designated slot are
			// skipped, so repeated calls add nothing new.
			if (Item.IsFilter(t) || inventory.itemSlotList.HasDesignatedSlot(t))
				continue;
			inventory.AddSlot(new ItemSlot(SlotType.Input, t, defaultSlotCapacity));
		}
		areInventorySlotsFixed = true;
	}

	public void ReconfigureFixedItemSlots()
	{
		// Contents are set aside, all slots wiped and rebuilt, and then the contents are re-added.
		ItemList contents = inventory.ToItemList();
		inventory.Clear();
		inventory.itemSlotList.itemSlots.Clear();
		LoadFixedItemSlots();
		inventory.TryAddList(contents);
		CalcInventoryMetadata();
	}

	/// <summary>
	/// One input slot per input and one output slot per output of the assigned recipes, plus the
	/// building's fixed inputs. Contents are kept where a slot of the same kind remains.
	/// </summary>
	public void ReconfigureSlotsFromCurrentRecipes()
	{
		// Dynamic-inventory buildings and markets keep their own slot layouts.
		if (HasDynamicInventory(type) || IsMarket(type))
			return;
		ItemList contents = inventory.ToItemList();
		inventory.Clear();
		inventory.itemSlotList.itemSlots.Clear();
		// Sets ensure that a type used by several recipes gets only one slot.
		HashSet<ItemType> inputs = new HashSet<ItemType>();
		HashSet<ItemType> outputs = new HashSet<ItemType>();
		foreach (ItemType t in fixedInputItems)
			inputs.Add(t);
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			foreach (ItemCount ic in ri.inputs)
			{
				if (IsInventoryInput(ic.itemType))
					inputs.Add(ic.itemType);
			}
			foreach (ItemCount ic in ri.outputs)
			{
				// Agent outputs are units, not goods, so they get no output slot.
				if (IsInventoryInput(ic.itemType) && ri.category != RecipeCategory.Agent)
					outputs.Add(ic.itemType);
			}
		}
		foreach (ItemType t in inputs)
			inventory.AddSlot(new ItemSlot(SlotType.Input, t, t == ItemType.FilterSchoolKnowledge ? schoolKnowledgeCapacity : defaultSlotCapacity));
		foreach (ItemType t in outputs)
			inventory.AddSlot(new ItemSlot(SlotType.Output, t, defaultSlotCapacity));
		areInventorySlotsFixed = true;
		inventory.TryAddList(contents);
		CalcInventoryMetadata();
	}

	#endregion

	#region Recipes

	/// <summary>
	/// Recipes of this building type whose research is done, upgrades included.
	/// </summary>
	public List<RecipeType> AvailableRecipeTypes()
	{
		List<RecipeType> available = new List<RecipeType>();
		foreach (RecipeType rt in PotentialRecipeTypesForBuilding(type))
		{
			// Creative mode offers every recipe whether researched or not.
			if (GameManager.Instance.creativeMode || Research.IsRecipeUnlocked(rt))
				available.Add(rt);
		}
		return available;
	}

	public bool IsRecipeTypeAssigned(RecipeType rt)
	{
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			if (ri.type == rt)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Makes rt the only recipe, as a click on a single-recipe building does.
	/// </summary>
	public void SetActiveRecipe(RecipeType rt)
	{
		// Does nothing if rt is already the only recipe, so its progress is neither refunded nor
		// reset.
		if (currentlyAssignedRecipes.Count == 1 && IsRecipeTypeAssigned(rt))
			return;
		DestroyAllActiveRecipes();
		AddRecipe(rt);
		OnRecipesChanged();
	}

	/// <summary>
	/// Turns one recipe on or off, keeping the others on buildings that allow several.
	/// </summary>
	public void SetActiveRecipe(RecipeType rt, bool nextState)
	{
		if (nextState == IsRecipeTypeAssigned(rt))
			return;
		if (nextState)
		{
			// On a single-recipe building, turning one recipe on replaces the others.
			if (!allowMultipleRecipes)
				DestroyAllActiveRecipes();
			AddRecipe(rt);
		}
		else
		{
			// Iterating backwards keeps RemoveAt from skipping entries. Each matching instance is
			// refunded before it is destroyed.
			for (int i = currentlyAssignedRecipes.Count - 1; i >= 0; i--)
			{
				if (currentlyAssignedRecipes[i].type == rt)
				{
					RefundRecipeInputs(currentlyAssignedRecipes[i]);
					Destroy(currentlyAssignedRecipes[i]);
					currentlyAssignedRecipes.RemoveAt(i);
				}
			}
		}
		OnRecipesChanged();
	}

	void AddRecipe(RecipeType rt)
	{
		Recipe r = Crafting.GetRecipe(rt);
		// AddRecipe never assigns unknown or Upgrade-category recipes.
		if (null == r || r.category == RecipeCategory.Upgrade)
			return;
		RecipeInstance ri = RecipeInstance.Create(r);
		if (null == ri)
			return;
		currentlyAssignedRecipes.Add(ri);
		// The link bonus is computed straight away from the current links.
		CalcIndividualRecipeBonus(ri);
	}

	void OnRecipesChanged()
	{
		// Order matters: the outputs, then the slots built from the recipe list, then the start
		// checks, which need those slots for capacity.
		CalcCombinedRecipeOutputs();
		ReconfigureSlotsFromCurrentRecipes();
		AssessAllRecipeProductionStates();
		if (null != Menu.Instance)
			Menu.Instance.TestForStateDisplayChange(this);
	}

	/// <summary>
	/// Without a player choice, a building runs the first of its available production recipes, or
	/// all of them on buildings that take several.
	/// </summary>
	public void SelectDefaultRecipes()
	{
		DestroyAllActiveRecipes();
		foreach (RecipeType rt in AvailableRecipeTypes())
		{
			Recipe r = Crafting.GetRecipe(rt);
			if (null == r || !IsDefaultRecipe(r))
				continue;
			AddRecipe(rt);
			// A single-recipe building takes the first default recipe in AvailableRecipeTypes
			// order.
			if (!allowMultipleRecipes)
				break;
		}
		OnRecipesChanged();
	}

	protected virtual bool IsDefaultRecipe(Recipe r)
	{
		// Upgrade, manually triggered, agent and research recipes never start on their own.
		return r.category != RecipeCategory.Upgrade && !r.isManuallyTriggered && r.category != RecipeCategory.Agent && r.category != RecipeCategory.Research;
	}

	public void DestroyAllActiveRecipes()
	{
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			RefundRecipeInputs(ri);
			Destroy(ri);
		}
		// The list is cleared after the loop so the foreach does not modify it.
		currentlyAssignedRecipes.Clear();
		combinedRecipeOutputs.Clear();
	}

	/// <summary>
	/// A recipe stopped while producing gives its consumed goods back to the inventory.
	/// </summary>
	void RefundRecipeInputs(RecipeInstance ri)
	{
		// Only a producing recipe holds consumed inputs. Nothing is refunded while the game is
		// clearing.
		if (ri.productionState != ProductionState.Producing || GameManager.isClearing)
			return;
		foreach (ItemCount ic in ri.inputs)
		{
			if (IsInventoryInput(ic.itemType) && inventory.itemSlotList.HasAnyCapacity(ic.itemType, SlotFilter.None))
				inventory.itemSlotList.AddItem(ic.itemType, Mathf.Min(ic.count, inventory.itemSlotList.RemainingItemCapacity(ic.itemType, SlotFilter.None)), SlotFilter.None);
		}
		// Resetting the state stops a second refund of the same instance.
		ri.productionState = ProductionState.None;
		CalcInventoryMetadata();
	}

	void CalcCombinedRecipeOutputs()
	{
		combinedRecipeOutputs.Clear();
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			foreach (ItemCount ic in ri.outputs)
			{
				if (IsInventoryInput(ic.itemType) && ri.category != RecipeCategory.Agent && !combinedRecipeOutputs.Contains(ic.itemType))
					combinedRecipeOutputs.Add(ic.itemType);
			}
		}
	}

	public void AssessAllRecipeProductionStates()
	{
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			// Recipes that are producing or complete are left alone.
			if (ri.productionState != ProductionState.Producing && ri.productionState != ProductionState.Complete)
				TryStartRecipe(ri);
		}
	}

	/// <summary>
	/// Every recipe waiting in testState tries to start again.
	/// </summary>
	public void ScanForRecipeState(ProductionState testState)
	{
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			if (ri.productionState == testState)
				TryStartRecipe(ri);
		}
	}

	/// <summary>
	/// Checks every need in turn and records the first one missing; when all are met the inputs are
	/// taken and the recipe starts producing.
	/// </summary>
	protected virtual bool TryStartRecipe(RecipeInstance ri)
	{
		ProductionState state = CalcStartState(ri);
		// The failing state is stored so ScanForRecipeState can retry only the recipes waiting on
		// the need that changed.
		ri.productionState = state;
		if (state != ProductionState.Producing)
		{
			ri.OnItemsChanged();
			return false;
		}
		ConsumeRecipeInputs(ri);
		ri.progress = 0f;
		ri.OnItemsChanged();
		return true;
	}

	protected virtual ProductionState CalcStartState(RecipeInstance ri)
	{
		// Cleared on every check and set only when PowerStarved is the result.
		ri.missingPowerElement = ItemType.None;
		// Checks run in this order: inactive, paused shared input, missing shared input, external
		// source, each input, output room. The first failure is the state returned.
		if (isInactive)
			return ProductionState.None;
		GameManager gm = GameManager.Instance;
		if (gm.HasPausedResourcesForRecipe(ri))
			return ProductionState.SharedInputPaused;
		if (!gm.HasSharedResourcesForRecipe(ri))
			return ProductionState.SharedInputStarved;
		ItemType external = ri.recipeTemplate.externallyRequiredResource;
		// Utility externals, such as nearby fishing tiles, are not checked against linked sources.
		if (external != ItemType.None && !Item.IsUtility(external) && null == LinkedSourceWithStock(external))
			return ProductionState.ExternalInputStarved;
		foreach (ItemCount ic in ri.inputs)
		{
			ProgressValue power = ProgressValueForElement(ic.itemType);
			if (null != power)
			{
				// For example, needing 2 fire power with 1.5 stored returns PowerStarved and
				// records fire as the missing element.
				if (power.currentValue < ic.count)
				{
					ri.missingPowerElement = ic.itemType;
					return ProductionState.PowerStarved;
				}
			}
			else if (IsInventoryInput(ic.itemType) && CountInput(ic.itemType) < ic.count && null == ReceivedPipeItem(ic.itemType))
				// depleted crystals only come back through the pipes
				return Item.MatchesFilterCache(ic.itemType, ItemType.FilterDepletedElement) ? ProductionState.ExternalInputStarved : ProductionState.InputStarved;
		}
		foreach (ItemCount ic in ri.outputs)
		{
			// Output room is measured with input slots excluded.
			if (IsInventoryInput(ic.itemType) && ri.category != RecipeCategory.Agent
				&& inventory.itemSlotList.RemainingItemCapacity(ic.itemType, SlotFilter.ExcludeInput) < ic.count)
				return ProductionState.OutputFull;
		}
		return ProductionState.Producing;
	}

	void ConsumeRecipeInputs(RecipeInstance ri)
	{
		// a recipe drawing on a nearby resource harvests one unit of it
		ItemType external = ri.recipeTemplate.externallyRequiredResource;
		if (external != ItemType.None && !Item.IsUtility(external))
		{
			ItemSource source = LinkedSourceWithStock(external);
			if (null != source)
			{
				// Each start harvests exactly one unit from the first stocked source, whatever
				// counts the recipe lists.
				source.inventory.RemoveItem(source.item, 1);
				source.OnInventoryChanged(InventoryChangeMode.Remove);
			}
		}
		bool removedGoods = false;
		for (int i = 0; i < ri.inputs.Count; i++)
		{
			ItemCount ic = ri.inputs[i];
			ProgressValue power = ProgressValueForElement(ic.itemType);
			ManaPipeItem piped = null;
			// Element power is drawn straight from its progress value.
			if (null != power)
				power.ModifyValue(-ic.count);
			else if (IsInventoryInput(ic.itemType) && CountInput(ic.itemType) < ic.count && null != (piped = ReceivedPipeItem(ic.itemType)))
			{
				// a crystal waiting at a receiving connector is taken out of the pipes
				ri.inputs[i] = new ItemCount(piped.carriedItem, ic.count);
				// The pipe item gives up the carried crystal.
				piped.inventory.RemoveItem(piped.carriedItem, ic.count);
				piped.OnInventoryChanged(InventoryChangeMode.Remove);
			}
			else if (IsInventoryInput(ic.itemType))
			{
				// the instance keeps what a filter input took, for the outputs and refunds
				ri.inputs[i] = new ItemCount(RemoveInput(ic.itemType, ic.count), ic.count);
				removedGoods = true;
			}
		}
		// The whole input list, with filter entries already replaced by concrete types, goes to
		// SpendCurrencyFromList.
		GameManager.Instance.SpendCurrencyFromList(targetID, ri.inputs);
		// A single inventory event is raised after all removals.
		if (removedGoods)
			OnInventoryChanged(InventoryChangeMode.Remove);
	}

	/// <summary>
	/// Advances every producing recipe by the frame's game time; finished ones deliver their
	/// outputs and start over when they can.
	/// </summary>
	public virtual void UpdateBuildingSimulation()
	{
		if (TimeManager.isPaused)
			return;
		// Markets are excluded from supply depletion.
		if (null != itemConsumer && !IsMarket(type))
			itemConsumer.DepleteSupply();

		// For example, a modifier of 0.75 gives speed 1.75, -0.5 gives 0.5, and -1.2 is floored to
		// 0.1.
		float speed = Mathf.Max(0.1f, 1f + productionModifierFinal);
		for (int i = 0; i < currentlyAssignedRecipes.Count; i++)
		{
			RecipeInstance ri = currentlyAssignedRecipes[i];
			if (ri.productionState != ProductionState.Producing)
				continue;
			ri.ApplyWorkUnits(TimeManager.deltaGameTime * speed);
			if (ri.productionState == ProductionState.Complete)
			{
				OnCrafted(ri);
				// OnCrafted can remove recipes from the list. If this one is gone the loop stops,
				// because the indices may have shifted.
				if (!currentlyAssignedRecipes.Contains(ri))
					break;
				// A cancelled restart resets the instance and leaves it idle.
				if (ri.cancelRestart)
				{
					ri.ResetToBaseState();
					continue;
				}
				ri.ResetToBaseState();
				// Otherwise it restarts straight away if its needs are still met.
				TryStartRecipe(ri);
			}
		}
	}

	/// <summary>
	/// Delivers what a recipe made: upgrades raise the level, agents appear next to the building,
	/// currency and research go to the player, goods go into the output slots.
	/// </summary>
	public virtual void OnCrafted(RecipeInstance ri)
	{
		if (ri.category == RecipeCategory.Upgrade)
		{
			int level;
			// A missing key reads as 0, so the first completion sets level 1.
			upgradeList.TryGetValue(ri.type, out level);
			SetUpgrade(ri.type, level + 1);
			OnUpgraded();
			// An upgrade returns before the outputs loop, so it delivers nothing else.
			return;
		}
		bool addedGoods = false;
		foreach (ItemCount ic in ri.outputs)
		{
			if (ri.category == RecipeCategory.Agent)
			{
				for (int n = 0; n < ic.count; n++)
				{
					NavData spawn = AvailableSpawnPos(ic.itemType);
					// One node is sought per unit. A unit with no free node is not created and not
					// reported.
					if (null != spawn)
					{
						if (Item.IsItemAgent(ic.itemType))
							AgentManager.Instance.CreateAgent(ic.itemType, spawn);
						else
							AgentManager.Instance.CreateConveyor(ic.itemType, spawn);
						GameManager.Instance.OnCraftedAgent(ic.itemType);
					}
				}
			}
			else if (ic.itemType == ItemType.UtilitySteamPower && null != powerProducer)
			{
				powerProducer.AddOutput(ic.count);
			}
			else if (ic.itemType == ItemType.UtilityManaPipeItem)
			{
				// the crystal (the first input) goes into the pipes; with no free sending connector it waits
				ItemType crystal = ri.inputs[0].itemType;
				// One crystal, the recipe's first input, is sent, or kept in the inventory.
				if (!TrySendPipeItem(crystal))
				{
					inventory.itemSlotList.AddItem(crystal, 1, SlotFilter.None);
					addedGoods = true;
				}
			}
			else if (ic.itemType == ItemType.FilterChargedElement)
			{
				// a recharged crystal: the charged one of the depleted kind taken in
				List<ItemType> depleted = Data.ItemsInFilter(ItemType.FilterDepletedElement);
				// The charged list is indexed in step with the depleted list. A depleted crystal
				// at index 1 yields the charged crystal at index 1, and only if the whole count
				// fits.
				ItemType charged = Data.ItemsInFilter(ItemType.FilterChargedElement)[depleted.IndexOf(ri.inputs[0].itemType)];
				if (inventory.itemSlotList.RemainingItemCapacity(charged, SlotFilter.ExcludeInput) >= ic.count)
				{
					inventory.itemSlotList.AddItem(charged, ic.count, SlotFilter.ExcludeInput);
					addedGoods = true;
				}
			}
			else if (Item.IsCurrency(ic.itemType) || Item.IsResearch(ic.itemType) || ic.itemType == ItemType.Star)
			{
				GameManager.Instance.ModifyPlayerResource(targetID, ic.itemType, ic.count);
			}
			else if (IsInventoryInput(ic.itemType))
			{
				int room = inventory.itemSlotList.RemainingItemCapacity(ic.itemType, SlotFilter.ExcludeInput);
				// Output is capped at the free room. For example, room for 3 with 5 produced adds
				// 3.
				int n = Mathf.Min(room, ic.count);
				if (n > 0)
				{
					inventory.itemSlotList.AddItem(ic.itemType, n, SlotFilter.ExcludeInput);
					addedGoods = true;
				}
			}
		}
		if (addedGoods)
			OnInventoryChanged(InventoryChangeMode.Add);
		// research this run finished leaves the schools running it
		if (GameManager.IsObsoleteResearchFlagged)
			GameManager.Instance.RemoveObsoleteResearch();
		// Every completion marks the save file stale.
		GameManager.Instance.isSaveFileStale = true;
	}

	#endregion

	#region Upgrades and workers

	public int LevelOfUpgrade(RecipeType rt)
	{
		int level;
		if (null != upgradeList && upgradeList.TryGetValue(rt, out level))
			return level;
		return 0;
	}

	public void SetUpgrade(RecipeType rt, int level)
	{
		upgradeList[rt] = level;
		// The Base's slot count and capacity follow its level.
		if (type == BuildingType.Base)
			LoadFixedItemSlots();
		CalcStaticProductionModifier();
	}

	public virtual void OnUpgraded()
	{
		CalcInventoryMetadata();
		TestAlertState();
		// Loading does not report upgrades to GameManager.
		if (!GameManager.isLoading)
			GameManager.Instance.OnPlayerUpgradedBuilding(this);
	}

	public void ModifyAssignedWorkers(int delta)
	{
		// Clamped to the range 0 to the worker cap. For example, 2 plus 3 on a cap of 3 gives 3,
		// and only the 1 added worker must be affordable. Storage and markets have a cap of 0.
		int next = Mathf.Clamp(workersAssigned + delta, 0, WorkerCapMax(type));
		// Only an increase draws on population.
		if (delta > 0 && !GameManager.CanPlayerAfford(ItemType.UtilityPopulationSize, next - workersAssigned))
			return;
		workersAssigned = next;
		CalcStaticProductionModifier();
		GameManager.Instance.CalcPopulationMetadata();
	}

	/// <summary>
	/// The speed modifier that holds until something around the building changes: happiness,
	/// workers, knowledge and boosters.
	/// </summary>
	public virtual void CalcStaticProductionModifier()
	{
		float modifier = GameManager.Instance.happinessProductionModifier;
		// For example, happiness 0.1 with 2 workers and no speed knowledge gives 0.6, which is
		// speed 1.6.
		modifier += workersAssigned * workerBonusPerWorker;
		modifier += Research.LevelOfKnowledge(ItemType.KnowledgeGlobalSpeed) * Data.GlobalProductionBonus;
		foreach (KeyValuePair<ItemType, ProgressValue> kvp in elementProgressValues)
		{
			// Each linkable mana boost element that holds any power adds the booster rate once.
			if (Item.MatchesFilterCache(kvp.Key, ItemType.FilterLinkableManaBoosts) && kvp.Value.currentValue > 0f)
				modifier += Data.ElementalBoosterBonusRate;
		}
		productionModifierFinal = modifier;
	}

	public void CalcIndividualRecipeBonuses(ItemType linkedResource)
	{
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
		{
			// Recipes match when their resource equals the linked one or the linked one falls
			// inside their filter.
			if (ri.recipeTemplate.externallyRequiredResource == linkedResource || Item.MatchesFilterCache(linkedResource, ri.recipeTemplate.externallyRequiredResource))
				CalcIndividualRecipeBonus(ri);
		}
	}

	/// <summary>
	/// Fisheries speed up with linked water tiles; other recipes that need a nearby resource speed up
	/// with each grown one.
	/// </summary>
	void CalcIndividualRecipeBonus(RecipeInstance ri)
	{
		ItemType external = ri.recipeTemplate.externallyRequiredResource;
		if (external == ItemType.None)
			return;
		if (external == ItemType.UtilityNearbyFishingTiles)
			ri.baselineModifier = Mathf.Clamp01(linkedWaterPositions.Count * Data.FisheryBonusPerWaterTile);
		else
			ri.bonusProductionSpeed = Mathf.Max(0, NumNonDepletedLinkedItemSources(external) - 1) * Data.CropYieldBonusFactor;
		ri.CalculateProductionSpeed();
	}

	#endregion

	#region Progress values

	/// <summary>
	/// Buildings whose recipes make steam join the steam network as producers, those whose recipes
	/// use it as consumers.
	/// </summary>
	void CreatePowerLinks()
	{
		// All potential recipes are scanned, researched or not, and each link object is created at
		// most once.
		foreach (RecipeType rt in PotentialRecipeTypesForBuilding(type))
		{
			Recipe r = Crafting.GetRecipe(rt);
			if (null == r)
				continue;
			if (null == powerProducer && r.cachedOutput.Exists(ic => ic.itemType == ItemType.UtilitySteamPower))
				powerProducer = new PowerProducer(this);
			if (null == powerConsumer && r.cachedInput.Exists(ic => ic.itemType == ItemType.UtilitySteamPower))
				powerConsumer = new PowerConsumer(this);
		}
	}

	public ProgressValue CreateProgressValueForElement(ItemType element)
	{
		// Calling this again returns the existing value.
		ProgressValue existing = ProgressValueForElement(element);
		if (null != existing)
			return existing;
		ProgressValueCounter p = new ProgressValueCounter();
		p.progressType = element;
		p.maxValue = defaultSlotCapacity;
		elementProgressValues[element] = p;
		switch (element)
		{
			case ItemType.UtilityManaPower: progressValueManaPower = p; break;
			case ItemType.UtilityElementalFirePower: progressValueFireBooster = p; break;
			case ItemType.UtilityElementalWaterPower: progressValueWaterBooster = p; break;
			case ItemType.UtilityElementalEarthPower: progressValueEarthBooster = p; break;
			case ItemType.UtilityElementalAirPower: progressValueAirBooster = p; break;
			case ItemType.UtilitySteamPower: progressValueSteam = p; break;
		}
		// Any change in power retries the recipes waiting on power.
		p.onChangedDelegate += OnProgressValueChanged;
		return p;
	}

	public ProgressValue ProgressValueForElement(ItemType element)
	{
		ProgressValue p;
		if (null != elementProgressValues && elementProgressValues.TryGetValue(element, out p))
			return p;
		return null;
	}

	void OnProgressValueChanged()
	{
		ScanForRecipeState(ProductionState.PowerStarved);
	}

	#endregion

	#region Links

	/// <summary>
	/// Rebuilds the positions, water and item sources this building draws on.
	/// </summary>
	public virtual void CalcAllLinkedPositions()
	{
		// The building is removed from old sources before relinking, so sources no longer in reach
		// stop listing it.
		foreach (ItemSource s in linkedItemSources)
		{
			if (null != s && null != s.linkedBuildings)
				s.linkedBuildings.Remove(this);
		}
		linkedItemSources.Clear();
		linkedPositions.Clear();
		linkedWaterPositions.Clear();
		linkedResources.Clear();
		if (null == block)
			return;

		GridPos center = block.Position;
		if (CanConnectToWater(type) || type == BuildingType.Fishery)
		{
			LoadConnectedWater(type, linkedWaterPositions, center);
			// The linked resource count equals the water tile count, listed as fishing tiles or
			// nearby water.
			linkedResources.AddItem(type == BuildingType.Fishery ? ItemType.UtilityNearbyFishingTiles : ItemType.UtilityNearbyWater, linkedWaterPositions.Count);
		}

		HashSet<GridPos> area = new HashSet<GridPos>();
		LoadPotentialLinkedPositions(area, type, center);
		foreach (GridPos p in area)
		{
			if (!ShouldLinkPosition(p, type, center))
				continue;
			linkedPositions.Add(p);
			Block b = BlockManager.Instance.GetBlock(p);
			if (null != b && null != b.itemSource)
			{
				ItemSource s = b.itemSource;
				// A source's building list is created on first link, and duplicates are avoided.
				if (null == s.linkedBuildings)
					s.linkedBuildings = new List<Building>();
				if (!s.linkedBuildings.Contains(this))
					s.linkedBuildings.Add(this);
				linkedItemSources.Add(s);
				linkedResources.AddItem(s.item, 1);
			}
		}
		// Recipe bonuses are recomputed from the new links.
		foreach (RecipeInstance ri in currentlyAssignedRecipes)
			CalcIndividualRecipeBonus(ri);
	}

	public void ReassessAllLinks(GridPos oldPosition, int oldFacingDir, GridPos newPosition)
	{
		// Other linkable buildings of the same type are queued, since their shared resources may
		// have shifted.
		BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(type);
		CalcAllLinkedPositions();
		if (IsHouse(type) || IsMarket(type))
		{
			BuildingManager.isHouseNetworkMetadataStale = true;
			BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
		}
		AssessAllRecipeProductionStates();
	}

	public virtual void OnRepositioned()
	{
		transform.position = block.Position.WorldVector;
		transform.rotation = GridData.RotationForDir(facingDir);
		CalcAllLinkedPositions();
		ScanForRecipeState(ProductionState.ExternalInputStarved);
	}

	public void UnlinkItemSource(ItemSource s)
	{
		// Counts change only if the source was linked here. The source side is unlinked either
		// way.
		if (linkedItemSources.Remove(s))
		{
			linkedResources.RemoveItem(s.item, 1);
			if (null != s.block)
				linkedPositions.Remove(s.block.Position);
		}
		s.UnlinkBuilding(this);
	}

	/// <summary>
	/// A linked, grown source of the resource that still holds some.
	/// </summary>
	public ItemSource LinkedSourceWithStock(ItemType resource)
	{
		foreach (ItemSource s in linkedItemSources)
		{
			// Sources being removed, not yet grown, or empty are skipped.
			if (null != s && !s.isBeingRemoved && s.IsGrown() && s.inventory.totalItemCount > 0 && Item.MatchesFilterCache(s.item, resource))
				return s;
		}
		return null;
	}

	public int NumNonDepletedLinkedItemSources(ItemType resource)
	{
		int n = 0;
		foreach (ItemSource s in linkedItemSources)
		{
			if (null != s && !s.isEmpty && s.IsGrown() && Item.MatchesFilterCache(s.item, resource))
				n++;
		}
		return n;
	}

	public NavData RandomLinkedNode()
	{
		// Returns the node of whichever position the set enumerates first, or null if there are no
		// links.
		foreach (GridPos p in linkedPositions)
			return NavManager.Instance.GetData(p);
		return null;
	}

	public bool CanLinkToSteam()
	{
		return null != powerConsumer || null != powerProducer;
	}

	public bool CanLinkToMana()
	{
		// True once any element progress value exists.
		return elementProgressValues.Count > 0;
	}

	/// <summary>
	/// A pipe item carrying t that waits at a connector this building receives through.
	/// </summary>
	ManaPipeItem ReceivedPipeItem(ItemType t)
	{
		foreach (ManaConnector c in ManaConnectors())
		{
			// A waiting pipe item is the agent occupying the connector's cached nav node.
			ManaPipeItem item = null == c.cachedNavNode ? null : c.cachedNavNode.occupyingAgent as ManaPipeItem;
			if (c.parentRecevier == this && null != item && !item.isBeingRemoved && Item.MatchesFilterCache(item.carriedItem, t))
				return item;
		}
		return null;
	}

	bool TrySendPipeItem(ItemType carried)
	{
		foreach (ManaConnector c in ManaConnectors())
		{
			// The first sending connector that can both transmit and produce takes the crystal.
			if (c.columnBuilding == this && c.CanTransmit() && c.CanProduce())
			{
				c.Produce(carried);
				return true;
			}
		}
		return false;
	}

	static IEnumerable<ManaConnector> ManaConnectors()
	{
		// ManaConsumer structures are cast to ManaConnector. Nothing is yielded if there are none.
		HashSet<Structure> set = BuildingManager.Instance.structures.GetList(StructureType.ManaConsumer);
		if (null != set)
		{
			foreach (Structure s in set)
				yield return (ManaConnector)s;
		}
	}

	/// <summary>
	/// The first walkable node next to the building, going round the footprint.
	/// </summary>
	public virtual NavData AvailableSpawnPos(ItemType agentType)
	{
		// Rings run from r to r + 2 at the building's height. For diameter 3, r is 2 and ring 2
		// checks 16 cells, the 5 by 5 edge.
		int r = BuildingFootprintDiameter(type) / 2 + 1;
		GridPos c = block.Position;
		for (int ring = r; ring <= r + 2; ring++)
		{
			for (int dx = -ring; dx <= ring; dx++)
			{
				for (int dz = -ring; dz <= ring; dz++)
				{
					// Cells inside the current ring are skipped.
					if (Mathf.Abs(dx) != ring && Mathf.Abs(dz) != ring)
						continue;
					NavData n = NavManager.Instance.GetData(new GridPos(c.x + dx, c.y, c.z + dz));
					if (IsSpawnNodeValid(n, agentType))
						return n;
				}
			}
		}
		return null;
	}

	protected bool IsSpawnNodeValid(NavData node, ItemType agentType)
	{
		return null != node && !node.isOccupied && NavData.IsNavigationCompatible(agentType, node.navPathType);
	}

	// Buildings place no overlays of their own.
	public void PlaceAutoOverlay()
	{
	}

	public void ClearAutoOverlayPosition(GridPos p)
	{
	}

	#endregion

	#region Type rules

	public static bool IsHouse(BuildingType t)
	{
		// Only Lodge counts as a house.
		return t == BuildingType.Lodge;
	}

	public static bool IsMarket(BuildingType t)
	{
		// Without Data, no type is a market.
		return null != Data.Instance && Data.Instance.marketTypes.Contains(t);
	}

	/// <summary>
	/// Storage and houses fill their slots by what arrives, not by recipe.
	/// </summary>
	public static bool HasDynamicInventory(BuildingType t)
	{
		if (t == BuildingType.Lodge || t == BuildingType.Base)
			return true;
		BuildingDef def = Data.GetBuildingDef(t);
		return null != def && def.isStorage;
	}

	public static int WorkerCapMax(BuildingType t)
	{
		// Buildings with a cap of 0 can take no workers.
		if (HasDynamicInventory(t) || IsMarket(t) || t == BuildingType.Construction)
			return 0;
		return maxWorkersPerBuilding;
	}

	/// <summary>
	/// The same empty list is returned for every type without recipes.
	/// </summary>
	static readonly List<RecipeType> noRecipes = new List<RecipeType>();

	/// <summary>
	/// Every recipe the game data gives this building type, researched or not.
	/// </summary>
	public static List<RecipeType> PotentialRecipeTypesForBuilding(BuildingType t)
	{
		List<RecipeType> list;
		// Returns the data's own list rather than a copy.
		if (null != Data.Instance && Data.Instance.buildingRecipes.TryGetValue(t, out list))
			return list;
		return noRecipes;
	}

	public static int BuildingFootprintDiameter(BuildingType t)
	{
		BuildingDef def = Data.GetBuildingDef(t);
		if (null != def && def.footprintOverride > 0)
			return def.footprintOverride;
		return 1;
	}

	static int FootprintHeight(BuildingType t)
	{
		BuildingDef def = Data.GetBuildingDef(t);
		if (null != def && def.footprintBaseOverride > 0)
			return def.footprintBaseOverride;
		return 1;
	}

	/// <summary>
	/// Every cell the building fills: a square of its footprint diameter around the centre, as many
	/// blocks high as its base.
	/// </summary>
	public static List<GridPos> OccupyingPositions(BuildingType t, GridPos center, int facingDir)
	{
		List<GridPos> list = new List<GridPos>();
		int d = BuildingFootprintDiameter(t);
		// Integer division centres odd sizes: d = 3 gives offsets -1 to 1. For even sizes, d = 2
		// gives min 0, so offsets 0 to 1 before rotation.
		int min = -(d - 1) / 2;
		int height = FootprintHeight(t);
		for (int y = 0; y < height; y++)
		{
			for (int dx = min; dx < min + d; dx++)
			{
				for (int dz = min; dz < min + d; dz++)
				{
					// Offsets are rotated by the facing before being applied to the centre.
					GridPos offset = new GridPos(dx, y, dz).Rotated(facingDir);
					list.Add(center.Offset(offset));
				}
			}
		}
		return list;
	}

	/// <summary>
	/// The bottom cells of the footprint, which rest on the ground (at terrain level on flat ground).
	/// </summary>
	public static List<GridPos> FoundationPositions(BuildingType t, GridPos center, int facingDir)
	{
		List<GridPos> list = new List<GridPos>();
		foreach (GridPos p in OccupyingPositions(t, center, facingDir))
		{
			// Bottom cells are those at the centre's height.
			if (p.y == center.y)
				list.Add(p);
		}
		return list;
	}

	public static GameObject PrefabForBuilding(BuildingType t)
	{
		if (null == blankPrefabs)
			blankPrefabs = new Dictionary<BuildingType, GameObject>(new BuildingEqualityComparer());
		GameObject prefab;
		// The null check also rebuilds a template that has been destroyed.
		if (blankPrefabs.TryGetValue(t, out prefab) && null != prefab)
			return prefab;
		prefab = new GameObject("Building " + t);
		// Templates stay inactive so their components do not run.
		prefab.SetActive(false);
		switch (t)
		{
			case BuildingType.Base:
				Base b = prefab.AddComponent<Base>();
				// the parts its level turns on are children of the prefab
				foreach (System.Reflection.FieldInfo f in typeof(Base).GetFields())
				{
					// Each public GameObject field of Base gets an empty child named after the
					// field.
					if (f.FieldType != typeof(GameObject))
						continue;
					GameObject part = new GameObject(f.Name);
					part.transform.SetParent(prefab.transform, false);
					f.SetValue(b, part);
				}
				break;
			case BuildingType.Lodge: prefab.AddComponent<House>(); break;
			case BuildingType.Farm: prefab.AddComponent<Farm>(); break;
			case BuildingType.OmniTemple: prefab.AddComponent<OmniTemple>(); break;
			case BuildingType.Construction: prefab.AddComponent<Construction>(); break;
			default:
				if (IsMarket(t))
					prefab.AddComponent<Market>();
				else
					prefab.AddComponent<Building>();
				break;
		}
		// Templates survive scene loads.
		Object.DontDestroyOnLoad(prefab);
		blankPrefabs[t] = prefab;
		return prefab;
	}

	public static OffsetType RenderOffset(BuildingType t)
	{
		return CanFloatOnWater(t) ? OffsetType.WaterAligned : OffsetType.TerrainAverage;
	}

	public static bool CanFloatOnWater(BuildingType t)
	{
		return t == BuildingType.Fishery;
	}

	public static OverlayType AutomaticOverlay(BuildingType t)
	{
		return OverlayType.None;
	}

	public static int AreaOfEffectRadius(BuildingType t)
	{
		switch (t)
		{
			case BuildingType.Mine: return Data.LinkResourceRangeMine;
			case BuildingType.Farm: return Data.LinkResourceRangeFarm;
			case BuildingType.Forester: return Data.LinkResourceRangeForester;
			case BuildingType.EarthShrine: return Data.LinkResourceRangeEarthShrine;
			case BuildingType.Fishery: return Data.LinkResourceRangeFishery;
		}
		// Building types not listed here have no reach.
		return 0;
	}

	public static bool DisplayAreaOfEffect(BuildingType t)
	{
		return AreaOfEffectRadius(t) > 0;
	}

	/// <summary>
	/// The item sources whose grown goods this building type draws on.
	/// </summary>
	static ItemType LinkFilter(BuildingType t)
	{
		switch (t)
		{
			case BuildingType.Mine: return ItemType.FilterMineOutput;
			case BuildingType.Farm: return ItemType.FilterFarmOutput;
			case BuildingType.Forester: return ItemType.FilterForesterOutput;
			case BuildingType.EarthShrine: return ItemType.FilterEarthShrineRechargeable;
		}
		return ItemType.None;
	}

	public static bool CanAbsorbWater(BuildingType t)
	{
		return t == BuildingType.WaterShrine || t == BuildingType.WaterTemple;
	}

	public static bool CanConnectToWater(BuildingType t)
	{
		return CanAbsorbWater(t);
	}

	/// <summary>
	/// Each linked water tile adds a quarter of full intake, up to full.
	/// </summary>
	public static float GetAbsorbWaterMultiplier(BuildingType t, int numWaterTiles)
	{
		if (!CanAbsorbWater(t))
			return 0f;
		// For example, 3 tiles give 0.75 and 5 tiles give 1.
		return Mathf.Clamp01(numWaterTiles * 0.25f);
	}

	/// <summary>
	/// Sea-level water cells in reach: the fishing range for a fishery, the ring round the
	/// footprint for others.
	/// </summary>
	public static void LoadConnectedWater(BuildingType t, HashSet<GridPos> set, GridPos center)
	{
		// A fishery uses its fishing range. Other buildings use the ring just outside the
		// footprint: diameter 1 gives radius 1, a 3 by 3 area.
		int r = t == BuildingType.Fishery ? Data.LinkResourceRangeFishery : BuildingFootprintDiameter(t) / 2 + 1;
		int y = BlockManager.seaLevelBlockY;
		for (int dx = -r; dx <= r; dx++)
		{
			for (int dz = -r; dz <= r; dz++)
			{
				GridPos p = new GridPos(center.x + dx, y, center.z + dz);
				NavData n = NavManager.Instance.GetData(p);
				Block b = BlockManager.Instance.GetBlock(p);
				// A cell counts if its nav node is ocean surface or its block has a water column.
				if ((null != n && n.navPathType == NavPathType.OceanSurface) || (null != b && null != b.waterColumn))
					set.Add(p);
			}
		}
	}

	/// <summary>
	/// The ground cells a building of type t would reach from center.
	/// </summary>
	public static void LoadPotentialLinkedPositions(HashSet<GridPos> set, BuildingType t, GridPos center)
	{
		int r;
		bool circular = false;
		if (IsMarket(t))
		{
			// A market's reach is circular.
			r = Data.MarketMaxBlockRadius;
			circular = true;
		}
		else if (IsHouse(t))
			r = BuildingFootprintDiameter(t) / 2 + 1;
		else
			r = AreaOfEffectRadius(t);
		// A radius of zero adds nothing.
		if (r <= 0)
			return;
		for (int dx = -r; dx <= r; dx++)
		{
			for (int dz = -r; dz <= r; dz++)
			{
				if (circular && dx * dx + dz * dz > Data.MarketMaxBlockRadiusSqr)
					continue;
				int x = center.x + dx;
				int z = center.z + dz;
				// Each cell is taken at the lowest terrain height in its column.
				GridPos p = new GridPos(x, BlockManager.Instance.GetTerrainGlobalMinY(x, z), z);
				if (BlockManager.Instance.InBounds(p))
					set.Add(p);
			}
		}
	}

	/// <summary>
	/// A cell is linked when it holds something the building draws on: a matching item source, or
	/// a tree planter for a forester.
	/// </summary>
	public static bool ShouldLinkPosition(GridPos p, BuildingType t, GridPos center)
	{
		ItemType filter = LinkFilter(t);
		// Without a link filter, houses and markets link every cell in reach and other types link
		// none.
		if (filter == ItemType.None)
			return IsHouse(t) || IsMarket(t);
		Block b = BlockManager.Instance.GetBlock(p);
		if (null == b)
			return false;
		if (null != b.itemSource && Item.MatchesFilterCache(b.itemSource.item, filter))
			return true;
		// A forester also links tree planters.
		return t == BuildingType.Forester && null != b.structure && b.structure.type == StructureType.TreePlanter;
	}

	#endregion
}
