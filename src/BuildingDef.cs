using System.Collections.Generic;

// an extra layer of abstraction separating the building system from actual content definitions
public class BuildingDef
{
	public bool isStorage = false;
	public bool usesSharedInventory = false;
	public bool isAdjacentTransferAllowed = false;
	public bool hasItemFilter = false;
	public int footprintOverride;
	public int footprintHeightOverride; // necessary for multigrid, specifies how many y-slots a building will attempt to expand to, per update
	public int footprintBaseOverride; // necessary for multigrid, specifies how many y-slots a building should default to
	public float happinessBonusMultiplier; // multiplier against net happiness of connected houses, for bonus or drain buildings
	public bool allowAutoManageRecipes = false;
	public bool forceAutoManageRecipes = false;
	public bool allowMultipleRecipes = false;
	public bool drawInventoryAsGrid = false;
	public ItemType distributedGoodsFilter = ItemType.Invalid;
	public List<ItemType> fixedInputItems;
	public List<ItemType> fixedProgressItems;

	/// <summary>
	/// Copies the definition's settings onto a freshly created building. Lodge, market and
	/// fixed-input settings are applied in order, and a later item filter assignment replaces an
	/// earlier one.
	/// </summary>
	public void ConfigureBuilding(Building b)
	{
		// set some pre-baked common values
		b.inventory.isStorage = isStorage;

		// slot uniqueness is forced on most market buildings
		b.inventory.forceSlotUniqueness = b.type == BuildingType.Lodge || Building.IsMarket(b.type)
			|| b.type == BuildingType.OmniTemple || b.type == BuildingType.Packager;

		// Lodge inventories can't be deleted from, so house stock survives player clearing.
		b.inventory.isDeletionPrevented = b.type == BuildingType.Lodge;

		if (b.type == BuildingType.Base)
			b.inventory.forceSlotUniqueness = true;

		// allowed by a town hall level
		b.inventory.isExpandableHouse = b.type == BuildingType.Lodge;

		// some buildings share the inventory of others
		b.inventory.usesSharedInventory = usesSharedInventory;

		// usually 'isStorage' storage buildings are list-rendered, not grid-rendered
		// but custom behavior can be specified
		b.inventory.drawAsGrid = drawInventoryAsGrid;
		
		b.allowMultipleRecipes = allowMultipleRecipes;
		b.isAdjacentTransferAllowed = isAdjacentTransferAllowed;

		b.happinessBonusMultiplier = happinessBonusMultiplier;

		// Invalid means no distributed goods; otherwise every item in the filter is appended, so
		// calling this twice on the same building would add duplicates.
		if (distributedGoodsFilter != ItemType.Invalid)
			b.distributedGoodsCategories.AddRange(Data.ItemsInFilter(distributedGoodsFilter));

		// some buildings are filter-specific, like the general goods market
		if (b.type == BuildingType.Lodge)
		{
			b.itemFilter = new PropertyItem<ItemType>();
			b.itemFilter.isFixed = true;
			b.itemFilter.InitializeValue(ItemType.FilterSellable);

			b.itemConsumer = b.gameObject.AddComponent<ItemConsumer>();
			b.itemConsumer.ConfigureHouse();
		}

		if (Building.IsMarket(b.type))
		{
			b.itemFilter = new PropertyItem<ItemType>();
			b.itemFilter.isFixed = true;
			
			if (b.type == BuildingType.Market)
			{
				b.itemFilter.InitializeValue(ItemType.FilterMarketFood);
			}
			else if (b.type == BuildingType.GeneralGoods)
			{
				b.itemFilter.InitializeValue(ItemType.FilterMarketGeneralGoods);
			}
			else if (b.type == BuildingType.Hospital)
			{
				b.itemFilter.InitializeValue(ItemType.FilterMarketHospital);
			}
			else if (b.type == BuildingType.SpecialtyGoods)
			{
				b.itemFilter.InitializeValue(ItemType.FilterMarketSpecialtyGoods);
			}
		}

		if (fixedInputItems != null)
		{
			foreach (ItemType input in fixedInputItems)
			{
				// Plain filters are expanded into every physical item they recursively contain.
				// Conversion filters and concrete items are kept as they are.
				if (Item.IsFilter(input) && !Item.IsConversionFilter(input))
				{
					foreach (ItemType concreteInput in Data.PhysicalItemsInRecursiveFilter(input))
						b.fixedInputItems.Add(concreteInput);
				}
				else
					b.fixedInputItems.Add(input);
			} 
		}
		
		if (fixedProgressItems != null)
		{
			foreach (ItemType progItem in fixedProgressItems)
				b.CreateProgressValueForElement(progItem);
		}

		// Runs last, so when hasItemFilter is set it replaces any fixed filter set above for
		// lodges or markets with an editable one that reports changes.
		if (hasItemFilter)
			b.itemFilter = new PropertyItem<ItemType>(b.OnPropertyChanged);
	}
}
