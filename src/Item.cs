using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Rules about item types: their bands, filter membership, packages, planting and saving. The
/// filter contents themselves live in Data.
/// </summary>
public class Item
{
	// A package holds four of one item; its value is the item's value plus this offset.
	public const int PackageOffset = 70000;

	#region Bands

	public static bool IsFilter(ItemType t)
	{
		return (int)t >= 10000 && (int)t < 20000;
	}

	public static bool IsUpgrade(ItemType t)
	{
		return (int)t >= 20000 && (int)t < 30000;
	}

	public static bool IsUtility(ItemType t)
	{
		return (int)t >= 30000 && (int)t < 40000;
	}

	public static bool IsResearch(ItemType t)
	{
		return (int)t >= 40000 && (int)t < 50000;
	}

	public static bool IsInfiniteResearch(ItemType t)
	{
		return (int)t >= 45000 && (int)t < 50000;
	}

	public static bool IsCurrency(ItemType t)
	{
		return (int)t >= 50000 && (int)t < 60000;
	}

	public static bool IsPackage(ItemType t)
	{
		return (int)t > PackageOffset && (int)t < PackageOffset + 10000;
	}

	public static bool IsItemAgent(ItemType t)
	{
		switch (t) {
			case ItemType.Worker:
			case ItemType.Wagon:
			case ItemType.Harvester:
			case ItemType.FishingBoat:
			case ItemType.Caravan:
			case ItemType.CargoBoat:
				return true;
		}
		return false;
	}

	public static bool IsConveyor(ItemType t)
	{
		return t == ItemType.RailCart || t == ItemType.PhysicalItemMover || t == ItemType.ManaPipeItem;
	}

	public static bool IsBoat(ItemType t)
	{
		return t == ItemType.FishingBoat || t == ItemType.CargoBoat;
	}

	public static bool IsEnabled(ItemType t)
	{
		return t != ItemType.None && t != ItemType.Invalid;
	}

	public static bool IsSeedFilter(ItemType t)
	{
		return t == ItemType.FilterFarmSeeds || t == ItemType.FilterTreeSeeds || t == ItemType.FilterManaSeeds;
	}

	public static bool IsConversionFilter(ItemType t)
	{
		return Data.Instance.filterConversions.ContainsKey(t);
	}

	public static bool IsSellableAtHouse(ItemType t)
	{
		return Data.Instance.houseSellData.ContainsKey(t);
	}

	#endregion

	#region Filters

	/// <summary>
	/// True when the item is the filter itself or sits anywhere below it. FilterAnything matches
	/// every type, packages match only FilterPackage and FilterAnything, and None matches nothing.
	/// </summary>
	public static bool MatchesFilter(ItemType item, ItemType filter)
	{
		if (item == filter) {
			return item != ItemType.None;
		}
		if (filter == ItemType.None || item == ItemType.None || !IsFilter(filter)) {
			return false;
		}
		if (filter == ItemType.FilterAnything) {
			return true;
		}
		if (IsPackage(item)) {
			return filter == ItemType.FilterPackage;
		}
		return Data.AllInRecursiveFilter(filter).Contains(item);
	}

	/// <summary>
	/// Same answer as MatchesFilter; the filter contents it reads are cached by Data.
	/// </summary>
	public static bool MatchesFilterCache(ItemType item, ItemType filter)
	{
		return MatchesFilter(item, filter);
	}

