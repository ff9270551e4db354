/*
 * Builds every game content table once, in the constructor: it lists the enum values, then parses
 * the static text tables into dictionaries in a fixed order that later steps rely on. Filters are
 * read first because house goods, natural resources and removal costs are derived from them.
 * Upgrade levels are read before recipes, and recipes and research before unlocks, which attach
 * requirements to existing recipes. The static lookups all read the one instance the constructor
 * stores, and recursive filter results are cached on first use. Any unknown name in a table throws
 * ArgumentException, so a misspelt entry stops construction instead of being skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's content and constants: filters, recipes, research, costs, unlocks, building and
/// structure definitions, house goods and start conditions. GameManager creates one instance at
/// startup; the tables are written as short text rows of enum names and counts, read once here.
/// </summary>
public class Data
{
	/// <summary>
	/// Assigned at the start of the constructor and read by every static member below; before a
	/// Data exists, those members throw NullReferenceException.
	/// </summary>
	private static Data instance;
	public static Data Instance { get { return instance; } }

	#region Constants

	public const string AutosaveName = "Autosave";
	// A level requirement set to this value can never be met.
	public const int Disabled = 999;
	public const int DefaultChunkSize = 32;
	public const int MaxHotbarNum = 10;
	public const int MaxSuggestionDistance = 40;

	public const int BaselineWorkerCapacity = 5;
	public const int HouseCapacityPerItem = 20;
	public const int HouseMaxResearchBonus = 2;
	public const float HouseUpgradeBonus = 0.25f;
	public const float PastureUpgradeBonus = 0.25f;
	public const float OmnistoneUpgradeBonus = 0.1f;
	public const float ElementalBoosterBonusRate = 0.25f;
	public const float GlobalProductionBonus = 0.05f;
	public const float ResearchBonusTemple = 0.1f;
	public const float ResearchBonusShrine = 0.1f;
	public const float ResearchBonusRecharger = 0.1f;

	/// <summary>
	/// Belt speeds step up by a factor of 1.5: cloth 1, metal 1.5, magic 2.25.
	/// </summary>
	public const float ConveyorBeltClothSpeed = 1f;
	public const float ConveyorBeltMetalSpeed = 1.5f;
	public const float ConveyorBeltMagicSpeed = 2.25f;
	public const float BeltMoveSpeedBonus = 0.1f;
	public const float ManaMoveSpeed = 2f;
	public const float ManaMoveSpeedBonus = 0.1f;
	public const float OmniPipeMoveSpeed = 3f;
	public const float OmniPipeMoveSpeedBonus = 0.1f;

	// Farm tiles: water and fertilizer drain per second and add this much extra growth while present.
	public const float FarmWaterDepletionRate = 0.02f;
	public const float FarmWaterBonusRate = 0.5f;
	public const float FarmFertilizerDepletionRate = 0.01f;
	public const float FarmFertilizerBonusRate = 0.5f;
	// A farmed crop yields its wild stock divided by this.
	public const int FarmedResourceFactor = 4;
	public const float CropYieldBonusFactor = 0.1f;
	public const float FisheryBonusPerWaterTile = 0.05f;

	public const int LinkResourceRangeMine = 3;
	public const int LinkResourceRangeFarm = 4;
	public const int LinkResourceRangeForester = 5;
	public const int LinkResourceRangeFishery = 4;
	public const int LinkResourceRangeEarthShrine = 4;

	public const int MarketIncludeRadius = 2;
	public const int MarketMaxBlockRadius = 12;
	/// <summary>
	/// Kept as a constant derived from the radius so the two change together; a radius of 12 gives
	/// 144.
	/// </summary>
	public const int MarketMaxBlockRadiusSqr = MarketMaxBlockRadius * MarketMaxBlockRadius;
	public const int MarketMaxPathLength = 30;

	#endregion

	#region Tables

	/// <summary>
	/// These lists hold every BuildingType, StructureType and physical or research ItemType, filled
	/// from the enum values in the constructor with None left out.
	/// </summary>
	public List<BuildingType> buildingTypes = new List<BuildingType>();
	public List<StructureType> structureTypes = new List<StructureType>();
	public List<ItemType> physicalItemTypes = new List<ItemType>();
	public List<ItemType> researchItemTypes = new List<ItemType>();
	/// <summary>
	/// Set in the constructor from fixed name lists; null until then.
	/// </summary>
	public List<ItemType> placeableItems;
	public List<ItemType> currencies;
	public List<BuildingType> marketTypes;
	/// <summary>
	/// The physical items found under FilterNaturalResource; this is the very set cached by
	/// PhysicalItemsInRecursiveFilter.
	/// </summary>
	public HashSet<ItemType> naturalResources;
	/// <summary>
	/// The natural resources plus the harvest and output filters that lead to them.
	/// </summary>
	public HashSet<ItemType> naturalResourceFilters;

	/// <summary>
	/// Direct members of each filter, sub-filters included; ItemsInFilter also adds an empty entry
	/// for any filter it is asked about that has no row.
	/// </summary>
	public Dictionary<ItemType, List<ItemType>> filterContents = new Dictionary<ItemType, List<ItemType>>();
	// Conversion filters: units each item counts for.
	public Dictionary<ItemType, Dictionary<ItemType, int>> filterConversions = new Dictionary<ItemType, Dictionary<ItemType, int>>();

	public Dictionary<RecipeType, Recipe> recipes = new Dictionary<RecipeType, Recipe>();
	public List<RecipeType> researchRecipes = new List<RecipeType>();
	/// <summary>
	/// Completion count for each knowledge item, set per research tier.
	/// </summary>
	public Dictionary<ItemType, int> researchCounts = new Dictionary<ItemType, int>();
	/// <summary>
	/// The School entry is the researchRecipes list itself, not a copy.
	/// </summary>
	public Dictionary<BuildingType, List<RecipeType>> buildingRecipes = new Dictionary<BuildingType, List<RecipeType>>();
	/// <summary>
	/// Cost of each upgrade level, level 0 first; the market upgrade recipes all share one list
	/// object.
	/// </summary>
	public Dictionary<RecipeType, List<ItemList>> upgradeLevels = new Dictionary<RecipeType, List<ItemList>>();

	// Build, place and action costs keyed by BuildingType, StructureType, CursorTool, FarmingAction
	// or the ItemType of a placed agent.
	public Dictionary<object, ItemList> buildCosts = new Dictionary<object, ItemList>();
	/// <summary>
	/// Gold 1 for each natural resource, filled in LoadCosts.
	/// </summary>
	public Dictionary<ItemType, ItemList> removeItemCosts = new Dictionary<ItemType, ItemList>();
	// Requirements keyed like buildCosts, and what each knowledge unlocks.
	public Dictionary<object, List<Requirement>> requirements = new Dictionary<object, List<Requirement>>();
	/// <summary>
	/// Filled only by knowledge rows; town level and building count rows add requirements but no
	/// entry here.
	/// </summary>
	public Dictionary<ItemType, List<object>> researchUnlocks = new Dictionary<ItemType, List<object>>();

	/// <summary>
	/// Holds an entry for every BuildingType, None included, and GetBuildingDef falls back to the
	/// None entry.
	/// </summary>
	public Dictionary<BuildingType, BuildingDef> buildingDefs = new Dictionary<BuildingType, BuildingDef>();
	public Dictionary<StructureType, ScriptableStructureDef> scriptableStructureDefs = new Dictionary<StructureType, ScriptableStructureDef>();

	public Dictionary<StartState, StartConditions> startConditions = new Dictionary<StartState, StartConditions>();
	/// <summary>
	/// Only Lodge and the five types in LoadStartConditions get entries; each array has eleven
	/// values, as do the two per-base-level arrays below.
	/// </summary>
	public Dictionary<BuildingType, int[]> buildingMaximums = new Dictionary<BuildingType, int[]>();
	// Happiness thresholds in ascending order and the production bonus each one gives.
	public List<KeyValuePair<int, float>> happinessRewards;
	/// <summary>
	/// Eleven entries each; the first gives 4 slots with capacity 50, the last 24 slots with 800.
	/// </summary>
	public int[] numSlotsPerBaseLevel = { 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24 };
	public int[] slotCapacityPerBaseLevel = { 50, 75, 100, 150, 200, 250, 300, 400, 500, 600, 800 };
	// Linked house upgrades a market needs for tiers 2 to 5.
	public int[] marketTierRequirements = { 3, 8, 15, 25 };

	public Dictionary<ItemType, HouseSellData> houseSellData = new Dictionary<ItemType, HouseSellData>();
	public List<SatisfactionCategory> houseSatisfactionData = new List<SatisfactionCategory>();

	/// <summary>
	/// Results of the recursive lookups, filled on first request and never cleared. A filter's
	/// contents changed after its first lookup are not reflected. Callers share the cached sets, so
	/// they must not modify them.
	/// </summary>
	Dictionary<ItemType, HashSet<ItemType>> recursiveFilterCache = new Dictionary<ItemType, HashSet<ItemType>>();
	Dictionary<ItemType, HashSet<ItemType>> physicalFilterCache = new Dictionary<ItemType, HashSet<ItemType>>();
	/// <summary>
	/// One empty list that RequirementsFor returns for every object without requirements; adding to
	/// it would give that requirement to all of them.
	/// </summary>
	static readonly List<Requirement> noRequirements = new List<Requirement>();

	#endregion

	public Data()
	{
		// Set before any table is loaded, because the Load methods call static helpers such as
		// ItemsInFilter that go through instance.
		instance = this;
		foreach (ItemType t in Enum.GetValues(typeof(ItemType))) {
			// Values other than None below 10000 count as physical items; None and every value
			// from 10000 up go to the research list only if Item.IsResearch accepts them.
			if (t != ItemType.None && (int)t < 10000) {
				physicalItemTypes.Add(t);
			}
			else if (Item.IsResearch(t)) {
				researchItemTypes.Add(t);
			}
		}
		foreach (BuildingType b in Enum.GetValues(typeof(BuildingType))) {
			if (b != BuildingType.None) {
				buildingTypes.Add(b);
			}
		}
		foreach (StructureType s in Enum.GetValues(typeof(StructureType))) {
			if (s != StructureType.None) {
				structureTypes.Add(s);
			}
		}
		// Each name must be an ItemType; Items throws on the first unknown one.
		placeableItems = Items("Worker Wagon Harvester FishingBoat CargoBoat Caravan RailCart");
		currencies = Items("Gold RedCoin BlueCoin PurpleCoin Star");
		marketTypes = new List<BuildingType> { BuildingType.Market, BuildingType.GeneralGoods, BuildingType.Hospital, BuildingType.SpecialtyGoods };

		LoadFilters();
		LoadHouseGoods();
		// Must run before LoadRecipes, which takes the first upgrade level as an upgrade recipe's
		// input.
		LoadUpgrades();
		LoadRecipes();
		// Runs after LoadRecipes and before LoadUnlocks: research recipes must exist when unlock
		// rows such as r:ResearchPasture add requirements to them.
		LoadResearch();
		LoadUnlocks();
		// Runs after LoadFilters, whose naturalResources set decides which items get removal
		// costs.
		LoadCosts();
		LoadBuildingDefs();
		LoadStructureDefs();
		LoadStartConditions();
	}

	#region Parsing

	/// <summary>
	/// Case-sensitive lookup by enum name. Enum.TryParse also accepts a numeric string, so a number
	/// standing where a name belongs parses as that value instead of throwing.
	/// </summary>
	static T Parse<T>(string name) where T : struct
	{
		T value;
		if (!Enum.TryParse(name, false, out value)) {
			throw new ArgumentException("Unknown " + typeof(T).Name + " in game data: " + name);
		}
		return value;
	}

	/// <summary>
	/// Spaces and commas both separate words, and empty pieces are dropped, so repeated separators
	/// do no harm; blank text gives an empty array.
	/// </summary>
	static string[] Words(string text)
	{
		return text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// Unknown names throw through Parse; an empty string gives an empty list.
	/// </summary>
	static List<ItemType> Items(string names)
	{
		List<ItemType> list = new List<ItemType>();
		foreach (string name in Words(names)) {
			list.Add(Parse<ItemType>(name));
		}
		return list;
	}

	// "Wood 2 Gold 5": pairs of item and count.
	static ItemList Costs(string text)
	{
		ItemList list = new ItemList();
		string[] words = Words(text);
		// Reads names and counts two at a time. A trailing name with no count is skipped, and a
		// count that is not an integer makes int.Parse throw FormatException. "Wood 2 Gold 5"
		// gives Wood 2 and Gold 5.
		for (int i = 0; i + 1 < words.Length; i += 2) {
			list.AddItem(Parse<ItemType>(words[i]), int.Parse(words[i + 1]));
		}
		return list;
	}

	// "b:Farm", "s:FootPath", "i:Wagon", "f:ApplyWater" or "r:SawPlank".
	static object BuildObject(string token)
	{
		// Drops the one-letter prefix and its colon; a token shorter than two characters makes
		// Substring throw.
		string name = token.Substring(2);
		switch (token[0]) {
			case 'b': return Parse<BuildingType>(name);
			case 's': return Parse<StructureType>(name);
			case 'i': return Parse<ItemType>(name);
			case 'f': return Parse<FarmingAction>(name);
			case 'r': return Parse<RecipeType>(name);
		}
		// Reached only when the prefix letter matches no case above.
		throw new ArgumentException("Unknown build object in game data: " + token);
	}

	#endregion

	#region Filters

	/// <summary>
	/// Each row is "Filter: members", where a member may itself be a filter; rows whose second word
	/// is a number hold item and count pairs instead.
	/// </summary>
	static readonly string[] FilterTable = {
		"FilterWorkerFood: Bread Apple Pear Berries",
		"FilterPlantable: Grain Sugar Carrot Potato Tomato Cotton Herb",
		"FilterFarmSeeds: GrainSeeds",
		"FilterTreeSeeds: TreeSeeds",
		"FilterManaSeeds: ManaSeeds",
		"FilterRollable: Wood Stone IronOre GoldOre Coal Apple Pear Potato WoodWheel IronWheel Omnistone GemRed GemOrange GemYellow GemGreen GemAqua GemBlue GemPurple GemPink",
		"FilterSellable: FilterHouseCategories",
		"FilterPackable: FilterSellable FilterCategoryConstructionWood FilterCategoryConstructionStone FilterCategoryConstructionMetal FilterCategoryFabric",
		"FilterCrushable: GemRed GemOrange GemYellow GemGreen GemAqua GemBlue GemPurple GemPink",
		"FilterCrushResult: FireShard WaterShard EarthShard AirShard",
		"FilterPurifiedElement: PurifiedMana PurifiedFire PurifiedWater PurifiedEarth PurifiedAir",
		"FilterChargedElement: PurifiedMana PurifiedFire PurifiedWater PurifiedEarth PurifiedAir",
		"FilterDepletedElement: DepletedMana DepletedFire DepletedWater DepletedEarth DepletedAir",
		"FilterLinkableManaPower: UtilityManaPower UtilityElementalFirePower UtilityElementalWaterPower UtilityElementalEarthPower UtilityElementalAirPower",
		"FilterLinkableManaBoosts: UtilityElementalFireBoost UtilityElementalWaterBoost UtilityElementalEarthBoost UtilityElementalAirBoost",
		"FilterHouseCategories: FilterHouseFood FilterHouseShelter FilterHouseClothing FilterHouseMedicine FilterHouseLuxury",
		"FilterHouseFood: FilterMarketFood",
		"FilterHouseShelter: FilterCategoryGeneralHardware FilterCategoryGeneralTools FilterCategoryGeneralGadgets",
		"FilterHouseClothing: FilterCategoryGeneralClothing",
		"FilterHouseMedicine: FilterMarketHospital",
		"FilterHouseLuxury: FilterMarketSpecialtyGoods",
		"FilterMarketCategories: FilterMarketFood FilterMarketGeneralGoods FilterMarketHospital FilterMarketSpecialtyGoods",
		"FilterMarketFood: FilterCategoryFoodGrain FilterCategoryFoodMeat FilterCategoryFoodVeggies FilterCategoryFoodDairy FilterCategoryFoodFruit",
		"FilterMarketGeneralGoods: FilterCategoryGeneralHardware FilterCategoryGeneralClothing FilterCategoryGeneralTools FilterCategoryGeneralGadgets",
		"FilterMarketHospital: FilterCategoryMedicineWearable FilterCategoryMedicineConsumable FilterCategoryMedicineSalve FilterCategoryMedicineMagic FilterCategoryMedicineEthers",
		"FilterMarketSpecialtyGoods: FilterCategorySpecialtyGadgets FilterCategorySpecialtyMagic FilterCategorySpecialtyJewelry FilterCategorySpecialtyGourmet",
		"FilterMarketSubCategories: FilterCategoryFoodGrain FilterCategoryFoodMeat FilterCategoryFoodVeggies FilterCategoryFoodDairy FilterCategoryFoodFruit FilterCategoryGeneralHardware FilterCategoryGeneralClothing FilterCategoryGeneralTools FilterCategoryGeneralGadgets FilterCategoryMedicineWearable FilterCategoryMedicineConsumable FilterCategoryMedicineSalve FilterCategoryMedicineMagic FilterCategoryMedicineEthers FilterCategorySpecialtyGadgets FilterCategorySpecialtyMagic FilterCategorySpecialtyJewelry FilterCategorySpecialtyGourmet",
		"FilterCategoryFoodGrain: Bread Sandwich",
		"FilterCategoryFoodMeat: CookedBeef CookedChicken FishCooked MeatStew FishStew Egg",
		"FilterCategoryFoodVeggies: Carrot Potato Tomato VeggieStew",
		"FilterCategoryFoodDairy: Milk Butter Cheese",
		"FilterCategoryFoodFruit: Apple Pear Berries FruitJuice Jam",
		"FilterCategoryGeneralHardware: ReinforcedPlank Nails PolishedStone",
		"FilterCategoryGeneralClothing: Outfit Shoe WarmCoat Cloak",
		"FilterCategoryGeneralTools: WoodAxe Pickaxe",
		"FilterCategoryGeneralGadgets: WoodWheel IronWheel",
		"FilterCategoryMedicineWearable: Bandage MedicalWrap",
		"FilterCategoryMedicineConsumable: Remedy ProteinShake",
		"FilterCategoryMedicineSalve: Poultice Ointment FishOil",
		"FilterCategoryMedicineMagic: Ward MagicCloak",
		"FilterCategoryMedicineEthers: HealthPotion Antidote Elixer",
		"FilterCategorySpecialtyGadgets: Book",
		"FilterCategorySpecialtyMagic: EnchantedBook MagicRobe",
		"FilterCategorySpecialtyJewelry: Necklace FireRing WaterRing Crown",
		"FilterCategorySpecialtyGourmet: Cake BerryCake ApplePie",
		"FilterCategoryChicken: Egg RawChicken CookedChicken",
		"FilterCategoryBeef: RawBeef CookedBeef MeatStew",
		"FilterCategoryFish: Fish FishCooked FishStew FishOil",
		"FilterCategoryFabric: Wool Cotton Cloth",
		"FilterCategoryCake: Cake BerryCake ApplePie",
		"FilterCategoryBook: Paper Book EnchantedBook EnchantedBookRed EnchantedBookYellow EnchantedBookBlue EnchantedBookPurple",
		"FilterCategoryBandages: Bandage MedicalWrap",
		"FilterCategoryRestorative: Remedy HealthPotion Antidote Elixer",
		"FilterCategoryTopical: Poultice Ointment",
		"FilterCategoryConstructionWood: Wood Plank ReinforcedPlank",
		"FilterCategoryConstructionStone: Stone StoneSlab PolishedStone",
		"FilterCategoryConstructionMetal: IronPlate EnchantedIronPlate Gear Nails",
		"FilterMineOutput: Stone IronOre GoldOre Coal Mana GemRed GemYellow GemAqua GemPurple",
		"FilterFarmOutput: Grain Sugar Carrot Potato Tomato Cotton Herb Berries Apple Pear CactusFruit DragonFruit",
		"FilterForesterOutput: Wood",
		"FilterFruit: Apple Pear Berries CactusFruit DragonFruit",
		"FilterHarvestableWorker: FilterForesterOutput FilterMineOutput FilterFarmOutput",
		"FilterHarvestableDrill: FilterMineOutput",
		"FilterNaturalResource: FilterHarvestableWorker Fish",
		"FilterEarthShrineRechargeable: Stone IronOre GoldOre Coal Mana",
		"FilterCurrency: Gold RedCoin BlueCoin PurpleCoin",
		"FilterTempleOfferings: FilterPurifiedElement Omnistone",
		"FilterSchoolKnowledge: Paper 1 Book 5 EnchantedBook 10 EnchantedBookRed 15 EnchantedBookYellow 15 EnchantedBookBlue 15 EnchantedBookPurple 15",
		"FilterFuel: Wood 1 Plank 2 Coal 4",
	};

	void LoadFilters()
	{
		foreach (string row in FilterTable) {
			// Rows hold a single colon, so parts[0] is the filter name and parts[1] its members.
			string[] parts = row.Split(':');
			ItemType filter = Parse<ItemType>(parts[0]);
			string[] words = Words(parts[1]);
			// Rows with counts are conversion filters.
			if (words.Length > 1 && char.IsDigit(words[1][0])) {
				Dictionary<ItemType, int> values = new Dictionary<ItemType, int>();
				foreach (KeyValuePair<ItemType, int> pair in Costs(parts[1]).items) {
					values[pair.Key] = pair.Value;
				}
				filterConversions[filter] = values;
				filterContents[filter] = new List<ItemType>(values.Keys);
			}
			else {
				filterContents[filter] = Items(parts[1]);
			}
		}
		// Computed only after every row is stored, since the recursion follows sub-filters that
		// may appear later in the table: FilterNaturalResource opens FilterHarvestableWorker and
		// Fish, and FilterHarvestableWorker opens the forester, mine and farm outputs.
		naturalResources = PhysicalItemsInRecursiveFilter(ItemType.FilterNaturalResource);
		// Copied before the union so the cached naturalResources set keeps only physical items.
		naturalResourceFilters = new HashSet<ItemType>(naturalResources);
		naturalResourceFilters.UnionWith(Items("FilterNaturalResource FilterHarvestableWorker FilterHarvestableDrill FilterMineOutput FilterFarmOutput FilterForesterOutput FilterFruit FilterPlantable"));
	}

	/// <summary>
	/// The direct contents of a filter, sub-filters included; FilterAnything holds every physical
	/// item.
	/// </summary>
	public static List<ItemType> ItemsInFilter(ItemType filter)
	{
		// FilterAnything is answered with physicalItemTypes itself instead of a filterContents
		// entry.
		if (filter == ItemType.FilterAnything) {
			return instance.physicalItemTypes;
		}
		List<ItemType> list;
		// An unknown filter, or a plain item, gets a new empty list that is stored, so later calls
		// return that same list.
		if (!instance.filterContents.TryGetValue(filter, out list)) {
			list = new List<ItemType>();
			instance.filterContents[filter] = list;
		}
		return list;
	}

	/// <summary>
	/// Everything below a filter: its contents, their contents, and so on.
	/// </summary>
	public static HashSet<ItemType> AllInRecursiveFilter(ItemType filter)
	{
		HashSet<ItemType> set;
		if (instance.recursiveFilterCache.TryGetValue(filter, out set)) {
			return set;
		}
		set = new HashSet<ItemType>();
		// Depth-first walk with an explicit stack. A member is pushed only when it is a filter
		// seen for the first time. A sub-filter reached by two routes, like FilterMarketFood under
		// both FilterHouseFood and FilterMarketCategories, is opened once, and a cycle ends. The
		// start filter is in the result only if a cycle leads back to it.
		Stack<ItemType> open = new Stack<ItemType>();
		open.Push(filter);
		while (open.Count > 0) {
			foreach (ItemType member in ItemsInFilter(open.Pop())) {
				if (set.Add(member) && Item.IsFilter(member)) {
					open.Push(member);
				}
			}
		}
		// The result holds filters as well as items: FilterHouseFood gives FilterMarketFood, the
		// five food categories and their items.
		instance.recursiveFilterCache[filter] = set;
		return set;
	}

	/// <summary>
	/// The items, not filters, anywhere below a filter; a plain item gives itself.
	/// </summary>
	public static HashSet<ItemType> PhysicalItemsInRecursiveFilter(ItemType filter)
	{
		HashSet<ItemType> set;
		if (instance.physicalFilterCache.TryGetValue(filter, out set)) {
			return set;
		}
		set = new HashSet<ItemType>();
		// A plain item yields a set holding only itself, so callers may pass items and filters
		// alike.
		if (!Item.IsFilter(filter)) {
			set.Add(filter);
		}
		else {
			// Filters met on the way are left out, keeping only the items they lead to.
			foreach (ItemType t in AllInRecursiveFilter(filter)) {
				if (!Item.IsFilter(t)) {
					set.Add(t);
				}
			}
		}
		instance.physicalFilterCache[filter] = set;
		return set;
	}

	#endregion

	#region House goods

	// Tier: coin, then item and price. The tier is also the most satisfaction an item can give.
	static readonly string[] HouseGoodsTable = {
		"1 Gold: Bread 4 Apple 2 Pear 3 Berries 2 Carrot 2 Potato 2 Tomato 3 Milk 3 Egg 3 ReinforcedPlank 6 Nails 3 Outfit 8 Shoe 6 Bandage 4 Poultice 4 WoodWheel 5",
		"2 Gold: Sandwich 10 CookedBeef 10 CookedChicken 10 FishCooked 8 Butter 8 FruitJuice 8 Jam 8 VeggieStew 12 WoodAxe 10 Pickaxe 12 IronWheel 12 WarmCoat 15 MedicalWrap 10 Remedy 10 FishOil 6 PolishedStone 8",
		"3 RedCoin: Cheese 3 MeatStew 4 FishStew 4 Cloak 4 Ointment 3 ProteinShake 3 Book 4 Cake 4",
		"4 BlueCoin: BerryCake 3 ApplePie 3 HealthPotion 3 Antidote 3 Necklace 4 MagicCloak 4 EnchantedBook 4 Ward 3",
		"5 PurpleCoin: Elixer 3 Crown 5 FireRing 4 WaterRing 4 MagicRobe 4",
	};

	void LoadHouseGoods()
	{
		// Counts categories in the order of FilterHouseCategories: Food, Shelter, Clothing,
		// Medicine and Luxury get minimums of 0, 0, 1, 2 and 3.
		int minUpgrades = 0;
		foreach (ItemType category in ItemsInFilter(ItemType.FilterHouseCategories)) {
			SatisfactionCategory satisfaction = new SatisfactionCategory();
			satisfaction.requestedGoodsCategory = category;
			// Every physical item under the category; Shelter, for one, gathers the hardware,
			// tools and gadgets items.
			satisfaction.componentItems.AddRange(PhysicalItemsInRecursiveFilter(category));
			// Food and shelter from the start, then one more category per house upgrade.
			satisfaction.minHouseUpgrades = Math.Max(0, minUpgrades - 1);
			houseSatisfactionData.Add(satisfaction);
			minUpgrades++;
		}
		// Runs after the categories exist, since each good is matched against them below.
		foreach (string row in HouseGoodsTable) {
			string[] parts = row.Split(':');
			// The part before the colon is the tier and then the coin, as in "3 RedCoin".
			string[] head = Words(parts[0]);
			int tier = int.Parse(head[0]);
			ItemType coin = Parse<ItemType>(head[1]);
			foreach (KeyValuePair<ItemType, int> pair in Costs(parts[1]).items) {
				HouseSellData sellData = new HouseSellData();
				sellData.coinType = coin;
				// goldValue holds the price in the row's coin, so Cheese sells for 3 RedCoin, not
				// 3 Gold.
				sellData.goldValue = pair.Value;
				sellData.maxHappiness = tier;
				// Every good gets the same consumption and happiness decay rates; only coin, price
				// and tier differ.
				sellData.consumptionRate = 0.02f;
				sellData.happinessDecayRate = 0.01f;
				// Marks full fulfilment for each category whose recursive filter holds the item,
				// so Bread counts toward Food. An item under several categories gets one entry for
				// each.
				foreach (SatisfactionCategory c in houseSatisfactionData) {
					if (AllInRecursiveFilter(c.requestedGoodsCategory).Contains(pair.Key)) {
						sellData.fulfillment[c.requestedGoodsCategory] = 1f;
					}
				}
				// A later row naming the same item replaces the earlier one.
				houseSellData[pair.Key] = sellData;
			}
		}
	}

	/// <summary>
	/// Happiness a house gains for keeping a category satisfied; later categories are worth more.
	/// </summary>
	public static int ValueForSatisfyingCategory(ItemType category)
	{
		foreach (SatisfactionCategory c in instance.houseSatisfactionData) {
			if (c.requestedGoodsCategory == category) {
				// With the minimums from LoadHouseGoods this gives Food 10, Shelter 10, Clothing
				// 20, Medicine 30 and Luxury 40.
				return 10 * (c.minHouseUpgrades + 1);
			}
		}
		// A category not in the house list falls back to the lowest value.
		return 10;
	}

	/// <summary>
	/// True when the market type sells at least one good of the category.
	/// </summary>
	public static bool IsCategorySuppliedByMarketType(ItemType category, BuildingType marketType)
	{
		// LoadBuildingDefs gives a goods filter only to the four market buildings; a def whose
		// filter is Invalid returns false for every category.
		ItemType marketFilter = GetBuildingDef(marketType).distributedGoodsFilter;
		if (marketFilter == ItemType.Invalid) {
			return false;
		}
		if (category == marketFilter) {
			return true;
		}
		// Otherwise the two must share a physical item: FilterHouseShelter and the GeneralGoods
		// filter both hold ReinforcedPlank, so they match.
		return PhysicalItemsInRecursiveFilter(category).Overlaps(PhysicalItemsInRecursiveFilter(marketFilter));
	}

	#endregion

	#region Recipes

	// "Type seconds: inputs > outputs @ external resource". The category follows from the name:
	// Upgrade, Create (agents), Sell and Buy (currency); recipes making only utilities are Utility.
	static readonly string[] RecipeTable = {
		"CreateRailCart 20: IronPlate 4 IronWheel 4 > RailCart 1",
		"CreateHarvester 20: IronPlate 5 Gear 2 > Harvester 1",
		"SawPlank 4: Wood 2 > Plank 1",
		"SmeltIronPlate 6: IronOre 2 FilterFuel 2 > IronPlate 1",
		"SmeltIronWheel 8: IronPlate 2 FilterFuel 2 > IronWheel 1",
		"SmeltGoldIngot 8: GoldOre 2 FilterFuel 2 > GoldIngot 1",
		"SmeltGear 8: IronPlate 1 FilterFuel 1 > Gear 2",
		"SmeltPurifiedMana 10: Mana 2 FilterFuel 2 > PurifiedMana 1",
		"SmeltPurifiedFire 10: FireShard 2 PurifiedMana 1 > PurifiedFire 1",
		"SmeltPurifiedWater 10: WaterShard 2 PurifiedMana 1 > PurifiedWater 1",
		"SmeltPurifiedEarth 10: EarthShard 2 PurifiedMana 1 > PurifiedEarth 1",
		"SmeltPurifiedAir 10: AirShard 2 PurifiedMana 1 > PurifiedAir 1",
		"GenerateSteamPower 5: FilterFuel 2 > UtilitySteamPower 1",
		"GrindFlour 4: Grain 2 > Flour 1",
		"GrindAnimalFeed 4: Grain 2 > AnimalFeed 2",
		"BakeBread 6: Flour 2 > Bread 1",
		"BakePotatoBread 6: Flour 1 Potato 1 > Bread 1",
		"FarmGrain 10: > Grain 1 @ Grain",
		"FarmHerbs 10: > Herb 1 @ Herb",
		"FarmSugar 10: > Sugar 1 @ Sugar",
		"FarmApples 12: > Apple 1 @ Apple",
		"FarmBerries 10: > Berries 1 @ Berries",
		"FarmCarrots 10: > Carrot 1 @ Carrot",
		"FarmPotatoes 10: > Potato 1 @ Potato",
		"FarmPears 12: > Pear 1 @ Pear",
		"FarmTomatoes 10: > Tomato 1 @ Tomato",
		"FarmCotton 10: > Cotton 1 @ Cotton",
		"ApplyWater 5: Water 1 > UtilityApplyWater 1",
		"ApplyFertilizer 5: Fertilizer 1 > UtilityApplyFertilizer 1",
		"MineStone 8: > Stone 1 @ Stone",
		"MineCoal 8: > Coal 1 @ Coal",
		"MineMana 10: > Mana 1 @ Mana",
		"MineIronOre 8: > IronOre 1 @ IronOre",
		"MineGoldOre 10: > GoldOre 1 @ GoldOre",
		"MineGemRed 12: > GemRed 1 @ GemRed",
		"MineGemYellow 12: > GemYellow 1 @ GemYellow",
		"MineGemAqua 12: > GemAqua 1 @ GemAqua",
		"MineGemPurple 12: > GemPurple 1 @ GemPurple",
		"ProduceWood 8: > Wood 1 @ Wood",
		"ProduceMineOutput 8: > FilterMineOutput 1 @ FilterMineOutput",
		"ProduceFarmOutput 10: > FilterFarmOutput 1 @ FilterFarmOutput",
		"ProduceForesterOutput 8: > FilterForesterOutput 1 @ FilterForesterOutput",
		"FarmWool 12: AnimalFeed 1 > Wool 2",
		"FarmLeather 12: AnimalFeed 2 > Leather 1",
		"FarmFertilizer 12: AnimalFeed 1 > Fertilizer 2",
		"FarmEgg 10: AnimalFeed 1 > Egg 2",
		"FarmChicken 12: AnimalFeed 2 > RawChicken 1",
		"DrawWater 4: > Water 1 @ UtilityNearbyWater",
		"GrowTreeSeeds 10: Wood 1 > TreeSeeds 2",
		"GrowManaSeeds 12: Mana 1 > ManaSeeds 1",
		"HarvestFish 10: > Fish 1 @ UtilityNearbyFishingTiles",
		"CutStone 4: Stone 2 > StoneSlab 1",
		"MakePaper 5: Wood 1 > Paper 2",
		"MakeBook 8: Paper 3 Leather 1 > Book 1",
		"MakeWoodWheel 6: Plank 2 > WoodWheel 1",
		"MakeConveyorBelt 6: IronPlate 1 Leather 1 > ConveyorBelt 2",
		"MakeConveyorBeltCloth 6: Cloth 1 Plank 1 > ConveyorBeltCloth 2",
		"MakeConveyorBeltMagic 8: EnchantedIronPlate 1 Cloth 1 > ConveyorBeltMagic 2",
		"MakeRailTile 6: IronPlate 1 Plank 1 > RailTile 2",
		"MakeSteamPipe 6: IronPlate 1 > SteamPipe 2",
		"MakeManaPipe 6: StoneSlab 1 PurifiedMana 1 > ManaPipe 4",
		"MakeOmniStone 20: PurifiedFire 1 PurifiedWater 1 PurifiedEarth 1 PurifiedAir 1 > Omnistone 1",
		"MakeOmniPipe 8: Omnistone 1 IronPlate 1 > OmniPipe 4",
		"MakeCloth 6: Wool 2 > Cloth 1",
		"MakeCottonCloth 6: Cotton 2 > Cloth 1",
		"MakeOutfit 8: Cloth 2 > Outfit 1",
		"MakeWarmCoat 10: Cloth 2 Leather 1 > WarmCoat 1",
		"MakeCloak 8: Cloth 3 > Cloak 1",
		"MakeMagicCloak 12: Cloak 1 PurifiedMana 1 UtilityManaPower 1 > MagicCloak 1",
		"MakePoultice 6: Herb 2 > Poultice 1",
		"MakeMedicalWrap 6: Cloth 1 Herb 1 > MedicalWrap 1",
		"MakeRemedy 8: Herb 2 Water 1 > Remedy 1",
		"MakePotion 10: Herb 1 PurifiedWater 1 > HealthPotion 1",
		"MakeAntidote 10: Herb 2 PurifiedEarth 1 > Antidote 1",
		"MakeElixer 12: HealthPotion 1 PurifiedAir 1 > Elixer 1",
		"MakeEnchantedBook 12: Book 1 PurifiedMana 1 UtilityManaPower 1 > EnchantedBook 1",
		"MakeEnchantedBookRed 12: EnchantedBook 1 PurifiedFire 1 > EnchantedBookRed 1",
		"MakeEnchantedBookYellow 12: EnchantedBook 1 PurifiedAir 1 > EnchantedBookYellow 1",
		"MakeEnchantedBookBlue 12: EnchantedBook 1 PurifiedWater 1 > EnchantedBookBlue 1",
		"MakeEnchantedBookPurple 12: EnchantedBook 1 PurifiedEarth 1 > EnchantedBookPurple 1",
		"MakeEnchantedIron 10: IronPlate 1 PurifiedMana 1 UtilityManaPower 1 > EnchantedIronPlate 1",
		"MakeWard 10: PolishedStone 1 PurifiedMana 1 UtilityManaPower 1 > Ward 1",
		"MakeMagicRobe 14: Cloth 2 PurifiedAir 1 UtilityManaPower 1 > MagicRobe 1",
		"MakeRawBeef 10: AnimalFeed 2 > RawBeef 1",
		"MakeCookedBeef 6: RawBeef 1 FilterFuel 1 > CookedBeef 1",
		"MakeCookedFish 6: Fish 1 FilterFuel 1 > FishCooked 1",
		"MakeCookedChicken 6: RawChicken 1 FilterFuel 1 > CookedChicken 1",
		"MakeMilk 8: AnimalFeed 1 > Milk 2",
		"MakeJam 6: Berries 2 Sugar 1 > Jam 1",
		"MakeFruitJuice 6: Apple 2 > FruitJuice 1",
		"MakeButter 6: Milk 2 > Butter 1",
		"MakeCheese 8: Milk 3 > Cheese 1",
		"MakeCake 10: Flour 2 Egg 1 Sugar 1 > Cake 1",
		"MakeBerryCake 10: Cake 1 Berries 2 > BerryCake 1",
		"MakeSandwich 6: Bread 1 Cheese 1 > Sandwich 1",
		"MakeApplePie 10: Flour 1 Apple 2 Butter 1 > ApplePie 1",
		"MakeMeatStew 10: CookedBeef 1 Carrot 1 Potato 1 > MeatStew 1",
		"MakeFishStew 10: FishCooked 1 Potato 1 > FishStew 1",
		"MakeProteinShake 6: Milk 1 Egg 1 > ProteinShake 1",
		"MakeVeggieStew 8: Carrot 1 Potato 1 Tomato 1 > VeggieStew 1",
		"MakeReinforcedPlank 6: Plank 2 Nails 1 > ReinforcedPlank 1",
		"MakeNails 4: IronPlate 1 > Nails 4",
		"MakeShoe 6: Leather 1 > Shoe 1",
		"MakeWoodAxe 6: Plank 1 IronPlate 1 > WoodAxe 1",
		"MakePickaxe 6: Plank 1 IronPlate 2 > Pickaxe 1",
		"MakeBandage 4: Cloth 1 > Bandage 2",
		"MakeOintment 6: Herb 1 FishOil 1 > Ointment 1",
		"MakeFishOil 6: Fish 2 > FishOil 1",
		"MakeRailTileMagic 8: RailTile 1 EnchantedIronPlate 1 > RailTileMagic 2",
		"MakePolishedStone 6: StoneSlab 1 > PolishedStone 1",
		"MakeFireRing 12: GoldIngot 1 PurifiedFire 1 > FireRing 1",
		"MakeWaterRing 12: GoldIngot 1 PurifiedWater 1 > WaterRing 1",
		"MakeNecklace 10: GoldIngot 1 GemRed 1 > Necklace 1",
		"MakeCrown 16: GoldIngot 3 GemPurple 1 > Crown 1",
		"ExtractMana 10: Mana 3 > PurifiedMana 1",
		"ExtractGemShards 8: FilterCrushable 1 > FilterCrushResult 2",
		"ExtractFire 8: GemRed 1 > FireShard 2",
		"ExtractWater 8: GemAqua 1 > WaterShard 2",
		"ExtractEarth 8: GemPurple 1 > EarthShard 2",
		"ExtractAir 8: GemYellow 1 > AirShard 2",
		"DiffuseManaPipeItem 2: FilterChargedElement 1 > UtilityManaPipeItem 1",
		"RechargeElement 10: FilterDepletedElement 1 Mana 1 > FilterChargedElement 1",
		"Teleport 5: Gold 5 > UtilityTeleport 1",
		"Incinerate 2: FilterAnything 1 > UtilityDisappearedItem 1",
		"VoidItem 1: FilterAnything 1 > UtilityDisappearedItem 1",
		"SellGoods 4: UtilityHouseGoods 1 > UtilitySellToHouses 1",
		"SellFoodMarketGoods 4: FilterMarketFood 1 > UtilitySellToHouses 1",
		"SellGeneralStoreGoods 4: FilterMarketGeneralGoods 1 > UtilitySellToHouses 1",
		"SellMedicinalGoods 4: FilterMarketHospital 1 > UtilitySellToHouses 1",
		"SellSpecialtyGoods 4: FilterMarketSpecialtyGoods 1 > UtilitySellToHouses 1",
		"SellOmniTempleSpareItems 4: FilterAnything 1 > Gold 1",
		"BuyGoods 6: Gold 10 > UtilityBuyHouseGoods 1",
		"BuyFood 6: Gold 5 > UtilityBuyFoodOutput 1",
		"BuyGeneralGoods 6: Gold 8 > UtilityBuyGeneralGoodsOutput 1",
		"BuyMedicine 6: Gold 10 > UtilityBuyMedicineOutput 1",
		"BuySpecialtyGoods 6: RedCoin 2 > UtilityBuySpecialtyGoodsOutput 1",
		"BuyFertilizer 4: Gold 5 > Fertilizer 1",
		"BuyStoneSlabs 4: Gold 10 > StoneSlab 2",
		"BuyGrain 4: Gold 4 > Grain 2",
		"OmniTempleConsumeRequestedItems 10: FilterTempleOfferings 1 > UtilityBuildProgress 1",
		"ProgressOmniTempleBuild 10: Omnistone 1 > UtilityBuildProgress 1",
		"CompleteOmniTempleConstruction 30: > UtilityCompleteOmniTempleConstruction 1",
		"CollectOmniTempleBonus 60: > Star 1",
		"RegenerateResources 20: PurifiedEarth 1 > UtilityRegenerateResources 1",
		"GenerateWater 5: PurifiedWater 1 > Water 4",
		"GenerateMagma 5: PurifiedFire 1 > Magma 2",
		"Package 4: FilterPackable 4 UtilitySteamPower 1 > FilterPackage 1",
		"Unpackage 4: FilterPackage 1 UtilitySteamPower 1 > FilterPackable 4",
		"PlantGrain 6: GrainSeeds 1 > Grain 2",
		"GrowGrain 20: GrainSeeds 1 Water 1 > Grain 4",
		"UpgradeBase 2: > BaseUpgrade 1",
		"UpgradeHouse 2: > HouseUpgrade 1",
		"UpgradePasture 2: > PastureUpgrade 1",
		"UpgradeMine 2: > MineUpgrade 1",
		"UpgradeBarn 2: > BarnUpgrade 1",
		"UpgradeFoodMarket 2: > MarketUpgrade 1",
		"UpgradeGeneralStore 2: > MarketUpgrade 1",
		"UpgradeHospital 2: > MarketUpgrade 1",
		"UpgradeSpecialtyGoods 2: > MarketUpgrade 1",
		"UpgradeFancyFoodMarket 2: > MarketUpgrade 1",
		"UpgradeAddFireBooster 2: PurifiedFire 5 Gold 50 > UpgradeAddFireBooster 1",
		"UpgradeAddWaterBooster 2: PurifiedWater 5 Gold 50 > UpgradeAddWaterBooster 1",
		"UpgradeAddEarthBooster 2: PurifiedEarth 5 Gold 50 > UpgradeAddEarthBooster 1",
		"UpgradeAddAirBooster 2: PurifiedAir 5 Gold 50 > UpgradeAddAirBooster 1",
		"UpgradeOmnistoneBonus 2: Omnistone 1 > UpgradeOmnistoneBonus 1",
	};

	// Recipes each building can run; a School runs every research recipe.
	static readonly string[] BuildingRecipeTable = {
		"Base: UpgradeBase",
		"Lodge: UpgradeHouse",
		"LumberMill: SawPlank MakePaper MakeWoodWheel",
		"Forester: ProduceWood GrowTreeSeeds GrowManaSeeds",
		"Mine: MineStone MineCoal MineIronOre MineGoldOre MineMana MineGemRed MineGemYellow MineGemAqua MineGemPurple UpgradeMine",
		"Farm: FarmGrain FarmHerbs FarmSugar FarmApples FarmBerries FarmCarrots FarmPotatoes FarmPears FarmTomatoes FarmCotton ApplyWater ApplyFertilizer PlantGrain GrowGrain DrawWater",
		"GrainMill: GrindFlour GrindAnimalFeed BakeBread",
		"Workshop: CutStone MakePolishedStone MakeWoodWheel MakeReinforcedPlank SmeltIronPlate SmeltIronWheel SmeltGear SmeltGoldIngot MakeNails MakeWoodAxe MakePickaxe MakeConveyorBeltCloth MakeConveyorBelt MakeRailTile MakeSteamPipe MakeCloth MakeCottonCloth MakeOutfit MakeShoe MakeWarmCoat MakeCloak MakeBandage MakeMedicalWrap MakePoultice MakeRemedy MakeFishOil MakeOintment MakeBook MakeNecklace MakeCrown CreateHarvester UpgradeAddFireBooster UpgradeAddWaterBooster UpgradeAddEarthBooster UpgradeAddAirBooster UpgradeOmnistoneBonus",
		"EnchantedForge: SmeltPurifiedMana MakeEnchantedIron MakeManaPipe MakeConveyorBeltMagic MakeRailTileMagic MakeEnchantedBook MakeEnchantedBookRed MakeEnchantedBookYellow MakeEnchantedBookBlue MakeEnchantedBookPurple MakeWard MakeMagicCloak MakeMagicRobe MakeFireRing MakeWaterRing MakePotion MakeAntidote MakeElixer MakeOmniStone MakeOmniPipe CreateRailCart UpgradeOmnistoneBonus",
		"FancyFoods: BakeBread BakePotatoBread MakeCookedBeef MakeCookedFish MakeCookedChicken MakeJam MakeFruitJuice MakeButter MakeCheese MakeCake MakeBerryCake MakeSandwich MakeApplePie MakeMeatStew MakeFishStew MakeProteinShake MakeVeggieStew UpgradeFancyFoodMarket",
		"Pasture: FarmWool FarmLeather FarmFertilizer FarmEgg FarmChicken MakeMilk MakeRawBeef UpgradePasture",
		"Fishery: HarvestFish",
		"Crusher: ExtractGemShards ExtractFire ExtractWater ExtractEarth ExtractAir",
		"Extractor: ExtractMana SmeltPurifiedFire SmeltPurifiedWater SmeltPurifiedEarth SmeltPurifiedAir",
		"Diffuser: DiffuseManaPipeItem",
		"Recharger: RechargeElement",
		"SteamPowerPlant: GenerateSteamPower Incinerate",
		"Packager: Package Unpackage",
		"Barn: UpgradeBarn",
		"Market: SellFoodMarketGoods BuyFood BuyGrain BuyFertilizer UpgradeFoodMarket",
		"GeneralGoods: SellGeneralStoreGoods BuyGeneralGoods BuyStoneSlabs UpgradeGeneralStore",
		"Hospital: SellMedicinalGoods BuyMedicine UpgradeHospital",
		"SpecialtyGoods: SellSpecialtyGoods BuySpecialtyGoods UpgradeSpecialtyGoods",
		"FireShrine: SmeltPurifiedFire GenerateMagma",
		"WaterShrine: SmeltPurifiedWater GenerateWater",
		"EarthShrine: SmeltPurifiedEarth RegenerateResources",
		"FireTemple: GenerateMagma UpgradeAddFireBooster",
		"WaterTemple: GenerateWater UpgradeAddWaterBooster",
		"EarthTemple: RegenerateResources UpgradeAddEarthBooster",
		"AirTemple: Teleport UpgradeAddAirBooster",
		"OmniTemple: OmniTempleConsumeRequestedItems ProgressOmniTempleBuild CompleteOmniTempleConstruction CollectOmniTempleBonus SellOmniTempleSpareItems",
	};

	void LoadRecipes()
	{
		foreach (string row in RecipeTable) {
			// Splits at the first colon: the head holds the recipe name and its duration in
			// seconds.
			int colon = row.IndexOf(':');
			string[] head = Words(row.Substring(0, colon));
			string body = row.Substring(colon + 1);
			RecipeType type = Parse<RecipeType>(head[0]);
			string external = null;
			// The external resource after '@' is cut off before the '>' split. "FarmGrain 10: >
			// Grain 1 @ Grain" leaves no inputs, the output Grain 1 and the external resource
			// Grain.
			int at = body.IndexOf('@');
			if (at >= 0) {
				external = body.Substring(at + 1).Trim();
				body = body.Substring(0, at);
			}
			// Every row needs a '>', since io[1] is read unconditionally; the left side may be
			// empty.
			string[] io = body.Split('>');
			ItemList outputs = Costs(io[1]);
			string name = type.ToString();
			// Name prefixes are tested before outputs, so UpgradeAddFireBooster is an upgrade even
			// though it has inputs, and BuyFertilizer is currency though it makes Fertilizer.
			// Otherwise only the first output decides: GenerateSteamPower becomes Utility, while a
			// recipe with no outputs stays DefaultItem.
			RecipeCategory category = RecipeCategory.DefaultItem;
			if (name.StartsWith("Upgrade")) {
				category = RecipeCategory.Upgrade;
			}
			else if (name.StartsWith("Create")) {
				category = RecipeCategory.Agent;
			}
			else if (name.StartsWith("Sell") || name.StartsWith("Buy")) {
				category = RecipeCategory.Currency;
			}
			else if (outputs.items.Count > 0 && Item.IsUtility(outputs.ItemCountList()[0].itemType)) {
				category = RecipeCategory.Utility;
			}
			// The duration is read with the invariant culture, so a decimal point parses the same
			// under every system locale.
			Recipe recipe = new Recipe(type, category, float.Parse(head[1], System.Globalization.CultureInfo.InvariantCulture));
			List<ItemList> levels;
			// A recipe with upgrade levels starts from level 0 and ignores the row's inputs, so
			// UpgradeBase begins at Wood 20 Gold 20; other recipes take the left side of '>'.
			recipe.LoadDynamicInput(upgradeLevels.TryGetValue(type, out levels) ? levels[0] : Costs(io[0]));
			foreach (ItemCount output in outputs.ItemCountList()) {
				recipe.AddOutput(output.itemType, output.count);
			}
			if (external != null) {
				// The external resource may be a filter or a utility, as with FilterMineOutput or
				// UtilityNearbyWater.
				recipe.externallyRequiredResource = Parse<ItemType>(external);
			}
			// Upgrades and agent recipes run only when triggered by hand.
			recipe.isManuallyTriggered = category == RecipeCategory.Upgrade || category == RecipeCategory.Agent;
			// A duplicate recipe type later in the table replaces the earlier one.
			recipes[type] = recipe;
		}
		foreach (string row in BuildingRecipeTable) {
			string[] parts = row.Split(':');
			List<RecipeType> list = new List<RecipeType>();
			foreach (string name in Words(parts[1])) {
				list.Add(Parse<RecipeType>(name));
			}
			// A recipe may sit under several buildings, as MakeWoodWheel does under LumberMill and
			// Workshop; the School entry is set in LoadResearch.
			buildingRecipes[Parse<BuildingType>(parts[0])] = list;
		}
	}

	#endregion

	#region Research

	// Research recipes by tier. Higher tiers need more knowledge units per run, more runs to
	// complete, and from tier 3 a town level of tier - 2.
	static readonly string[] ResearchTable = {
		"ResearchFarming ResearchWoodworking ResearchStone ResearchForestry",
		"ResearchPasture ResearchGrainProcessing ResearchMetal ResearchMining ResearchLogicBasic ResearchMedicine ResearchBoatbuilding ResearchFishery ResearchConvertPaper ResearchTerrain",
		"ResearchBakery ResearchMachinery ResearchLogicIntermediate ResearchMana ResearchJewelry ResearchConvertBread ResearchConvertBooks ResearchSteamPower ResearchWaterPower ResearchRailway",
		"ResearchLogic ResearchManaPower ResearchMagicTransmission ResearchElementalism ResearchSpellDestroy ResearchSpellGrowTree ResearchMagicJewelry ResearchFirePurification ResearchWaterPurification ResearchEarthPurification ResearchAirPurification",
		"ResearchFireMastery ResearchWaterMastery ResearchEarthMastery ResearchAirMastery ResearchElementalismAdvanced ResearchElementalJewelry ResearchBuildFireTemple ResearchBuildWaterTemple ResearchBuildEarthTemple ResearchBuildAirTemple ResearchOmniTransmission ResearchBuildOmniTemple",
	};
	/// <summary>
	/// researchCounts values for tiers 1 to 5, indexed by tier - 1.
	/// </summary>
	static readonly int[] ResearchCountPerTier = { 10, 20, 40, 60, 100 };

	static ItemType KnowledgeForResearch(RecipeType r)
	{
		// Strips "Research" and then "Infinite": ResearchFarming gives KnowledgeFarming, and
		// ResearchInfiniteBeltSpeed gives KnowledgeBeltSpeed.
		string name = r.ToString().Substring("Research".Length);
		if (name.StartsWith("Infinite")) {
			name = name.Substring("Infinite".Length);
		}
		// Names whose knowledge item does not follow the pattern are mapped by hand, such as Stone
		// to KnowledgeStonework.
		switch (name) {
			case "Stone": return ItemType.KnowledgeStonework;
			case "Woodworking": return ItemType.KnowledgeWoodwork;
			case "Metal": return ItemType.KnowledgeMetalwork;
			case "OmnistoneBonusSpeed": return ItemType.KnowledgeOmniUpgradePower;
		}
		// All conversion research, such as ResearchConvertPaper, shares KnowledgeCommon.
		if (name.StartsWith("Convert")) {
			return ItemType.KnowledgeCommon;
		}
		// Throws when no ItemType of that name exists.
		return Parse<ItemType>("Knowledge" + name);
	}

	/// <summary>
	/// Creates a research recipe for the tier, stores it in recipes and researchRecipes, and
	/// returns it so the caller can set further flags.
	/// </summary>
	Recipe AddResearchRecipe(RecipeType type, int tier)
	{
		ItemType knowledge = KnowledgeForResearch(type);
		// Every research recipe runs for 10 seconds and yields one knowledge item.
		Recipe recipe = new Recipe(type, RecipeCategory.Research, 10f);
		// The input count equals the tier, so a tier 3 recipe asks for FilterSchoolKnowledge 3.
		recipe.LoadDynamicInput(Costs("FilterSchoolKnowledge " + tier));
		recipe.AddOutput(knowledge, 1);
		if (tier >= 3) {
			// Tier 3 needs town level 1, tier 4 level 2 and tier 5 level 3; tiers 1 and 2 have no
			// level requirement.
			recipe.requirements.Add(new RequiredMinBaseLevel(tier - 2));
		}
		recipes[type] = recipe;
		researchRecipes.Add(type);
		return recipe;
	}

	void LoadResearch()
	{
		// Tiers are 1-based: ResearchFishery, on the second row, gets a researchCounts entry of
		// 20, and ResearchBuildOmniTemple, on the fifth, gets 100.
		for (int tier = 1; tier <= ResearchTable.Length; tier++) {
			foreach (string name in Words(ResearchTable[tier - 1])) {
				Recipe recipe = AddResearchRecipe(Parse<RecipeType>(name), tier);
				ItemType knowledge = recipe.cachedOutput[0].itemType;
				// Knowledge from conversions never completes; older saves counted it up freely.
				researchCounts[knowledge] = knowledge == ItemType.KnowledgeCommon ? 1000 : ResearchCountPerTier[tier - 1];
				// Only research yielding KnowledgeCommon, the conversion kind, is hidden while
				// locked.
				recipe.hideWhenLocked = knowledge == ItemType.KnowledgeCommon;
			}
		}
		// Infinite research is found by name among all RecipeType values instead of from the
		// table; it is always added at tier 5 and gets no researchCounts entry.
		foreach (RecipeType type in Enum.GetValues(typeof(RecipeType))) {
			if (type.ToString().StartsWith("ResearchInfinite")) {
				AddResearchRecipe(type, 5).isInfiniteResearch = true;
			}
		}
		// Assigns the list itself, so the School also gets every research recipe added above,
		// infinite ones included.
		buildingRecipes[BuildingType.School] = researchRecipes;
	}

	#endregion

	#region Unlocks

	// What each knowledge, town level ("BaseLevel n") or building count ("Lodge x2") unlocks:
	// b: building, s: structure, i: placed item, f: farming action, r: recipe.
	static readonly string[] UnlockTable = {
		"KnowledgeFarming: b:Farm s:FarmTile f:ApplyWater r:ResearchPasture r:ResearchGrainProcessing r:ResearchMedicine",
		"KnowledgeForestry: b:Forester s:TreePlanter r:ResearchSpellGrowTree",
		"KnowledgeWoodwork: b:Workshop i:Wagon r:ResearchBoatbuilding r:ResearchLogicBasic r:ResearchConvertPaper r:ResearchConvertBooks",
		"KnowledgeStonework: b:Silo s:Road s:StoneBridge s:StoneWall s:StoneArch s:PillarScaffoldStone s:StoneBench r:ResearchMetal r:ResearchMining r:ResearchTerrain",
		"KnowledgePasture: b:Pasture f:ApplyFertilizer i:Caravan",
		"KnowledgeGrainProcessing: b:GrainMill r:ResearchBakery",
		"KnowledgeBakery: b:FancyFoods r:ResearchConvertBread",
		"KnowledgeMedicine: b:Hospital",
		"KnowledgeBoatbuilding: i:FishingBoat i:CargoBoat r:ResearchFishery",
		"KnowledgeFishery: b:Fishery",
		"KnowledgeMetalwork: r:ResearchMachinery r:ResearchJewelry",
		"KnowledgeMining: b:Mine r:ResearchMana",
		"KnowledgeMachinery: b:Packager i:Harvester r:ResearchSteamPower r:ResearchWaterPower r:ResearchRailway",
		"KnowledgeLogicBasic: s:ConveyorBeltCloth s:ConveyorBelt s:Splitter s:OneWay r:ResearchLogicIntermediate",
		"KnowledgeLogicIntermediate: s:Filter s:Sorter s:Pusher s:Grabber s:PathGate s:ConveyorBeltMagic r:ResearchLogic",
		"KnowledgeLogic: s:LogicGate s:LogicFunctionCounter s:LogicFunctionMath s:LogicFunctionTimer s:AgentTrigger s:InventorySensor s:WaterSensor s:PlayerToggleSensor s:Dam",
		"KnowledgeSteamPower: b:SteamPowerPlant s:SteamPipe s:SteamConnector s:DriveShaft",
		"KnowledgeWaterPower: s:WaterWheel",
		"KnowledgeRailway: s:Rail s:RailStop s:PoweredRail s:RailMagic i:RailCart",
		"KnowledgeJewelry: b:SpecialtyGoods r:ResearchMagicJewelry",
		"KnowledgeMana: b:Crusher b:EnchantedForge r:ResearchManaPower r:ResearchMagicTransmission r:ResearchElementalism r:ResearchSpellDestroy r:ResearchSpellGrowTree r:ResearchMagicJewelry",
		"KnowledgeManaPower: b:Diffuser s:ManaConsumer",
		"KnowledgeMagicTransmission: b:Recharger s:ManaPipe",
		"KnowledgeElementalism: b:Extractor r:ResearchFirePurification r:ResearchWaterPurification r:ResearchEarthPurification r:ResearchAirPurification r:ResearchElementalJewelry",
		"KnowledgeMagicJewelry: r:ResearchElementalJewelry",
		"KnowledgeFirePurification: b:FireShrine r:ResearchFireMastery r:ResearchBuildFireTemple r:ResearchElementalismAdvanced",
		"KnowledgeWaterPurification: b:WaterShrine r:ResearchWaterMastery r:ResearchBuildWaterTemple r:ResearchElementalismAdvanced",
		"KnowledgeEarthPurification: b:EarthShrine r:ResearchEarthMastery r:ResearchBuildEarthTemple r:ResearchElementalismAdvanced",
		"KnowledgeAirPurification: r:ResearchAirMastery r:ResearchBuildAirTemple r:ResearchElementalismAdvanced",
		"KnowledgeBuildFireTemple: b:FireTemple",
		"KnowledgeBuildWaterTemple: b:WaterTemple",
		"KnowledgeBuildEarthTemple: b:EarthTemple",
		"KnowledgeBuildAirTemple: b:AirTemple",
		"KnowledgeElementalismAdvanced: r:ResearchOmniTransmission r:ResearchBuildOmniTemple r:ResearchInfiniteGlobalSpeed r:ResearchInfiniteOmniTempleSpeed r:ResearchInfiniteFireTempleSpeed r:ResearchInfiniteWaterTempleSpeed r:ResearchInfiniteEarthTempleSpeed r:ResearchInfiniteAirTempleSpeed r:ResearchInfiniteFireShrineSpeed r:ResearchInfiniteWaterShrineSpeed r:ResearchInfiniteEarthShrineSpeed r:ResearchInfiniteAirShrineSpeed r:ResearchInfiniteRechargerSpeed r:ResearchInfiniteOmnistoneBonusSpeed r:ResearchInfiniteManaPipeSpeed r:ResearchInfiniteOmniPipeSpeed r:ResearchInfiniteCropYield r:ResearchInfiniteBeltSpeed r:ResearchInfiniteHouseMax",
		"KnowledgeOmniTransmission: s:OmniPipe s:OmniConnector",
		"KnowledgeBuildOmniTemple: b:OmniTemple",
		"Lodge x1: b:School",
		"Lodge x2: b:Market",
		"BaseLevel 1: b:Barn b:GeneralGoods",
	};

	void LoadUnlocks()
	{
		// Each row's key becomes one Requirement object, shared by everything that row unlocks.
		foreach (string row in UnlockTable) {
			string[] parts = row.Split(':');
			string[] key = Words(parts[0]);
			Requirement requirement;
			List<object> unlocks = null;
			// Three key forms: "BaseLevel 1" becomes a town level requirement, two words like
			// "Lodge x2" a building count with the leading x dropped, and a single knowledge name
			// a research requirement.
			if (key[0] == "BaseLevel") {
				requirement = new RequiredMinBaseLevel(int.Parse(key[1]));
			}
			else if (key.Length == 2) {
				// The count word must start with one character before the number, since
				// Substring(1) drops it before int.Parse.
				requirement = new RequiredMinBuildingCount(Parse<BuildingType>(key[0]), int.Parse(key[1].Substring(1)));
			}
			else {
				ItemType knowledge = Parse<ItemType>(key[0]);
				requirement = new RequiredResearch(knowledge);
				// Only knowledge rows record an unlock list; the same list object is stored here
				// and filled below.
				unlocks = new List<object>();
				researchUnlocks[knowledge] = unlocks;
			}
			// The tokens themselves hold a colon, so they are read from the whole row.
			foreach (string token in Words(row.Substring(row.IndexOf(": ") + 2))) {
				// Each token becomes a boxed enum of the kind its prefix names.
				object unlocked = BuildObject(token);
				if (unlocks != null) {
					unlocks.Add(unlocked);
				}
				if (unlocked is RecipeType) {
					// Recipe unlocks go onto the recipe's own requirements, so a recipe named in
					// several rows needs all of them: ResearchElementalismAdvanced needs the four
					// purification knowledges. The recipe must already be in recipes, or the
					// indexer throws KeyNotFoundException.
					recipes[(RecipeType)unlocked].requirements.Add(requirement);
					continue;
				}
				List<Requirement> list;
				// Boxed enum keys compare by type and value, so BuildingType and StructureType
				// members with the same number stay separate entries.
				if (!requirements.TryGetValue(unlocked, out list)) {
					list = new List<Requirement>();
					requirements[unlocked] = list;
				}
				// A building, structure, item or farming action named in several rows keeps one
				// requirement per row.
				list.Add(requirement);
			}
		}
	}

	public static List<Requirement> RequirementsFor(object buildObject)
	{
		List<Requirement> list;
		return instance.requirements.TryGetValue(buildObject, out list) ? list : noRequirements;
	}

	/// <summary>
	/// Buildings, structures, items, farming actions and research recipes a knowledge unlocks.
	/// </summary>
	public static List<object> UnlocksForResearch(ItemType knowledge)
	{
		List<object> list;
		// Knowledge with no unlock row gets a new empty list on each call; otherwise the stored
		// list itself is returned.
		return instance.researchUnlocks.TryGetValue(knowledge, out list) ? list : new List<object>();
	}

	public static bool IsResearchEnabled(RecipeType researchRecipe)
	{
		Recipe recipe = Crafting.GetRecipe(researchRecipe);
		// Looks the recipe up through Crafting; false when none is found, when it is disabled, or
		// when it is not a research recipe.
		return recipe != null && recipe.enabled && recipe.category == RecipeCategory.Research;
	}

	#endregion

	#region Costs

	/// <summary>
	/// Each row lists one cost per level, separated by '|'; all recipe names before the colon share
	/// those levels.
	/// </summary>
	static readonly string[] UpgradeTable = {
		"UpgradeBase: Wood 20 Gold 20 | Plank 20 Stone 20 Gold 50 | Plank 30 StoneSlab 20 Gold 100 | ReinforcedPlank 20 StoneSlab 30 Gold 200 | IronPlate 20 Gear 10 Gold 400 | IronPlate 40 Cloth 20 RedCoin 20 | EnchantedIronPlate 20 RedCoin 50 | EnchantedIronPlate 40 BlueCoin 50 | Omnistone 10 BlueCoin 100 | Omnistone 20 PurpleCoin 100",
		"UpgradeHouse: Plank 5 Gold 10 | StoneSlab 5 Gold 25 | ReinforcedPlank 5 Gold 60 | IronPlate 5 RedCoin 10",
		"UpgradePasture: Plank 10 Gold 20 | StoneSlab 10 Gold 50 | IronPlate 10 Gold 100",
		"UpgradeMine: Plank 10 Gold 20 | IronPlate 10 Gold 60 | Pickaxe 5 Gold 120",
		"UpgradeBarn: Plank 20 Gold 30 | StoneSlab 20 Gold 60 | IronPlate 20 Gold 120",
		"UpgradeFoodMarket UpgradeGeneralStore UpgradeHospital UpgradeSpecialtyGoods UpgradeFancyFoodMarket: Plank 10 Gold 50 | StoneSlab 10 Gold 100 | IronPlate 10 RedCoin 20 | EnchantedIronPlate 10 BlueCoin 20",
	};

	static readonly string[] BuildingCostTable = {
		"Lodge: Wood 8 Gold 5",
		"LumberMill: Wood 10",
		"Crate: Wood 5",
		"Barn: Plank 20",
		"Silo: StoneSlab 20 Plank 10",
		"Farm: Wood 10 Plank 5",
		"Forester: Wood 10",
		"Mine: Plank 10 Stone 10",
		"GrainMill: Plank 15 Stone 10",
		"Workshop: Plank 15 Stone 5",
		"School: Plank 20 StoneSlab 10 Gold 20",
		"Pasture: Plank 20 Gold 20",
		"Fishery: Plank 15",
		"Market: Plank 20 Gold 20",
		"GeneralGoods: Plank 20 StoneSlab 10 Gold 40",
		"Hospital: StoneSlab 20 Cloth 10 Gold 60",
		"SpecialtyGoods: StoneSlab 20 GoldIngot 5 Gold 100",
		"FancyFoods: StoneSlab 20 Gold 80",
		"Crusher: StoneSlab 10 IronPlate 10",
		"EnchantedForge: StoneSlab 20 IronPlate 10",
		"Extractor: IronPlate 10 Gear 5",
		"Diffuser: IronPlate 5 PurifiedMana 2",
		"Recharger: IronPlate 10 PurifiedMana 5",
		"SteamPowerPlant: IronPlate 20 Gear 10 StoneSlab 10",
		"Packager: Plank 10 Gear 5",
		"FireShrine: StoneSlab 20 PurifiedFire 5",
		"WaterShrine: StoneSlab 20 PurifiedWater 5",
		"EarthShrine: StoneSlab 20 PurifiedEarth 5",
		"FireTemple: StoneSlab 50 EnchantedIronPlate 10 PurifiedFire 20",
		"WaterTemple: StoneSlab 50 EnchantedIronPlate 10 PurifiedWater 20",
		"EarthTemple: StoneSlab 50 EnchantedIronPlate 10 PurifiedEarth 20",
		"AirTemple: StoneSlab 50 EnchantedIronPlate 10 PurifiedAir 20",
		"OmniTemple: StoneSlab 100 Omnistone 10",
	};

	/// <summary>
	/// Belts, rails and pipes cost one of the item of the same name, which MakeConveyorBelt and
	/// similar recipes produce.
	/// </summary>
	static readonly string[] StructureCostTable = {
		"Road: StoneSlab 1",
		"Chute: Plank 1",
		"ConveyorBelt: ConveyorBelt 1",
		"ConveyorBeltCloth: ConveyorBeltCloth 1",
		"ConveyorBeltMagic: ConveyorBeltMagic 1",
		"Rail: RailTile 1",
		"RailMagic: RailTileMagic 1",
		"PoweredRail: RailTile 1 IronPlate 1",
		"RailStop: RailTile 1 Plank 2",
		"SteamPipe: SteamPipe 1",
		"SteamConnector: IronPlate 2",
		"DriveShaft: IronPlate 1 Gear 1",
		"WaterWheel: Plank 5 Gear 2",
		"ManaPipe: ManaPipe 1",
		"ManaConsumer: PurifiedMana 1 StoneSlab 1",
		"OmniPipe: OmniPipe 1",
		"OmniConnector: Omnistone 1",
		"Support: Wood 1",
		"SupportHalf: Wood 1",
		"SupportRamp: Wood 1",
		"HalfSupportRamp: Wood 1",
		"SupportWalkable: Plank 1",
		"Stairs: Plank 1",
		"HalfStairs: Plank 1",
		"PillarScaffold: Wood 2",
		"PillarScaffoldStone: Stone 2",
		"WoodBridge: Plank 2",
		"StoneBridge: StoneSlab 2",
		"StoneArch: StoneSlab 2",
		"StoneWall: Stone 2",
		"WoodWall: Wood 2",
		"Blocker: Wood 1",
		"FarmTile: Wood 1",
		"TreePlanter: Wood 2",
		"DecorativeLantern: IronPlate 1",
		"PottedPlant: Stone 1",
		"FlowerPlanterRect: Stone 2",
		"WoodBench: Plank 2",
		"StoneBench: StoneSlab 2",
		"Filter: Plank 1 Gear 1",
		"Sorter: Plank 1 Gear 1",
		"Splitter: Plank 1 Gear 1",
		"OneWay: Plank 1",
		"Pusher: Plank 1 Gear 1",
		"Grabber: Plank 1 Gear 1",
		"PathGate: Plank 2",
		"LogicGate: Plank 1 Gear 1",
		"LogicFunctionCounter: Plank 1 Gear 1",
		"LogicFunctionMath: Plank 1 Gear 1",
		"LogicFunctionTimer: Plank 1 Gear 1",
		"AgentTrigger: Plank 1 Gear 1",
		"InventorySensor: Plank 1 Gear 1",
		"WaterSensor: Plank 1 Gear 1",
		"PlayerToggleSensor: Plank 1 Gear 1",
		"Dam: Plank 1 Gear 1",
	};

	// Each placed agent also takes one population.
	static readonly string[] PlaceItemCostTable = {
		"Worker: Gold 10",
		"Wagon: Plank 5 WoodWheel 4",
		"Harvester: IronPlate 5 Gear 2",
		"FishingBoat: Plank 10 Cloth 2",
		"CargoBoat: Plank 20 Cloth 5",
		"Caravan: Plank 10 WoodWheel 4 Leather 2",
		"RailCart: IronPlate 4 IronWheel 4",
	};

	void LoadUpgrades()
	{
		foreach (string row in UpgradeTable) {
			string[] parts = row.Split(':');
			List<ItemList> levels = new List<ItemList>();
			// UpgradeHouse gives four levels, from Plank 5 Gold 10 to IronPlate 5 RedCoin 10.
			foreach (string level in parts[1].Split('|')) {
				levels.Add(Costs(level));
			}
			foreach (string name in Words(parts[0])) {
				// The same levels list object is stored under each name, so the five market
				// upgrades share it.
				upgradeLevels[Parse<RecipeType>(name)] = levels;
			}
		}
	}

	void LoadCosts()
	{
		// Building, structure and agent costs share buildCosts and are kept apart by the enum type
		// of the boxed key: StructureType.ConveyorBelt costs one ItemType.ConveyorBelt.
		foreach (string row in BuildingCostTable) {
			string[] parts = row.Split(':');
			buildCosts[Parse<BuildingType>(parts[0])] = Costs(parts[1]);
		}
		foreach (string row in StructureCostTable) {
			string[] parts = row.Split(':');
			buildCosts[Parse<StructureType>(parts[0])] = Costs(parts[1]);
		}
		foreach (string row in PlaceItemCostTable) {
			string[] parts = row.Split(':');
			ItemList cost = Costs(parts[1]);
			// Added to every row of the place-item table, RailCart included: Worker ends up as
			// Gold 10 plus UtilityPopulationSize 1.
			cost.AddItem(ItemType.UtilityPopulationSize, 1);
			buildCosts[Parse<ItemType>(parts[0])] = cost;
		}
		// Terrain tools: raising costs Stone 2, and lowering or removing costs Gold 1; other
		// CursorTool values get no entry.
		buildCosts[CursorTool.BlockUp] = Costs("Stone 2");
		buildCosts[CursorTool.FlattenUp] = Costs("Stone 2");
		buildCosts[CursorTool.BlockDown] = Costs("Gold 1");
		buildCosts[CursorTool.FlattenDown] = Costs("Gold 1");
		buildCosts[CursorTool.RemoveBlock] = Costs("Gold 1");
		buildCosts[CursorTool.RemoveBlockFilter] = Costs("Gold 1");
		// The water and fertiliser actions cost their own item, any action that plants something
		// costs Gold 1, and an action matching none of these gets no entry.
		foreach (FarmingAction action in Enum.GetValues(typeof(FarmingAction))) {
			if (action == FarmingAction.ApplyWater) {
				buildCosts[action] = Costs("Water 1");
			}
			else if (action == FarmingAction.ApplyFertilizer) {
				buildCosts[action] = Costs("Fertilizer 1");
			}
			else if (Item.PlantedItemFromFarmingAction(action) != ItemType.None) {
				buildCosts[action] = Costs("Gold 1");
			}
		}
		// Every natural resource found in LoadFilters costs Gold 1 to remove.
		foreach (ItemType resource in naturalResources) {
			removeItemCosts[resource] = Costs("Gold 1");
		}
	}

	/// <summary>
	/// Each further terrain chunk costs 100 gold more than the last.
	/// </summary>
	public static ItemList CostForTerrainPurchase(int chunksPurchased)
	{
		ItemList cost = new ItemList();
		// The argument counts chunks already bought: 0 gives 100 gold, 2 gives 300.
		cost.AddItem(ItemType.Gold, 100 * (chunksPurchased + 1));
		return cost;
	}

	#endregion

	#region Buildings and structures

	void LoadBuildingDefs()
	{
		// A default def for every BuildingType, None included, is made before the overrides below,
		// so each lookup finds an entry.
		foreach (BuildingType b in Enum.GetValues(typeof(BuildingType))) {
			buildingDefs[b] = new BuildingDef();
		}
		BuildingDef d = buildingDefs[BuildingType.Base];
		d.usesSharedInventory = true;
		d.drawInventoryAsGrid = true;
		// Storage buildings and the Base share the common inventory; only storage gets an item
		// filter and adjacent transfers.
		foreach (BuildingType storage in new[] { BuildingType.Crate, BuildingType.Barn, BuildingType.Silo }) {
			d = buildingDefs[storage];
			d.isStorage = true;
			d.usesSharedInventory = true;
			d.hasItemFilter = true;
			d.isAdjacentTransferAllowed = true;
		}
		buildingDefs[BuildingType.Crate].footprintOverride = 1;
		buildingDefs[BuildingType.Market].distributedGoodsFilter = ItemType.FilterMarketFood;
		buildingDefs[BuildingType.GeneralGoods].distributedGoodsFilter = ItemType.FilterMarketGeneralGoods;
		buildingDefs[BuildingType.Hospital].distributedGoodsFilter = ItemType.FilterMarketHospital;
		buildingDefs[BuildingType.SpecialtyGoods].distributedGoodsFilter = ItemType.FilterMarketSpecialtyGoods;
		// These crafters are allowed multiple recipes and automatic recipe management; the School
		// gets only the latter.
		foreach (BuildingType crafter in new[] { BuildingType.Workshop, BuildingType.EnchantedForge, BuildingType.FancyFoods, BuildingType.Farm, BuildingType.Mine, BuildingType.Pasture }) {
			buildingDefs[crafter].allowMultipleRecipes = true;
			buildingDefs[crafter].allowAutoManageRecipes = true;
		}
		buildingDefs[BuildingType.School].allowAutoManageRecipes = true;
		// Input and progress items fixed per building: knowledge for the School, fuel for the
		// steam plant, and mana or elemental power for the forge, the extractor and the temples.
		buildingDefs[BuildingType.School].fixedInputItems = Items("FilterSchoolKnowledge");
		buildingDefs[BuildingType.SteamPowerPlant].fixedInputItems = Items("FilterFuel");
		buildingDefs[BuildingType.EnchantedForge].fixedProgressItems = Items("UtilityManaPower");
		buildingDefs[BuildingType.Extractor].fixedProgressItems = Items("UtilityManaPower");
		buildingDefs[BuildingType.FireTemple].fixedProgressItems = Items("UtilityElementalFirePower");
		buildingDefs[BuildingType.WaterTemple].fixedProgressItems = Items("UtilityElementalWaterPower");
		buildingDefs[BuildingType.EarthTemple].fixedProgressItems = Items("UtilityElementalEarthPower");
		buildingDefs[BuildingType.AirTemple].fixedProgressItems = Items("UtilityElementalAirPower");
		buildingDefs[BuildingType.Lodge].happinessBonusMultiplier = 1f;
	}

	public static BuildingDef GetBuildingDef(BuildingType t)
	{
		BuildingDef def;
		// Unknown types fall back to the None def, so the result is never null once loading is
		// done.
		return instance.buildingDefs.TryGetValue(t, out def) ? def : instance.buildingDefs[BuildingType.None];
	}

	public static bool IsBuildingEnabled(BuildingType t)
	{
		// Only None and Construction are disabled; every other building type counts as enabled.
		return t != BuildingType.None && t != BuildingType.Construction;
	}

	// Structure: category, overlay layer, equivalence layer, nav type of its cell and of its top, and
	// flags: b uses the block cursor, d ignores direction, t needs terrain below, x retired.
	static readonly string[] StructureDefTable = {
		"FootPath: Path None WorkerPaths FootPath None d",
		"Road: Path None WorkerPaths Road None d",
		"WoodBridge: Path None WorkerPaths FootPath None",
		"StoneBridge: Path None WorkerPaths FootPath None",
		"Chute: Path None ConveyorBelts Chute None",
		"ConveyorBelt ConveyorBeltCloth ConveyorBeltMagic: Path None ConveyorBelts ConveyorBelt None",
		"Rail RailMagic: Path None Rails Rail None d",
		"PoweredRail: Overlay None Overlays None None d",
		"RailStop: Path None Rails Rail None",
		"SteamPipe: Path Steam Overlays SteamPower None d",
		"SteamConnector DriveShaft: Overlay Steam Overlays None None",
		"ManaPipe: Path Mana Overlays ManaPipe None d",
		"ManaConsumer: Overlay Mana Overlays None None",
		"ManaProducer ManaDiffuser NeutralManaFilter FireFilter WaterFilter EarthFilter AirFilter FireConsumer WaterConsumer EarthConsumer AirConsumer: Overlay Mana Overlays None None x",
		"OmniPipe: Path Omni Overlays ManaPipe None d",
		"OmniConnector: Overlay Omni Overlays None None",
		"Filter Sorter Splitter Pusher Grabber OneWay PathGate Blocker AgentTrigger: Overlay None Overlays None None",
		"LogicGate LogicFunctionCounter LogicFunctionMath LogicFunctionTimer InventorySensor WaterSensor PlayerToggleSensor: Overlay None Overlays None None d",
		"Support SupportHalf SupportWalkable PillarScaffold PillarScaffoldStone StoneArch: None None Scaffolds None FootPath b d",
		"SupportRamp HalfSupportRamp Stairs HalfStairs: None None Scaffolds None FootPath b",
		"StoneWall WoodWall: None None None Unwalkable None b d",
		"FarmTile TreePlanter: None None None TerrainGrass None b d t",
		"DecorativeLantern PottedPlant FlowerPlanterRect: None None None None None d",
		"WoodBench StoneBench: None None None None None",
		"WaterWheel: None Steam None WaterPower None",
		"Dam: None None None None None",
	};

	void LoadStructureDefs()
	{
		// A def for every StructureType; None starts disabled and the others enabled until a table
		// row decides.
		foreach (StructureType s in Enum.GetValues(typeof(StructureType))) {
			ScriptableStructureDef def = ScriptableObject.CreateInstance<ScriptableStructureDef>();
			def.type = s.ToString();
			def.enabled = s != StructureType.None;
			scriptableStructureDefs[s] = def;
		}
		foreach (string row in StructureDefTable) {
			string[] parts = row.Split(':');
			string[] f = Words(parts[1]);
			// Words after the fifth field are flags joined into one string: "b d t" becomes "bdt",
			// and a row with exactly five fields has none.
			string flags = f.Length > 5 ? string.Join("", f, 5, f.Length - 5) : "";
			foreach (string name in Words(parts[0])) {
				// Every name on a row gets its own def object with the same values; a type on no
				// row keeps only its type and enabled flag.
				ScriptableStructureDef def = scriptableStructureDefs[Parse<StructureType>(name)];
				def.category = Parse<StructureCategory>(f[0]);
				def.overlayLayer = Parse<StructureOverlayLayer>(f[1]);
				def.equivalenceLayer = Parse<StructureEquivalenceLayer>(f[2]);
				def.navTypeForCenter = Parse<NavPathType>(f[3]);
				def.navTypeForTop = Parse<NavPathType>(f[4]);
				def.usesBlockCursor = flags.Contains("b");
				def.isDirectionAgnostic = flags.Contains("d");
				def.requiresTerrainBase = flags.Contains("t");
				// Flag x disables the type; any other listed type is enabled again.
				def.enabled = !flags.Contains("x");
			}
		}
		// Stands in for the model each structure asset points at.
		foreach (KeyValuePair<StructureType, ScriptableStructureDef> pair in scriptableStructureDefs) {
			// Creates one inactive GameObject per structure type, None included, named after the
			// type.
			GameObject prefab = new GameObject(pair.Key + " Prefab");
			prefab.SetActive(false);
			pair.Value.prefab = prefab;
		}
	}

	public static ScriptableStructureDef GetStructureDef(StructureType t)
	{
		ScriptableStructureDef def;
		// Falls back to the None def, as GetBuildingDef does.
		return instance.scriptableStructureDefs.TryGetValue(t, out def) ? def : instance.scriptableStructureDefs[StructureType.None];
	}

	#endregion

	#region Start conditions and limits

	void LoadStartConditions()
	{
		// Each start state gets a town level, starting items and research: Farming begins at level
		// 0 with KnowledgeFarming only.
		AddStart(StartState.Farming, 0, "Wood 20 Plank 10 Gold 50", "KnowledgeFarming");
		AddStart(StartState.Machines, 2, "Wood 50 Plank 30 Stone 30 IronPlate 10 Gold 150", "KnowledgeFarming KnowledgeWoodwork KnowledgeStonework KnowledgeMetalwork KnowledgeLogicBasic");
		AddStart(StartState.Magic, 3, "Wood 50 Plank 30 Stone 30 IronPlate 20 PurifiedMana 10 Gold 250", "KnowledgeFarming KnowledgeWoodwork KnowledgeStonework KnowledgeMetalwork KnowledgeMining KnowledgeMana KnowledgeMagicTransmission");

		// Lodge limits rise from 3 to 45 over eleven entries.
		buildingMaximums[BuildingType.Lodge] = new[] { 3, 5, 8, 11, 14, 18, 22, 27, 32, 38, 45 };
		// One array object is shared by the five types below, so changing an entry changes all of
		// them.
		int[] few = { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6 };
		foreach (BuildingType b in new[] { BuildingType.School, BuildingType.Market, BuildingType.GeneralGoods, BuildingType.Hospital, BuildingType.SpecialtyGoods }) {
			buildingMaximums[b] = few;
		}
		// The first threshold is 0 with no bonus; the last, 5000, gives 1.
		happinessRewards = new List<KeyValuePair<int, float>> {
			new KeyValuePair<int, float>(0, 0f),
			new KeyValuePair<int, float>(100, 0.1f),
			new KeyValuePair<int, float>(300, 0.2f),
			new KeyValuePair<int, float>(600, 0.3f),
			new KeyValuePair<int, float>(1000, 0.4f),
			new KeyValuePair<int, float>(2000, 0.6f),
			new KeyValuePair<int, float>(3500, 0.8f),
			new KeyValuePair<int, float>(5000, 1f),
		};
	}

	void AddStart(StartState state, int baseLevel, string resources, string research)
	{
		StartConditions conditions = new StartConditions();
		conditions.baseLevel = baseLevel;
		// Resources become an item count list and research a list of knowledge items; both are
		// parsed, so unknown names throw.
		conditions.startingResources = Costs(resources).ItemCountList();
		conditions.startingResearch = Items(research);
		startConditions[state] = conditions;
	}

	#endregion

	#region Helpers

	public static bool TryParse<T>(string s, out T result) where T : struct
	{
		// Unlike Parse, this never throws: null or an unknown name gives false, with result left
		// at its default value. Matching is case-sensitive.
		result = default(T);
		return s != null && Enum.TryParse(s, false, out result);
	}

	public static string PrintedList<T>(List<T> list)
	{
		// Null gives "null", an empty list gives "[]", and a list of 1 and 2 gives "[1, 2]", using
		// each element's ToString.
		if (list == null) {
			return "null";
		}
		StringBuilder sb = new StringBuilder("[");
		for (int i = 0; i < list.Count; i++) {
			if (i > 0) {
				sb.Append(", ");
			}
			sb.Append(list[i]);
		}
		return sb.Append("]").ToString();
	}

	#endregion
}
