/*
 * Acts as the scene-wide singleton that holds one game session's state: the player, research and
 * shared inventories, population, house and happiness figures, research progress, hotbar setup and
 * paused items. Awake builds the helper objects and parent transforms. Update rebuilds whatever is
 * flagged stale and, while unpaused and in game, takes periodic economy snapshots. Item gains and
 * costs flow through ModifyPlayerResource (currencies, research and other player items) and
 * through AddToShared and SubtractFromShared (goods in buildings that use the shared inventory).
 * These only set isSharedInventoryStale, so the summed view is rebuilt at most once per frame. A
 * session runs ClearMap, then FinalizeCreatedMapAndBeginGame or a file load, then
 * OnGameObjectsLoaded, which recomputes derived figures, clears isLoading and enters InGame.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Profiling;

public class GameManager : MonoBehaviour {
    public delegate void OnOmniExpChanged();

	#region components
	/// <summary>
	/// Assigned in Awake. The static helpers below read this field directly, so they need Awake to
	/// have run first.
	/// </summary>
	private static GameManager instance;
    public static GameManager Instance {
        get {
             return instance;
        }
    }
	#endregion

	#region game state
	/// <summary>
	/// Static switches shared by every instance and changed from nowhere in this class.
	/// </summary>
	public static bool useConstructionPits = false;

	/// <summary>
	/// Read by CanAfford and SpendRecipe. When true, upgrade recipe inputs are checked against and
	/// taken from the shared inventory instead of the target building's own inventory.
	/// </summary>
	public static bool allUpgradesUseCommonInventory = true;
	/// <summary>
	/// Same as allUpgradesUseCommonInventory, but for agent recipes.
	/// </summary>
	public static bool allAgentsUseCommonInventory = true;
	public static bool addGoldCostToCrafting = false;
	public static bool allowWaterPower = false;
	public static bool allowFilterOverflow = true;
	public static bool disableEarlyResearch = true;
	public static bool onlyPlantOnTerrain = true;
	/// <summary>
	/// When true, OnGameObjectsLoaded always turns the water plane on and redraws the terrain
	/// textures.
	/// </summary>
	public static bool useSimpleWater = true;
	public static bool useDragAutoPath = true;
	public static bool useMarketRebalance = true;
	public static bool housesAffectMarketDecay = true;
	public static bool housesAffectMaxTier = true;
	public static bool enableBuildTemples = true;
	public static bool enableOmniPipes = true;
	public static bool allowAboveGroundPipes = true;
	public static bool addMinHouseRequirements = true;
	public static int maxPipeDirs = 6;
	public static bool useFilterSellable = true;

	public static float maxWorldY = 1000f;
	public static float minWorldY = -1000f;
	public static int maxBaseLevel = 10;

	/// <summary>
	/// Backing field. Code that assigns the property also notifies the menu and restarts the
	/// snapshot timer; writing this field directly skips both.
	/// </summary>
	public GameState _gameState;
    public GameState gameState
    {
        get {
            return this._gameState;
        }
        // Zeroing snapshotCountdown makes the first in-game Update after any state change take an
        // economy snapshot at once. The setter also needs Menu.Instance to exist.
        set
        {
            this._gameState = value;
            Menu.Instance.SetInGameState(value);
            snapshotCountdown = 0;
        }
    }
    public bool useLogs = false;
    #endregion

    #region game properties
    public ParticleSystem cloudParticles;
    public int gold;
    public int baseLevel;
    public int houseMax;
    public int houseCurrent;
    public int populationMax;
    public int populationCurrent;
    public int buildingPopulation;
    public int happinessProvided;
    /// <summary>
    /// Bonus from happiness thresholds, set by CalculateHappinessModifier. Buildings' static
    /// production modifiers are recalculated only when this value changes.
    /// </summary>
    public float happinessProductionModifier = 0f;
	public StartState startState;
    public bool creativeMode;
    public bool ignoreResearchRequirements;
    public bool infiniteMarkets;
    public bool hasSpawnedRailCart;
    public const bool housesRequireEverything = true;
    #endregion

    #region Runtime
    /// <summary>
    /// Research types whose training recipes should be switched off. Entries are added on
    /// completion and when already-completed research is incremented again. RemoveObsoleteResearch
    /// consumes them but does not empty the list.
    /// </summary>
    private List<ItemType> obsoleteResearchList;

    
    
	#endregion

	public Building baseToDisplay;
    public ItemList _playerInventory;
	public ItemList researchInventory;
	public ItemList sharedInventory;
    public System.Random rng;

	#region logistics
	public Crafting crafting;
	#endregion

	public Transform terrainParent;
	public Transform nodeParent;
	public Transform itemSourceParent;
	public Transform structureParent;

	#region game playback settings
	public float mapCreateVersion = 0.0f;
    public float lastSavedVersion = 0.0f;
    #endregion

    public bool allowTerrainPurchases = true;
	public Recipe recipeToDisplay;
    [NonSerialized]
    public TutorialManager tutorialManager;
    public Data data;


    
    #region station state
    public static bool isClearing;
    public static bool isLoading;
    public bool isMapDisplayed;
    #endregion

    #region systems

    public EconomyTracker economyTracker;
    public PowerNetworkManager powerNetworkManager;
    #endregion

    #region Optimization
    /// <summary>
    /// Dirty flags checked at the start of each Update. Setting either flag defers the matching
    /// recalculation to that frame instead of redoing it on every change.
    /// </summary>
    public bool isSharedInventoryStale;
    public bool isHappinessStale;
    #endregion

    public static bool showButtonAlerts = false;

    public float debugDuration;

    public FileSource currentFileSource;
    public string currentFileName;
    
    /// <summary>
    /// Set whenever obsoleteResearchList gains an entry and cleared by RemoveObsoleteResearch, so a
    /// single sweep over the schools can handle several completions.
    /// </summary>
    public static bool IsObsoleteResearchFlagged;

    public bool isRestoredFromAutosave;

    /// <summary>
    /// Seconds of menu time left before the tutorial reassesses. Values at or below zero mean no
    /// assessment is pending.
    /// </summary>
    public float tutorialAssessCountdown;

    public string loadErrorMessage;

    /// <summary>
    /// Set on every unpaused frame and after player actions, marking that the running game has
    /// diverged from its last save.
    /// </summary>
    public bool isSaveFileStale;
    
#region One-off static state tracking
    
    public List<ItemType> inventoryHotbarItems;
    public List<HotbarConfigRecord> hotbarConfigRecords;
#endregion
    
#region Research state


    public List<ItemType> researchPurchased;
    public ItemList researchCompleted;
#endregion

#region Events
    public delegate void OnResearchChanged(ItemType researchItem);
    public OnResearchChanged onResearchChangedDelegate;
    public OnOmniExpChanged onOmniExpChangedDelegate;

#endregion

#region Performance reusables
    /// <summary>
    /// Game-time seconds until the next economy snapshot. Update adds the interval back instead of
    /// resetting it, so overshoot carries into the next period.
    /// </summary>
    public float snapshotCountdown;
    public HashSet<GridPos> tempReusablePositionSet;
#endregion


#region Unification
    /// <summary>
    /// Mirrors whether pausedItemList is non-empty, so HasPausedResourcesForRecipe can return early
    /// without a lookup.
    /// </summary>
    public bool isAnyItemPaused = false;
    public HashSet<ItemType> pausedItemList;
#endregion
    
#region Load/Save

    /// <summary>
    /// Becomes true after the first OnGameObjectsLoaded of the process, so the launch tip is
    /// offered only once per run.
    /// </summary>
    private bool hasLoadedGameMap = false;
    #endregion


	/// <summary>
	/// Calls PrefabManager, BuildingManager and MaterialManager through their Instance properties,
	/// so those singletons must already be available when this object wakes. Every collection is
	/// created here, and later code only clears them.
	/// </summary>
	private void Awake() {
        UnityEngine.Debug.Log("Game Manager Awake");
        currentFileName = null;
		instance = this;
        this.rng = new System.Random();
        hotbarConfigRecords = new List<HotbarConfigRecord>();
        inventoryHotbarItems = new List<ItemType>();
        tempReusablePositionSet = new HashSet<GridPos>();
        // Membership uses ItemEqualityComparer instead of the default comparison for the enum.
        pausedItemList = new HashSet<ItemType>(new ItemEqualityComparer());

        this.data = new Data();

        // The power network manager is a component on a fresh GameObject, which keeps it outside
        // this object's hierarchy. ClearGameState only clears it and never recreates it.
        this.powerNetworkManager = (new GameObject()).AddComponent<PowerNetworkManager>();
        this.powerNetworkManager.gameObject.name = "Power Network Manager";
        
        if (DebugCommands.noRes) {
            this.ignoreResearchRequirements = true;
        }
        this.sharedInventory = new ItemList();

		PrefabManager.Instance.LoadItemPrefabs();

        BuildingManager.Instance.InitializeBuildings();

        MaterialManager.Instance.LoadPhysicalItemMaterials();

        this.crafting = new Crafting();

		this.economyTracker = new EconomyTracker();

		this._playerInventory = new ItemList();
		this.researchInventory = new ItemList();

		// Four empty GameObjects act as parents that group terrain, navigation nodes, item sources
		// and structures in the scene.
		GameObject go = new GameObject();
		go.name = "Terrain";
		this.terrainParent = go.transform;

		GameObject go2 = new GameObject();
		go2.name = "Navigation Nodes";
		this.nodeParent = go2.transform;
        
		GameObject go3 = new GameObject();
		go3.name = "Item Sources";
		this.itemSourceParent = go3.transform;

		GameObject go4 = new GameObject();
		go4.name = "Structures";
		this.structureParent = go4.transform;

		this.researchPurchased = new List<ItemType>();
		this.researchCompleted = new ItemList();
        obsoleteResearchList = new List<ItemType>();
	}

	/// <summary>
	/// The stale recalculations run before the pause check, so the inventory and happiness views
	/// stay current even while time is stopped. Snapshots and the save-stale flag advance only when
	/// unpaused and in game.
	/// </summary>
	private void Update () {
        if (this.isSharedInventoryStale) {
            this.RecalcSharedInventory();
        }
        if (tutorialAssessCountdown > 0) {
            // While a modal menu is open the countdown is held at two seconds, so the tutorial is
            // judged only after the player has had two uninterrupted seconds of menu time.
            if (Menu.Instance.IsShowingModalMenu()) {
                tutorialAssessCountdown = 2;
            }
            else {
                tutorialAssessCountdown -= TimeManager.deltaMenuTime;
                if (tutorialAssessCountdown <= 0) {
                    this.tutorialManager.AssessState();
                }
            }
        }
        if (this.isHappinessStale) {
			this.CalcHappinessMetadata();
        }

        if (TimeManager.isPaused) {
            return;
        }
        this.isSaveFileStale = true;
        if (!(gameState == GameState.InGame)) {
            return;
        }
        this.snapshotCountdown -= TimeManager.deltaGameTime;
        // Example: with a 10 s interval and a countdown of 0.3 s, a 0.5 s frame leaves -0.2.
        // Adding the interval gives 9.8, so the schedule does not drift.
        if (this.snapshotCountdown <= 0) {
            this.snapshotCountdown += EconomyTracker.SnapshotInterval;
            EconomyTracker.TakeSnapshotAndAdvance();
            InspectionPanel productionChartPanel = Menu.Instance.productionChartPanel;
            // The chart is redrawn only when visible. A hidden panel picks up the new snapshot
            // whenever it next draws.
            if (productionChartPanel.IsVisible()){
                productionChartPanel.UpdateProductionDisplay();
            }
        }
    }

	#region economy

    /// <summary>
    /// Only currency entries with a positive count are credited, to the player inventory under
    /// target 0. Goods in the same list are ignored here; AddToShared places them.
    /// </summary>
    public void EarnCurrencyFromList(ItemList costList)
    {
        foreach (KeyValuePair<ItemType, int> keyValuePair in costList.items)
        {
            if (!Item.IsCurrency(keyValuePair.Key) || keyValuePair.Value <= 0)
            {
                continue;
            }
            this.ModifyPlayerResource(0u, keyValuePair.Key, keyValuePair.Value);
            this.isSharedInventoryStale = true;
        }
    }

    /// <summary>
    /// Same filter as EarnCurrencyFromList, but each amount is removed. Unlike the overload below,
    /// this one does not skip the spend in creative mode.
    /// </summary>
    public void SpendCurrencyFromList(ItemList costList)
    {
        foreach (KeyValuePair<ItemType, int> keyValuePair in costList.items)
        {
            if (!Item.IsCurrency(keyValuePair.Key) || keyValuePair.Value <= 0)
            {
                continue;
            }
            this.ModifyPlayerResource(0u, keyValuePair.Key, -1 * keyValuePair.Value);
            this.isSharedInventoryStale = true;
        }
    }
    /// <summary>
    /// In creative mode nothing is spent. Otherwise each positive currency cost is charged against
    /// the given target, which EconomyTracker.Log receives for attribution.
    /// </summary>
    public void SpendCurrencyFromList(uint target, List<ItemCount> costList)
    {
        if (GameManager.Instance.creativeMode) {
            return;
        }
		foreach (var cost in costList)
        {
	        ItemType costItemType = cost.itemType;
	        if (!Item.IsCurrency(costItemType) || cost.count <= 0)
	        {
		        continue;
	        }
            this.ModifyPlayerResource(target, costItemType, -1 * cost.count);
            this.isSharedInventoryStale = true;
        }
    }

	/// <summary>
	/// Refunds each upgrade recipe once per level applied. Example: two levels with a per-level
	/// cost list of three entries refunds list[0] and list[1]. Levels past the end of the list
	/// refund nothing. Recipes without per-level costs refund the base recipe inputs once per
	/// level.
	/// </summary>
	public void RefundUpgrades(Building b)
	{
		if (b.upgradeList == null)
		{
			return;
		}
		foreach (KeyValuePair<RecipeType, int> keyValuePair in b.upgradeList)
		{
			RecipeType key = keyValuePair.Key;
            if (Data.Instance.upgradeLevels.TryGetValue(key, out var list))
            {
                for (int j = 0; j < keyValuePair.Value; j++)
                {
                    if (j < list.Count)
                    {
                        this.AddToShared(list[j]);
                    }
                }
            }
            else
            {
                Recipe recipe1 = Crafting.GetRecipe(keyValuePair.Key);
                if (recipe1 == null)
                {
                    Debug.LogWarning("Could not find base recipe " + keyValuePair.Key);
                }
                else
                {
                    for (int k = 0; k < keyValuePair.Value; k++)
                    {
                        this.AddToShared(recipe1.inputs);
                    }
                }
            }
		}
	}

	/// <summary>
	/// Currencies are credited first. Of the remaining entries only plain goods, not filter,
	/// utility, research or upgrade items, go into the displayed base's inventory. The base is told
	/// about the change once after the loop instead of once per item.
	/// </summary>
	public void AddToShared(ItemList costList)
	{
        this.EarnCurrencyFromList(costList);
		bool addedGoods = false;
		foreach (KeyValuePair<ItemType, int> cost in costList.items)
		{
			ItemType key = cost.Key;
			if (!Item.IsCurrency(key) && !Item.IsFilter(key) && !Item.IsUtility(key) && !Item.IsResearch(key) && !Item.IsUpgrade(key))
			{
				if (null != this.baseToDisplay)
				{
					this.baseToDisplay.inventory.AddItem(key, cost.Value, SlotFilter.None);
				}
				addedGoods = true;
			}
		}
		if (addedGoods) {
			
			if (null != this.baseToDisplay) {
                this.baseToDisplay.OnInventoryChanged(InventoryChangeMode.Add);
            }
			this.isSharedInventoryStale = true;
		}
	}

	/// <summary>
	/// Currency costs are charged first. Every other entry except population size is then taken
	/// from buildings that use the shared inventory, in dictionary iteration order, so which
	/// building loses stock depends on that order.
	/// </summary>
	public void SubtractFromShared(ItemList costList)
	{
        this.SpendCurrencyFromList(costList);
		ItemList goodsToRemove = new ItemList();
		List<ItemCount> removedGoods = new List<ItemCount>();
		bool hasGoodsToRemove = false;
		foreach (KeyValuePair<ItemType, int> cost in costList.items)
		{
			if (!Item.IsCurrency(cost.Key) && cost.Key != ItemType.UtilityPopulationSize)
			{
				hasGoodsToRemove = true;
				goodsToRemove.AddItem(cost.Key, cost.Value);
			}
		}
		if (!hasGoodsToRemove)
		{
			return;
		}
		// Collected so that each affected building gets a single OnInventoryChanged call after all
		// removals, even when several goods came out of it.
		List<Building> changedBuildings = new List<Building>();
		foreach (KeyValuePair<BuildingType, HashSet<Building>> buildingsOfType in BuildingManager.Instance.buildings.dictionary)
		{
			foreach (Building building in buildingsOfType.Value)
			{
				if (building.inventory.usesSharedInventory)
				{
					foreach (KeyValuePair<ItemType, int> goodsLeft in goodsToRemove.items)
					{
						if (goodsLeft.Value != 0)
						{
							// Takes from each shared building only what it holds. The rest stays
							// in goodsToRemove for the next building. If the buildings together hold
							// less than the cost, the shortfall is dropped without any error.
							int count = Mathf.Min(goodsLeft.Value, building.inventory.Count(goodsLeft.Key));
							if (count > 0)
							{
								building.inventory.RemoveItem(goodsLeft.Key, count);
								removedGoods.Add(new ItemCount(goodsLeft.Key, count));
							}
						}
					}
					// Removals are collected first and applied to goodsToRemove after the inner loop,
					// because goodsToRemove is being enumerated there. Changing it inside that loop
					// would break the enumeration.
					if (removedGoods.Count > 0)
					{
						foreach (ItemCount itemCount in removedGoods)
						{
							goodsToRemove.RemoveItem(itemCount.itemType, itemCount.count);
						}
						removedGoods.Clear();
						if (!changedBuildings.Contains(building))
						{
							changedBuildings.Add(building);
						}
					}
				}
			}
		}
		foreach (Building changedBuilding in changedBuildings)
		{
			changedBuilding.OnInventoryChanged(InventoryChangeMode.Remove);
		}
		this.isSharedInventoryStale = true;
	}
	#endregion

	#region Inventory
	/// <summary>
	/// Rebuilds the view from scratch by summing every filled slot of every shared-inventory
	/// building. Example: two crates holding 5 and 3 wood give a shared count of 8. Incremental
	/// updates are never made, so a missed event cannot leave the sum off.
	/// </summary>
	public void RecalcSharedInventory()
	{
		this.sharedInventory.Clear();
		foreach (KeyValuePair<BuildingType, HashSet<Building>> keyValuePair in BuildingManager.Instance.buildings.dictionary)
		{
			foreach (Building building in keyValuePair.Value)
			{
				if (building.inventory.usesSharedInventory)
				{
					foreach (ItemSlot itemSlot in building.inventory.itemSlotList.itemSlots)
					{
						if (itemSlot.itemCount > 0)
						{
							this.sharedInventory.AddItem(itemSlot.filledItemType, itemSlot.itemCount);
						}
					}
				}
			}
		}
        // Currency totals are copied from the player inventory, so the shared list also reports
        // coins, though CanPlayerAfford reads coins from the player inventory directly.
        foreach (ItemType currency in Data.Instance.currencies) {
            this.sharedInventory.AddItem(currency, this._playerInventory.Count(currency));
        }
        Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.playerInventoryPanel.isStale = true;
        Menu.Instance.contextInventoryPanel.isStale = true;
        this.isSharedInventoryStale = false;
        // During loading the tutorial is not told about inventory changes. OnGameObjectsLoaded
        // calls this method while isLoading is still true for the same reason.
        if (!GameManager.isLoading) {
            this.tutorialManager.OnSharedInventoryChanged();
        }
        if (null != this.baseToDisplay) {
            this.baseToDisplay.TestAlertState();
        }
	}

    /// <summary>
    /// Picks one of three paths by item kind: infinite research is capped and can complete, finite
    /// research is added one unit at a time until it completes, and everything else goes to the
    /// player inventory. A count of zero changes nothing and raises no events.
    /// </summary>
    public void ModifyPlayerResource(uint target, ItemType type, int count) {
        if (count == 0) {
            return;
        }

        if (Item.IsInfiniteResearch(type)) {
            // Example: a cap of 10 with 8 held and count 5 gives safeCount 2. The total reaches 10
            // and the research completes. The other 3 units are discarded. Negative counts never
            // remove infinite research.
            int remaining = Research.MaxCountForResearchType(type) - this.researchInventory.Count(type);
            int safeCount = Mathf.Min(count, remaining);
            if (safeCount > 0) {
                this.researchInventory.AddItem(type, safeCount);
                if (this.researchInventory.Count(type) >= Research.MaxCountForResearchType(type)) {
                    Research.SetCompleted(type);
                    this.OnCompletedResearch(type, this.researchCompleted.Count(type));
                    obsoleteResearchList.Add(type);
                    GameManager.IsObsoleteResearchFlagged = true;
                }
                Menu.Instance.OnResearchAdded();
                if (this.onResearchChangedDelegate != null) {
                    this.onResearchChangedDelegate(type);
                }
            }
        } else if (Item.IsResearch(type)) {
            bool anyChange = false;
            // Adding one unit at a time lets completion fire at the exact unit that reaches the
            // maximum. Example: maximum 3, 2 held, count 4 adds one unit, completes, and the loop
            // stops with 3 units unused.
            for (; count > 0 && !Research.IsCompleted(type); count--) {
                anyChange = true;
                this.researchInventory.AddItem(type, 1);
                if (this.researchInventory.Count(type) >= Research.MaxCountForResearchType(type))
                {
                    Research.SetCompleted(type);
                    this.OnCompletedResearch(type, 1);
                }
            }
            if (anyChange) {
                Menu.Instance.OnResearchAdded();
                if (this.onResearchChangedDelegate != null) {
                    this.onResearchChangedDelegate(type);
                }
            }
            else if (Research.IsCompleted(type)) {
                Debug.LogWarning("Tried to increment obsolete research!");

                obsoleteResearchList.Add(type);
                GameManager.IsObsoleteResearchFlagged = true;
            }
        } else {
            // Stars are recorded in the research inventory and then, by the next branch, also in
            // the player inventory, so they are counted in both.
            if (type == ItemType.Star && count > 0) {
                this.researchInventory.AddItem(type, count);
                Menu.Instance.inventoryPanel.isShowingStarsInsteadOfBase = true;
            }
            if (count > 0) {
                this._playerInventory.AddItem(type, count);
                BuildingManager.Instance.CheckForExternalRecipeActivation();
                // Platform stats are skipped while loading, so restoring a save does not count its
                // coins as newly earned.
                if (Item.IsCurrency(type) && !isLoading)
                {
                    if (type == ItemType.Gold)
                        Platform.Instance.AddStat(StatType.YellowCoinsEarned, count);
                    else if (type == ItemType.RedCoin)
                        Platform.Instance.AddStat(StatType.RedCoinsEarned, count);
                    else if (type == ItemType.BlueCoin)
                        Platform.Instance.AddStat(StatType.BlueCoinsEarned, count);
                    else if (type == ItemType.PurpleCoin)
                        Platform.Instance.AddStat(StatType.PurpleCoinsEarned, count);
                }
            } else if (count < 0) {
                this._playerInventory.RemoveItem(type, -count);
            }

            EconomyTracker.Log(target, type, count);
            
            this.isSharedInventoryStale = true;
            Menu.Instance.inventoryPanel.isStale = true;
            Menu.Instance.OnMainInventoryChanged();
            // The base-level panel is refreshed only when the changed item feeds the recipe it is
            // showing.
            if (this.recipeToDisplay != null && this.recipeToDisplay.uniqueInputs.Contains(type))
            {
                Menu.Instance.baseLevelPanel.UpdateProgress();
            }
        }
    }
    #endregion

    #region Initializers

    public void LoadDisplayRecipe()
    {
        this.recipeToDisplay = null;
    }
    

    

    /// <summary>
    /// Clears the current map, then loads the file named in the LastSavedGame preference. isLoading
    /// is raised before the load. On any result other than OK an error message is shown and OK
    /// leads back to the welcome menu.
    /// </summary>
    public void LoadDefault() {
        GameManager.ClearMap();
        var mostRecentFileName = PlayerPrefs.GetString("LastSavedGame");

        Debug.Log("Loading default " + mostRecentFileName);

        GameManager.isLoading = true;
        FileSource loadSource = Platform.Instance.GetFileSource();

        LoadResult result = FileManager.TryLoad(mostRecentFileName, loadSource);
        if (result != LoadResult.OK) {
            Menu.Instance.modalMessagePanel.ShowOKMessage(TextDisplay.LabelForLoadResult(result), MenuFunction.Welcome);
        }
    }

	/// <summary>
	/// Regenerates blocks from the current map parameters and then redraws the textures of every
	/// terrain chunk, which must come after the blocks exist.
	/// </summary>
	public void RebuildTerrain()
	{
		BlockManager.Instance.BuildMapWithCurrentParameters();
		foreach (KeyValuePair<Coord, TerrainContainer> keyValuePair in TerrainManager.Instance.terrainDictionary)
		{
			keyValuePair.Value.DrawProceduralTerrainTextures();
		}
	}

    #endregion


    #region Implicit Game Start

    public void ShowCreateScreen() {
        Menu.Instance.createGameMenu.ShowInitial();
        CameraManager.Instance.welcomeAnimation.targetState = false;
        GameManager.instance.gameState = GameState.MapEditor;
    }

	/// <summary>
	/// Builds a medium plains-and-rivers map with no base region and no flattened origin, adds
	/// terrain entities and water, and draws it. It does not change gameState or create a session.
	/// </summary>
	public void CreateDummyMap()
	{
        BlockManager.Instance.generateMapWithBaseRegion = false;
        BlockManager.Instance.flattenOrigin = false;
		Biome biome = new Biome(BlockManager.Instance.GetStackPlainsAndRivers());
        BlockManager.Instance.GenerateRandomMap(biome, null, MapSizeType.Medium);
		BlockManager.Instance.AddAllTerrainEntities();
		TerrainManager.SetWaterPlaneState(true);
		foreach (KeyValuePair<Coord, TerrainContainer> keyValuePair in TerrainManager.Instance.terrainDictionary)
		{
			keyValuePair.Value.DrawProceduralTerrainTextures();
		}
	}

	/// <summary>
	/// Prepares a newly generated map for play: it resets session counters, places entities, water
	/// and meshes, creates the base if a base region was generated, sets the default hotbars and
	/// starting research, and then runs OnGameObjectsLoaded. With debugResourceGen, every step
	/// after entity placement except OnGameObjectsLoaded is skipped.
	/// </summary>
	public void FinalizeCreatedMapAndBeginGame() {
        GameManager.isLoading = true;
        tutorialManager = new TutorialManager(); // important to re-initialize!
        this.allowTerrainPurchases = true;
        TerrainManager.Instance.chunksPurchased = 0;
        this.mapCreateVersion = ChangeNotes.GameVersionFloat;
        Crafting.InitializeForGame();
        AutoMover.CalcBeltSpeed();
        
        BlockManager.Instance.AddAllTerrainEntities();
        if (DebugCommands.debugResourceGen) {
            OnGameObjectsLoaded();
            return;
        }
        BlockManager.Instance.AddTerrainWater();

        BlockManager.Instance.CalculateAllMetadataAndMeshes();
        
        TerrainManager.Instance.CreateRevealTriggersForMissingTerrain();

        if (BlockManager.Instance.generateMapWithBaseRegion) {
            BlockManager.Instance.CreateBuildingFromCursor(BuildingType.Base, BlockManager.Instance.baseOrigin, 0);
        }
        this.InitDefaultInventoryHotbar();
        this.InitDefaultActionHotbar();
        Menu.Instance.hotbarPanel.Show();
        // Starting research is granted before OnGameObjectsLoaded so the tutorial's locked state
        // and the action buttons already reflect it.
        this.LoadStartingResearch();
        this.OnGameObjectsLoaded();
	}

	/// <summary>
	/// Thirteen default entries. OnGameObjectsLoaded pads the list with ItemType.None up to
	/// InventoryPanel.InventoryHotbarSize.
	/// </summary>
	public void InitDefaultInventoryHotbar() {
        inventoryHotbarItems.Clear();
        inventoryHotbarItems.Add(ItemType.Wood);
        inventoryHotbarItems.Add(ItemType.Plank);
        inventoryHotbarItems.Add(ItemType.Stone);
        inventoryHotbarItems.Add(ItemType.StoneSlab);
        inventoryHotbarItems.Add(ItemType.IronPlate);
        inventoryHotbarItems.Add(ItemType.ReinforcedPlank);
        inventoryHotbarItems.Add(ItemType.Cloth);
        inventoryHotbarItems.Add(ItemType.Leather);
        inventoryHotbarItems.Add(ItemType.WoodWheel);
        inventoryHotbarItems.Add(ItemType.IronWheel);
        inventoryHotbarItems.Add(ItemType.Gear);
        inventoryHotbarItems.Add(ItemType.EnchantedIronPlate);
        inventoryHotbarItems.Add(ItemType.Omnistone);
    }

    /// <summary>
    /// Appends four preset bars without clearing the list. ClearGameState empties it beforehand, so
    /// the slot numbers assigned below start again at 1. The first preset is loaded into the hotbar
    /// at once.
    /// </summary>
    public void InitDefaultActionHotbar() {
        this.hotbarConfigRecords.Add(new HotbarConfigRecord(new object[] {ItemType.Worker, StructureType.FootPath, StructureType.Chute, BuildingType.Lodge, BuildingType.LumberMill, BuildingType.Crate, BuildingType.Barn, CursorTool.BlockUp}));
        
        this.hotbarConfigRecords.Add(new HotbarConfigRecord(new object[] {BuildingType.Farm, BuildingType.GrainMill, BuildingType.Forester, BuildingType.LumberMill, BuildingType.Pasture, BuildingType.Workshop, BuildingType.Barn, BuildingType.Silo}));
        
        this.hotbarConfigRecords.Add(new HotbarConfigRecord(new object[] {StructureType.FootPath, StructureType.Chute, StructureType.Road, StructureType.ConveyorBeltCloth, StructureType.SupportHalf, StructureType.HalfSupportRamp, StructureType.SupportWalkable, StructureType.WoodBridge}));
        
        this.hotbarConfigRecords.Add(new HotbarConfigRecord(new object[] {StructureType.ManaPipe, BuildingType.Crusher, BuildingType.EnchantedForge, BuildingType.Extractor, BuildingType.Diffuser, BuildingType.Recharger}));

        for (int i = 0; i < hotbarConfigRecords.Count; i++) {
            hotbarConfigRecords[i].assignedSlot = i + 1;
        }
        Menu.Instance.hotbarPanel.LoadConfigRecord(hotbarConfigRecords[0]);

        if (BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base) > 0)
        {
            Menu.Instance.hotbarPanel.Show();
        }
    }




    #endregion


    #region Upkeep

	/// <summary>
	/// Population is recounted before the unlock check, since new unlocks may depend on the agent
	/// count.
	/// </summary>
	public void OnCraftedAgent(ItemType unitType)
	{
        this.CalculatePopulation();
        List<Notification> followUpNotifications = tutorialManager.NewUnlockNotifications();
        if (null != followUpNotifications) {
            Notification parentNotification = new Notification(TextDisplay.Text("MessageNewUnlocksAvailable"));
            parentNotification.subNotifications = followUpNotifications;
            Menu.Instance.notificationPanel.PlayOrQueueNotification(parentNotification);
        }
        if (!GameManager.isLoading) {
            GameManager.Instance.tutorialManager.OnSpawnedAgent(unitType);
        }
    }

	public void OnRemoveAgent(ItemAgent agent)
	{
		this.CalculatePopulation();
	}

    /// <summary>
    /// Only shows the victory panel and marks the save stale. Play is not stopped here.
    /// </summary>
    public void DeclareVictory() {
        Menu.Instance.victoryPanel.Show();
        
        isSaveFileStale = true;
    }

    /// <summary>
    /// Population is recalculated before happiness and both before the unlock check, so the
    /// notifications reflect the upgraded building.
    /// </summary>
    public void OnPlayerUpgradedBuilding(Building b) {
        this.CalcPopulationMetadata();
        this.CalcHappinessMetadata();
		Menu.Instance.inventoryPanel.isStale = true;

		Menu.Instance.selectionPanel.Refresh();
        List<Notification> followUpNotifications = tutorialManager.NewUnlockNotifications();
        if (null != followUpNotifications) {
            Notification parentNotification = new Notification(TextDisplay.Text("MessageNewUnlocksAvailable"));
            parentNotification.subNotifications = followUpNotifications;
            Menu.Instance.notificationPanel.PlayOrQueueNotification(parentNotification);
        }
        
        BlockManager.Instance.PlayTargetingParticles(b);
        isSaveFileStale = true;
        if (!GameManager.isLoading) {
            this.tutorialManager.OnUpgradedBuilding(b.type);
        }
    }

    /// <summary>
    /// For a new base this sets it as the displayed base, spawns four starting workers, applies the
    /// starting base level and adds the starting resources. Houses only flag the house network as
    /// stale. All buildings then have population and happiness recomputed and unlock notifications
    /// checked.
    /// </summary>
    public void OnPlayerCreatedBuilding(Building b) {
        isSaveFileStale = true;
        if (b.type == BuildingType.Base) {
            Instance.SetDisplayBase(b);
            // Each direction i from 0 to 3 places a worker three tiles from the base along that
            // direction, facing it. Where that tile has no navigation data, the worker's placement
            // cost is refunded to the shared inventory.
            for (int i = 0; i < 4; i++) {
                GridPos gp = b.block.Position.Offset(i).Offset(i).Offset(i);
                var navData = NavManager.Instance.GetData(gp);
                if (null != navData) {
                    AgentManager.Instance.CreateAgent(ItemType.Worker, navData).transform.rotation = GridData.RotationForDir(i);
                }
                else {
                    Instance.AddToShared(Crafting.GetCachedPlaceItemCost(ItemType.Worker));
                }
            }
            
            StartConditions startConditions;
            if (Data.Instance.startConditions.TryGetValue(this.startState, out startConditions)) {
                int startingTownLevel = startConditions.baseLevel;
                if (startingTownLevel > 0) {
                    // Applies the start preset's base level directly as an upgrade, with no cost.
                    b.SetUpgrade(RecipeType.UpgradeBase, startingTownLevel);
                }
            }
            this.LoadStartingResources();
            Menu.Instance.inventoryPanel.Show();
        }
        else if (Building.IsHouse(b.type)) {
            // Recomputed lazily elsewhere from this flag instead of rebuilding the house network
            // here.
            BuildingManager.isHouseNetworkMetadataStale = true;
        }
        
        
        

        this.CalcPopulationMetadata();
        this.CalcHappinessMetadata();
        if (Building.IsHouse(b.type) || b.type == BuildingType.Base) {
            Menu.Instance.inventoryPanel.isStale = true;
            Menu.Instance.buildActionPanel.isStale = true;
            Menu.Instance.baseLevelPanel.UpdateProgress();
        }

        List<Notification> followUpNotifications = tutorialManager.NewUnlockNotifications();
        if (null != followUpNotifications) {
            Notification parentNotification = new Notification(TextDisplay.Text("MessageNewUnlocksAvailable"));
            parentNotification.subNotifications = followUpNotifications;
            Menu.Instance.notificationPanel.PlayOrQueueNotification(parentNotification);
        }
        
        if (!GameManager.isLoading) {
            this.tutorialManager.OnCreatedBuilding(b.type);
        }
        this.LoadDisplayRecipe();
        // After placing a base or any of the four temples, the build panel's select action runs.
        if (b.type == BuildingType.Base || b.type == BuildingType.FireTemple || b.type == BuildingType.WaterTemple || b.type == BuildingType.EarthTemple || b.type == BuildingType.AirTemple) {
            Menu.Instance.buildActionPanel.OnSelectPressed();
        }
        CustomCursor.Instance.forceTargetRefresh = true;
	}
    
    public void OnPlayerRemovedBuilding(Building b) {
        this.CalcPopulationMetadata();
        this.CalcHappinessMetadata();
        Menu.Instance.inventoryPanel.isStale = true;
    }

    /// <summary>
    /// Sums the happiness that every house currently provides and derives the modifier. The full
    /// sweep over all buildings runs only if the modifier actually changed.
    /// </summary>
    public void CalcHappinessMetadata() {
        this.happinessProvided = 0;
        foreach (var house in BuildingManager.Houses()) {
            this.happinessProvided += house.currentHappinessProvided;
        }
        var originalModifier = this.happinessProductionModifier;
        this.CalculateHappinessModifier();
        if (this.happinessProductionModifier != originalModifier) {
            CalcAllStaticProductionModifiers();
        }

        this.isHappinessStale = false;
        Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.goodsSupplyPanel.isStale = true;
        this.tutorialManager.OnHappinessChanged();
    }

    private void CalcAllStaticProductionModifiers() {
        foreach (KeyValuePair<BuildingType, HashSet<Building>> keyValuePair in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building building in keyValuePair.Value)
            {
                building.CalcStaticProductionModifier();
            }
        }
    }

    /// <summary>
    /// Population is the sum of three parts: each agent's placement population cost, the workers
    /// assigned to active buildings (also kept in buildingPopulation), and each rail cart's
    /// placement population cost. Inactive buildings contribute nothing.
    /// </summary>
    void CalculatePopulation()
	{
		this.populationCurrent = 0;
        this.buildingPopulation = 0;
		foreach (ItemAgent itemAgent in AgentManager.Instance.agents)
		{
			this.populationCurrent += Crafting.GetCachedPlaceItemCost(itemAgent.type).Count(ItemType.UtilityPopulationSize);
		}
		foreach (KeyValuePair<BuildingType, HashSet<Building>> keyValuePair in BuildingManager.Instance.buildings.dictionary)
		{
			foreach (Building building in keyValuePair.Value)
			{
                if (!building.isInactive) {
                    this.buildingPopulation += building.workersAssigned;
                }
			}
		}
        this.populationCurrent += this.buildingPopulation;

        foreach (RailCart railCart in AgentManager.Instance.railCarts) {
            this.populationCurrent += Crafting.GetCachedPlaceItemCost(railCart.type).Count(ItemType.UtilityPopulationSize);
        }

        Menu.Instance.inventoryPanel.isStale = true;
    }

    /// <summary>
    /// Expects happinessRewards sorted by ascending threshold. Example: rewards (100, 0.1) and
    /// (500, 0.2) with happiness 300 give 0.1, because the loop stops at the first threshold not
    /// yet reached and keeps the previous value.
    /// </summary>
    public void CalculateHappinessModifier() {
        this.happinessProductionModifier = 0;
        float newValue = 0;
        
        for (int i = 0; i < Data.Instance.happinessRewards.Count; i++) {
            var keyValuePair = Data.Instance.happinessRewards[i];
            if (this.happinessProvided < keyValuePair.Key) {
                this.happinessProductionModifier = newValue;
                return;
            }
            newValue = keyValuePair.Value;
        }
        this.happinessProductionModifier = newValue;
        // Reached only when every threshold is met. Integer division adds 0.2 per whole 1000 above
        // 5000. Example: happiness 7500 gives 2500 / 1000 = 2, so the modifier grows by 0.4.
        int happinessAboveThreshold = this.happinessProvided - 5000;
        this.happinessProductionModifier += happinessAboveThreshold / 1000 * 0.2f;
    }

    /// <summary>
    /// With no displayed base the house limit is 0. Otherwise it is the Lodge maximum for the
    /// current base level.
    /// </summary>
    public void CalcHouseMax()
    {
        if (null == this.baseToDisplay) {
            this.houseMax = 0;
            return;
        }
        this.houseMax = MaxForBuildingType(BuildingType.Lodge);
    }

	/// <summary>
	/// Looks up the per-level maximum for the type using the base's upgrade level. A level past the
	/// table end uses the last entry. Example: a five-entry table at level 7 returns entry 4. A
	/// Base always returns 1. Creative mode, a missing or empty table, or a negative level return
	/// -1.
	/// </summary>
	public int MaxForBuildingType(BuildingType b)
    {
        if (BuildingType.Base == b) {
            return 1;
        }
        if (creativeMode) {
            return -1;
        }
        int baseLevel = 0;
        if (null != this.baseToDisplay) {
            baseLevel = this.baseToDisplay.LevelOfUpgrade(RecipeType.UpgradeBase);
        }
        if (baseLevel < 0 || !Data.Instance.buildingMaximums.TryGetValue(b, out var maximumAtEachLevel)) {
            return -1;
        }
        if (maximumAtEachLevel.Length == 0) {
            return -1;
        }
        // Only Lodges gain a research bonus: the HouseMaxResearch knowledge level times
        // Data.HouseMaxResearchBonus, added after the table lookup.
        int knowledgeBonus = 0;
        switch (b) {
            case BuildingType.Lodge:
                knowledgeBonus = Research.LevelOfKnowledge(ItemType.KnowledgeHouseMax) *
                                 Data.HouseMaxResearchBonus;
                break;
        }
        if (baseLevel >= maximumAtEachLevel.Length) {
            return maximumAtEachLevel[maximumAtEachLevel.Length - 1] + knowledgeBonus;
        }

        return maximumAtEachLevel[baseLevel] + knowledgeBonus;
    }

    public void CalcHouseCurrent() {
        this.houseCurrent = BuildingManager.Instance.NumBuildingsOfType(BuildingType.Lodge);
    }

    /// <summary>
    /// Starts from the baseline capacity, which drops to zero once baseLevel reaches 9, then adds
    /// each Lodge's capacity. The foreach casts every Lodge entry to House. baseLevel must already
    /// be current, which CalcPopulationMetadata ensures.
    /// </summary>
    public void CalcPopulationMax() {
        this.populationMax = Data.BaselineWorkerCapacity;
        if (this.baseLevel >= 9) {
            this.populationMax = 0;
        }
        HashSet<Building> houseSet = BuildingManager.Instance.buildings.GetList(BuildingType.Lodge);
        if (null != houseSet) {
            foreach (House house in houseSet) {
                this.populationMax += house.CalcCapacity();
            }
        }
    }
    
    /// <summary>
    /// Checks recipe inputs in order and returns the first failure. Coins, population and happiness
    /// are checked against the player. Upgrade and agent inputs are checked against the shared
    /// inventory when their switch is on. Other goods are checked against the shared inventory with
    /// no target, or against the target's own stock otherwise.
    /// </summary>
    public static CraftResult CanAfford(Recipe r, BehaviorTarget b) {
        foreach (ItemCount itemCount in r.cachedInput) {
            if (Item.IsCurrency(itemCount.itemType)) {
                // check Gold
                if (!GameManager.CanPlayerAfford(itemCount)) {
                    return CraftResult.NotEnoughGold;
                }
            }
            else if (itemCount.itemType == ItemType.UtilityPopulationSize) {
                // check houses
               if (!GameManager.CanPlayerAfford(itemCount)) {
                    return CraftResult.NotEnoughHouses;
                }
            }
            else if (itemCount.itemType == ItemType.UtilityHappiness) {
                // check happiness
               if (!GameManager.CanPlayerAfford(itemCount)) {
                    return CraftResult.NotEnoughHappiness;
                }
            }
            else if (r.category == RecipeCategory.Upgrade && allUpgradesUseCommonInventory) {
                if (!GameManager.CanPlayerAfford(itemCount)) {
                    return CraftResult.MissingPlayerItems;
                }
            }
            else if (r.category == RecipeCategory.Agent && allAgentsUseCommonInventory) {
                if (!GameManager.CanPlayerAfford(itemCount)) {
                    return CraftResult.MissingPlayerItems;
                }
            }
            else {
                if (null == b) {
                    if (!GameManager.CanPlayerAfford(itemCount)) {
                        return CraftResult.MissingPlayerItems;
                    }
                    continue;
                }
                // check resources
                if (!(b.CanAfford(itemCount.itemType, itemCount.count))) {
                    return CraftResult.MissingBuildingItems;
                }
            }
        }
        return CraftResult.Valid;
    }

    /// <summary>
    /// Creative mode always affords. Otherwise every entry must pass the single-item check, and the
    /// first one that fails returns false.
    /// </summary>
    public static bool CanPlayerAfford(ItemList cost) {
        if (GameManager.instance.creativeMode) {
            return true;
        }

        foreach (KeyValuePair<ItemType, int> keyValuePair in cost.items) {
            if (!GameManager.CanPlayerAfford(new ItemCount(keyValuePair.Key, keyValuePair.Value))) {
                return false;
            }
        }
        return true;
    }

    public static bool CanPlayerAfford(ItemCount itemCount) {
        return GameManager.CanPlayerAfford(itemCount.itemType, itemCount.count);
    }
    
    /// <summary>
    /// Coins are read from the player inventory and happiness from happinessProvided. Population is
    /// a capacity test: 8 of 10 used with a cost of 2 passes, a cost of 3 fails. Goods use
    /// CountFilter on the cached shared inventory, which is current only after Update has handled
    /// the stale flag.
    /// </summary>
    public static bool CanPlayerAfford(ItemType itemType, int count) {
        if (GameManager.instance.creativeMode) {
            return true;
        }
        if (Item.IsCurrency(itemType)) {
            return GameManager.instance._playerInventory.Count(itemType) >= count;
        }
        if (itemType == ItemType.UtilityPopulationSize) {
            return GameManager.Instance.populationCurrent + count <= GameManager.Instance.populationMax;
        }
        if (itemType == ItemType.UtilityHappiness) {
            return GameManager.Instance.happinessProvided >= count;
        }
        return GameManager.Instance.sharedInventory.CountFilter(itemType) >= count;
    }
    
    /// <summary>
    /// Spends from the same places CanAfford checks: the shared inventory with no target or for
    /// agent and upgrade recipes when their switches are on. Trigger recipes are handled by the
    /// target. Otherwise coins are charged to the target's ID and goods come from its inventory.
    /// Population cost is never deducted, since it is a capacity.
    /// </summary>
    public static void SpendRecipe(Recipe recipe, BehaviorTarget sourceInventoryTarget) {
        if (GameManager.instance.creativeMode) {
            return;
        }

        if (null == sourceInventoryTarget) {
            GameManager.Instance.SubtractFromShared(recipe.inputs);
            return;
        }
        if (recipe.category == RecipeCategory.Agent && GameManager.allAgentsUseCommonInventory) {
            GameManager.Instance.SubtractFromShared(recipe.inputs);
            return;
        }	
        if (recipe.category == RecipeCategory.Upgrade && GameManager.allUpgradesUseCommonInventory) {
            GameManager.Instance.SubtractFromShared(recipe.inputs);
            return;
        }
        if (recipe.category == RecipeCategory.Trigger) {
            sourceInventoryTarget.SpendTriggerItems(recipe.inputs);
            return;
        }

        foreach (ItemCount itemCount in recipe.cachedInput) {
            if (Item.IsCurrency(itemCount.itemType)) {
                GameManager.Instance.ModifyPlayerResource(sourceInventoryTarget.targetID,itemCount.itemType, -1 * itemCount.count);
            }
            else if (itemCount.itemType != ItemType.UtilityPopulationSize) {
                sourceInventoryTarget.inventory.RemoveItem(itemCount.itemType, itemCount.count);
            }
        }
    }
    #endregion

    #region Reset

	/// <summary>
	/// isClearing stays true while every manager resets, which lets other code tell teardown from
	/// gameplay. Leftover highlights and selections are then emptied with a warning instead of
	/// being carried into the next map.
	/// </summary>
	public static void ClearMap()
	{
		GameManager.isClearing = true;
		RenderManager.Instance.Reset();
		BlockManager.Instance.ClearGridData();
		BuildingManager.Instance.ClearAll();
		AgentManager.Instance.ClearAll();
		NavManager.Instance.ClearAll();
        TargetManager.Instance.Reset();
		Menu.Instance.Clear();
        EconomyTracker.Instance.Clear();
        GameManager.Instance.ClearGameState();
        if (TileHighlightManager.Instance.secondaryHighlights.Count > 0) {
            Debug.LogWarning("Found leftover ancillary higlights");
            TileHighlightManager.Instance.secondaryHighlights.Clear();
        }
        if (CustomCursor.Instance.selectedWorldEntities.worldEntities.Count > 0) {
            Debug.LogWarning("Found leftover selections");
            CustomCursor.Instance.selectedWorldEntities.worldEntities.Clear();
        }
        if (CustomCursor.Instance.highlightedWorldEntities.worldEntities.Count > 0) {
            Debug.LogWarning("Found leftover highlights");
            CustomCursor.Instance.highlightedWorldEntities.worldEntities.Clear();
        }
        GameManager.isClearing = false;
        GameManager.instance.isMapDisplayed = false;
	}

    public void SetDisplayBase(Building b) {
        this.baseToDisplay = b;
    }

	/// <summary>
	/// Returns the session fields to their starting values and unpauses time. gameState is left
	/// unchanged. tutorialManager can still be null before the first game starts, hence the guard.
	/// </summary>
	public void ClearGameState()
	{
        this.hotbarConfigRecords.Clear();
        this.pausedItemList.Clear();
        this.SetDisplayBase(null);
        this.baseToDisplay = null;
        this.populationMax = 0;
        this.populationCurrent = 0;
        this.happinessProvided = 0;
		
		TimeManager.isMenuPaused = false;
        TimeManager.isManuallyPaused = false;

        this.allowTerrainPurchases = true;
		TerrainManager.Instance.chunksPurchased = 0;
        if (null != this.tutorialManager) {
            this.tutorialManager.Reset();
        }
        this._playerInventory.Clear();
        this.researchInventory.Clear();
        this.sharedInventory.Clear();
        this.currentFileSource = FileSource.None;
        GameManager.Instance.currentFileName = null;
        this.isRestoredFromAutosave = false;
        this.powerNetworkManager.Clear();

        this.researchPurchased.Clear();
        this.researchCompleted.Clear();
	}

	/// <summary>
	/// Starting research is marked purchased and completed directly, without OnCompletedResearch,
	/// so it raises no notifications and does not count toward the research stat.
	/// </summary>
	private void LoadStartingResearch()
	{
        StartConditions startConditions;
        if (Data.Instance.startConditions.TryGetValue(startState, out startConditions) && startConditions.startingResearch != null){
			foreach (var research in startConditions.startingResearch) {
                this.researchPurchased.Add(research);
                Research.SetCompleted(research);
			}
		}
	}
	/// <summary>
	/// Coins go to the player inventory. All other starting items go into the displayed base. The
	/// shared view is rebuilt at once instead of waiting for Update, so later steps in the same
	/// frame see the new totals.
	/// </summary>
	private void LoadStartingResources()
	{
        ItemList startingResources = Instance.StartingResources();
        this.EarnCurrencyFromList(startingResources);

        if (null != this.baseToDisplay) {
            foreach (var ownedItem in startingResources.items) {
                if (Item.IsCurrency(ownedItem.Key)) {
                    continue;
                }
                baseToDisplay.inventory.AddItem(ownedItem.Key, ownedItem.Value, SlotFilter.None);
            }
        }
        RecalcSharedInventory();
    }

    /// <summary>
    /// With no start conditions for the current state, or none with resources, the fallback is 10
    /// wood and 10 gold.
    /// </summary>
    public ItemList StartingResources()
	{
		ItemList resources = new ItemList();
        
        StartConditions startConditions;
        if (Data.Instance.startConditions.TryGetValue(startState, out startConditions) && startConditions.startingResources != null)
        {
            resources.AddList(startConditions.startingResources);
		}
		else
		{
			resources.AddItem(ItemType.Wood, 10);
			resources.AddItem(ItemType.Gold, 10);
		}
		return resources;
	}
    #endregion

    #region Research Management
	/// <summary>
	/// A recipe counts as obsolete when any of its outputs is a research type queued in
	/// obsoleteResearchList.
	/// </summary>
	public bool IsObsoleteResearch(RecipeInstance recipeInstance)
	{
		foreach (ItemCount itemCount in recipeInstance.outputs)
		{
			if (obsoleteResearchList.Contains(itemCount.itemType))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Deactivates the matching research recipe at every School and redraws any action panel
	/// showing that school. The flag is cleared even when there are no schools.
	/// </summary>
	public void RemoveObsoleteResearch()
	{
		HashSet<Building> list = BuildingManager.Instance.buildings.GetList(BuildingType.School);
		if (null != list)
		{
			foreach (ItemType itemType in this.obsoleteResearchList)
			{
				RecipeType recipeType = Research.ResearchTypeForKnowledgeItem(itemType);
				foreach (Building building in list)
				{
					if (building.IsRecipeTypeAssigned(recipeType))
					{
						building.SetActiveRecipe(recipeType, false);
						Menu.Instance.actionButtonPanel.RedrawIfDisplaying(building);
					}
				}
			}
		}
		GameManager.IsObsoleteResearchFlagged = false;
	}

    private void ShowResearchCompleteMessage() {
    }

	/// <summary>
	/// Queues the type as obsolete and, for infinite research, recomputes the speeds or limits it
	/// affects. It then builds a completion notification with any new unlocks attached, counts the
	/// stat, refreshes the open research panels and, if enabled, queues a matching pro tip.
	/// </summary>
	public void OnCompletedResearch(ItemType type, int level){
		obsoleteResearchList.Add(type);
		GameManager.IsObsoleteResearchFlagged = true;
		if (Item.IsInfiniteResearch(type)){
			this.CalcAllStaticProductionModifiers();
			// Belt speed research recomputes the shared speed, then each belt type, then every
			// active pooled mover, so movers already in flight change speed at once.
			if (type == ItemType.KnowledgeBeltSpeed) {
                AutoMover.CalcBeltSpeed();
                if (type == ItemType.KnowledgeBeltSpeed) {
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBeltCloth);
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBelt);
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBeltMagic);
                }
				foreach (PhysicalItemMover itemMover in  AgentManager.Instance.physicalMoverPool) {
					if (itemMover.gameObject.activeInHierarchy) {
						itemMover.RecalcSpeed();
					}
				}
			}
			else if (type == ItemType.KnowledgeManaPipeSpeed) {
                AutoMover.CalcBeltSpeed();
				foreach (ManaPipeItem manaItem in AgentManager.Instance.manaPipeItemPool) {
					if (manaItem.gameObject.activeInHierarchy) {
						manaItem.RecalcSpeed();
					}
				}
			}
			else if (type == ItemType.KnowledgeOmniPipeSpeed) {
                AutoMover.CalcBeltSpeed();
			}
			else if (type == ItemType.KnowledgeHouseMax) {
				this.CalcPopulationMetadata();
			}
		}

		RecipeType recipeType = Research.ResearchTypeForKnowledgeItem(type);
		string message = TextDisplay.DescriptionForItem(type);
		string header;
		
		if (Item.IsInfiniteResearch(type)) {
			// Infinite research headers show the level now reached, read after the increment.
			var lvl = Research.LevelOfKnowledge(type);
			header = TextDisplay.LabelForLeveledKnowledge(type, lvl);
		}
		else {
			header = TextDisplay.ResearchCompletionMessage(recipeType);
			message = TextDisplay.DescriptionForItem(type);
		}
		
		Notification notification = new Notification(header, IconManager.SpriteForItem(type), null);
		notification.tutorialText = message;
        List<Notification> followUpNotifications = tutorialManager.NewUnlockNotifications();
        if (null != followUpNotifications) {
            notification.subNotifications = followUpNotifications;
        }
		Menu.Instance.notificationPanel.PlayOrQueueNotification(notification);
        Platform.Instance.AddStat(StatType.ResearchCompleted, 1);
        if (Menu.Instance.researchPanel.IsVisible()) {
            Menu.Instance.researchPanel.Refresh();
        }
        tutorialManager.OnResearchCompleted(type);
        
        if (Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups")) {
            if (ItemType.KnowledgeFarming == type) {
                
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Farming,
                    NotificationPresentationMode.SinglePopup);
            }
            else if (ItemType.KnowledgeMagicTransmission == type) {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.ManaTransmission,
                    NotificationPresentationMode.SinglePopup);
            }
            else if (ItemType.KnowledgeManaPower == type) {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.ManaPower,
                    NotificationPresentationMode.SinglePopup);
            }
            else if (ItemType.KnowledgeLogicBasic == type) {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Belts,
                    NotificationPresentationMode.SinglePopup);
            }
            else if (ItemType.KnowledgeLogicIntermediate == type) {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Logistics,
                    NotificationPresentationMode.SinglePopup);
            }
            else if (ItemType.KnowledgeRailway == type) {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Rails,
                    NotificationPresentationMode.SinglePopup);
            }
        }
        if (Menu.Instance.actionButtonPanel.IsShowingResearch()) {
            Menu.Instance.actionButtonPanel.Redraw();
        }
    }
    #endregion


    /// <summary>
    /// Order matters: baseLevel is set first because CalcPopulationMax reads it, and the house
    /// figures come before the population count.
    /// </summary>
    public void CalcPopulationMetadata() {
        if (null == this.baseToDisplay) {
            this.baseLevel = 0;
        }
        else {
            this.baseLevel = baseToDisplay.LevelOfUpgrade(RecipeType.UpgradeBase);
        }
        this.CalcHouseMax();
        this.CalcHouseCurrent();
        this.CalcPopulationMax();
        this.CalculatePopulation();
    }
    /// <summary>
    /// Finishes any new or loaded game. It sets the water plane, recomputes population, the house
    /// network and happiness, refreshes menus and alerts, pads the inventory hotbar, rebuilds the
    /// shared inventory while isLoading is still true, then clears isLoading and switches to
    /// InGame.
    /// </summary>
    public void OnGameObjectsLoaded() {
        if (DebugCommands.isCapturingTrailer || DebugCommands.debugPaintWater || useSimpleWater) {
            TerrainManager.SetWaterPlaneState(true);
            foreach (KeyValuePair<Coord, TerrainContainer> keyValuePair in TerrainManager.Instance.terrainDictionary)
            {
                keyValuePair.Value.DrawProceduralTerrainTextures();
            }
        }
        else {
            TerrainManager.SetWaterPlaneState(false);
        }

		this.CalcPopulationMetadata();
        BuildingManager.CalcHouseNetworkMetadata();
		this.CalcHappinessMetadata();
		Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.buildActionPanel.isStale = true;
        this.LoadDisplayRecipe();
		Menu.Instance.baseLevelPanel.UpdateProgress();
        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Terrain);
        Menu.Instance.UpdateOverlayStructureVisibility(StructureOverlayLayer.Steam, false);
        Menu.Instance.UpdateOverlayStructureVisibility(StructureOverlayLayer.Mana, false);
        Menu.Instance.UpdateOverlayStructureVisibility(StructureOverlayLayer.Omni, false);

        this.tutorialManager.LoadCurrentLockedState();
		foreach (KeyValuePair<BuildingType, HashSet<Building>> keyValuePair in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building building in keyValuePair.Value)
            {
                building.TestAlertState();
            }
        }

		while (this.inventoryHotbarItems.Count < InventoryPanel.InventoryHotbarSize) {
			this.inventoryHotbarItems.Add(ItemType.None);
		}
		this.RecalcSharedInventory();
        GameManager.isLoading = false;
		GameManager.instance.gameState = GameState.InGame;
		CameraManager.Instance.welcomeAnimation.JumpToState(false);
		CameraManager.Instance.CalculateCameraBounds();
        Menu.DisplayPause(TimeManager.isPaused);
        CustomCursor.Instance.Initialize();
        tutorialManager.AssessFlagsFromGameState();
        // Gives the tutorial a two-second delay before its full reassessment in Update, which
        // waits longer while a modal menu is open.
        tutorialAssessCountdown = 2f;

        tutorialManager.AssessActionButtons();
        Menu.Instance.inventoryPanel.isShowingStarsInsteadOfBase = researchInventory.Count(ItemType.Star) > 0;
        if (BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base) > 0) {
            Menu.Instance.inventoryPanel.Show();
        }
        else {
            Menu.Instance.inventoryPanel.Hide();
        }
        MusicPlayer.Instance.TryFadeOutTitleSong();

        // On the first map of a run, the tip after the last one stored in preferences is offered,
        // or the welcome tip if none is stored.
        if (Preferences.GetBoolValue("PrefInterfaceKeyLaunchTips") && !hasLoadedGameMap) {
            ProTip proTip = ProTip.Welcome;
            if (PlayerPrefs.HasKey("LastProTipIndex")) {
                proTip = TutorialManager.NextProTip((ProTip)PlayerPrefs.GetInt("LastProTipIndex"));
            }

            Menu.Instance.notificationPanel.PlayOrQueueNotification(proTip,
                NotificationPresentationMode.FirstLaunchPopup);
        }

        hasLoadedGameMap = true;
        if (DebugCommands.customGrass) {
            BlockManager.Instance.LoadDefaultGrass();
        }
    }
    /// <summary>
    /// Experience needed to reach each town level from 1 to 10. Any other level returns 1.
    /// </summary>
    public static int ExpForTownLevel(int level) {
        switch (level) {
            case 1: return 20; 
            case 2: return 50; 
            case 3: return 120; 
            case 4: return 200; 
            case 5: return 400; 
            case 6: return 1000; 
            case 7: return 2500; 
            case 8: return 5000; 
            case 9: return 10000; 
            case 10: return 25000;

        }
        return 1;
    }


    /// <summary>
    /// True when any input of the recipe is currently paused. isAnyItemPaused lets the common case
    /// return without checking any inputs.
    /// </summary>
    public bool HasPausedResourcesForRecipe(RecipeInstance recipeInstance) {
        if (!isAnyItemPaused) {
            return false;
        }
        foreach (var itemCount in recipeInstance.inputs) {
            if (pausedItemList.Contains(itemCount.itemType)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Example: with a knowledge level of 2, the bonus is three times OmnistoneUpgradeBonus, since
    /// level 0 already gives one unit.
    /// </summary>
    public float BonusPerOmnistoneLevel() {
        return Data.OmnistoneUpgradeBonus * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeOmniUpgradePower));
    }
    /// <summary>
    /// Only unpausing triggers a scan of all buildings for ProductionState.SharedInputPaused.
    /// Pausing just records the item and raises the flag.
    /// </summary>
    public void ToggleItemConsumptionPause(ItemType itemType) {
        if (pausedItemList.Contains(itemType)) {
            pausedItemList.Remove(itemType);
            isAnyItemPaused = pausedItemList.Count > 0;
            BuildingManager.ScanAllBuildingsForState(ProductionState.SharedInputPaused);
        }
        else {
            pausedItemList.Add(itemType);
            isAnyItemPaused = true;
        }
    }

    /// <summary>
    /// Only currency inputs are checked, against the player inventory. Goods inputs always pass
    /// here, and creative mode passes everything.
    /// </summary>
    public bool HasSharedResourcesForRecipe(RecipeInstance recipeInstance) {
        if (GameManager.Instance.creativeMode) {
            return true;
        }

        foreach (var itemCount in recipeInstance.inputs) {
            if (Item.IsCurrency(itemCount.itemType) && !HasSharedResource(itemCount.itemType, itemCount.count)) {
                return false;
            }
        }
        return true;
    }

    public bool HasSharedResource(ItemType currencyType, int costAmount) {
        return GameManager.instance._playerInventory.Count(currencyType) >= costAmount;
    }

    /// <summary>
    /// Calls to either overload are removed at compile time unless LOG_GAME_MANAGER is defined, so
    /// their arguments are not evaluated otherwise.
    /// </summary>
    [System.Diagnostics.Conditional("LOG_GAME_MANAGER")]
    public void Log(string s) {
        
    }
    [System.Diagnostics.Conditional("LOG_GAME_MANAGER")]
    public void Log(string s, bool print) {
        if (print) {
            Debug.Log("DEVLOG:" + s);
        }
    }
}