	public static bool MatchesFilterSet(ItemType item, HashSet<ItemType> filters)
	{
		if (filters == null) {
			return false;
		}
		foreach (ItemType filter in filters) {
			if (MatchesFilter(item, filter)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Slot designations: None accepts anything, and a package also passes a filter that its
	/// contents pass.
	/// </summary>
	public static bool MatchesPackageFilter(ItemType item, ItemType filter)
	{
		if (filter == ItemType.None) {
			return true;
		}
		if (MatchesFilter(item, filter)) {
			return true;
		}
		return IsPackage(item) && filter != ItemType.FilterPackable && MatchesFilter(UnpackedItem(item), filter);
	}

	/// <summary>
	/// Units a conversion filter counts for one item, such as fuel value. Other filters count a
	/// matching item as 1. Zero means the item does not fit.
	/// </summary>
	public static int ConvertedFilterValue(ItemType item, ItemType filter)
	{
		Dictionary<ItemType, int> values;
		if (Data.Instance.filterConversions.TryGetValue(filter, out values)) {
			int value;
			if (item == filter) {
				return 1;
			}
			return values.TryGetValue(item, out value) ? value : 0;
		}
		return MatchesFilter(item, filter) ? 1 : 0;
	}

	/// <summary>
	/// Adds to output the types wanted by both lists. When one side holds a filter the more specific
	/// type is kept, and an empty side places no restriction.
	/// </summary>
	public static void LoadMergedIntoList(List<ItemType> wanted, HashSet<ItemType> accepted, HashSet<ItemType> output)
	{
		if (accepted == null || accepted.Count == 0) {
			if (wanted != null) {
				output.UnionWith(wanted);
			}
			return;
		}
		if (wanted == null || wanted.Count == 0) {
			output.UnionWith(accepted);
			return;
		}
		foreach (ItemType w in wanted) {
			foreach (ItemType a in accepted) {
				if (MatchesFilter(w, a)) {
					output.Add(w);
				}
				else if (MatchesFilter(a, w)) {
					output.Add(a);
				}
			}
		}
	}

	#endregion

	#region Packages and elements

	public static ItemType PackedItem(ItemType t)
	{
		return (ItemType)((int)t + PackageOffset);
	}

	public static ItemType UnpackedItem(ItemType t)
	{
		return IsPackage(t) ? (ItemType)((int)t - PackageOffset) : t;
	}

	public static ItemType DepletedVersion(ItemType t)
	{
		switch (t) {
			case ItemType.PurifiedMana: return ItemType.DepletedMana;
			case ItemType.PurifiedFire: return ItemType.DepletedFire;
			case ItemType.PurifiedWater: return ItemType.DepletedWater;
			case ItemType.PurifiedEarth: return ItemType.DepletedEarth;
			case ItemType.PurifiedAir: return ItemType.DepletedAir;
		}
		return t;
	}

	#endregion

	#region Resources and planting

	/// <summary>
	/// Crops need a farm tile, trees a tree planter; anything else grows without a structure.
	/// </summary>
	public static StructureType RequiredPlantStructure(ItemType t)
	{
		if (Data.ItemsInFilter(ItemType.FilterPlantable).Contains(t)) {
			return StructureType.FarmTile;
		}
		if (Data.ItemsInFilter(ItemType.FilterForesterOutput).Contains(t) || Data.ItemsInFilter(ItemType.FilterFruit).Contains(t)) {
			return StructureType.TreePlanter;
		}
		return StructureType.None;
	}

	public static StructureType RequiredPlantStructure(FarmingAction action)
	{
		return RequiredPlantStructure(PlantedItemFromFarmingAction(action));
	}

	public static bool IsGrowable(ItemType t)
	{
		return RequiredPlantStructure(t) != StructureType.None;
	}

	/// <summary>
	/// Growth per second of game time; a source is grown at 1.
	/// </summary>
	public static float DefaultGrowSpeed(ItemType t)
	{
		StructureType plant = RequiredPlantStructure(t);
		if (plant == StructureType.FarmTile) {
			return 1f / 60f;
		}
		if (plant == StructureType.TreePlanter) {
			return 1f / 120f;
		}
		return 1f / 90f;
	}

	/// <summary>
	/// Planting actions are named Plant followed by the item they plant.
	/// </summary>
	public static ItemType PlantedItemFromFarmingAction(FarmingAction action)
	{
		string name = action.ToString();
		ItemType planted;
		if (name.StartsWith("Plant") && Enum.TryParse(name.Substring(5), false, out planted) && Enum.IsDefined(typeof(ItemType), planted)) {
			return planted;
		}
		return ItemType.None;
	}

	public static FarmingAction FarmingActionForItemType(ItemType t)
	{
		FarmingAction action;
		if (Enum.TryParse("Plant" + t, false, out action) && Enum.IsDefined(typeof(FarmingAction), action)) {
			return action;
		}
		return FarmingAction.None;
	}

	/// <summary>
	/// Trees and rocks slow every agent but workers; smaller sources are walked over.
	/// </summary>
	public static NavModifier NavModifierForItemSource(ItemType t)
	{
		if (MatchesFilter(t, ItemType.FilterMineOutput) || MatchesFilter(t, ItemType.FilterForesterOutput)) {
			return NavModifier.Difficult;
		}
		return NavModifier.None;
	}

	/// <summary>
	/// How far agents look for a source of the item: natural resources nearby only, goods in
	/// buildings anywhere on the map.
	/// </summary>
	public static int MaxResourceSearchDistance(ItemType t)
	{
		if (Data.Instance.naturalResources.Contains(t) || Data.Instance.naturalResourceFilters.Contains(t)) {
			return Data.MaxSuggestionDistance;
		}
		return 1000;
	}

	#endregion

	#region Text

	public static string Serialized(ItemType t)
	{
		return t.ToString();
	}

	/// <summary>
	/// Reads a name or number written by Serialized; anything else gives None.
	/// </summary>
	public static ItemType Deserialized(string s)
	{
		ItemType t;
		if (!string.IsNullOrEmpty(s) && Enum.TryParse(s, false, out t)) {
			return t;
		}
		return ItemType.None;
	}

	public static string PrintedItemList(IEnumerable<ItemType> items)
	{
		if (items == null) {
			return "None";
		}
		StringBuilder sb = new StringBuilder();
		foreach (ItemType t in items) {
			if (sb.Length > 0) {
				sb.Append(", ");
			}
			sb.Append(t);
		}
		return sb.ToString();
	}

	#endregion

	/// <summary>
	/// Moves between minAmount and maxAmount of one type. Nothing moves when fewer than minAmount
	/// are held or fit; Partial means less than maxAmount moved.
	/// </summary>
	public static ItemTransferResult TryTransfer(ItemType type, int minAmount, int maxAmount, Inventory source, Inventory destination)
	{
		if (type == ItemType.None) {
			return ItemTransferResult.NoItemSpecified;
		}
		int held = source.Count(type);
		if (held < minAmount || held <= 0) {
			return ItemTransferResult.InsufficientSourceItem;
		}
		if (!destination.IsCompatibleType(type)) {
			return ItemTransferResult.IncompatibleType;
		}
		int space = destination.RemainingItemCapacity(type, SlotFilter.ExcludeOutput);
		if (space < minAmount || space <= 0) {
			return ItemTransferResult.NotEnoughSpace;
		}
		int amount = Math.Min(maxAmount, Math.Min(held, space));
		source.RemoveItem(type, amount);
		destination.AddItem(type, amount, SlotFilter.ExcludeOutput);
		return amount >= maxAmount ? ItemTransferResult.Success : ItemTransferResult.Partial;
	}
}
