using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A lodge. It takes in sellable goods, consumes them into its satisfaction bars, pays their coins
/// to the player, and provides happiness and population capacity that grow with its upgrade level.
/// </summary>
public class House : Building
{
	public List<Market> linkedMarkets;
	public HashSet<GridPos> cachedNavFootprint;
	public bool isCachedNavFootprintStale = true;
	public HouseNetwork parentHouseNetwork;

	public const int basePopulation = 4;

	public int numLevelUpgrades { get { return LevelOfUpgrade(RecipeType.UpgradeHouse); } }

	protected override void Awake()
	{
		base.Awake();
		linkedMarkets = new List<Market>();
		cachedNavFootprint = new HashSet<GridPos>();
		parentHouseNetwork = new HouseNetwork();
		parentHouseNetwork.Add(this);
	}

	protected override void OnCreatedFromCursor(BuildingType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		UpdateLockedCategories();
		BuildingManager.isHouseNetworkMetadataStale = true;
		BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
	}

	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		UpdateLockedCategories();
		CalcHappinessProvided();
	}

	public override void OnUpgraded()
	{
		UpdateLockedCategories();
		CalcHappinessProvided();
		base.OnUpgraded();
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		foreach (Market m in linkedMarkets)
		{
			if (null != m)
				m.linkedHouses.Remove(this);
		}
		linkedMarkets.Clear();
		parentHouseNetwork.Remove(this);
		base.RemoveFromGame(updateMetadata);
	}

	public int CalcCapacity()
	{
		return Mathf.RoundToInt(basePopulation * (1f + numLevelUpgrades * Data.HouseUpgradeBonus));
	}

	/// <summary>
	/// The footprint cells plus the ring round them; markets whose network touches it reach the
	/// house.
	/// </summary>
	public override void CalcAllLinkedPositions()
	{
		base.CalcAllLinkedPositions();
		cachedNavFootprint.Clear();
		if (null != block)
			LoadPotentialLinkedPositions(cachedNavFootprint, type, block.Position);
		isCachedNavFootprintStale = false;
	}

	public bool IsLinkedToMarketType(BuildingType t)
	{
		foreach (Market m in linkedMarkets)
		{
			if (null != m && m.type == t)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The goods categories of every bar the house's level has opened.
	/// </summary>
	public override HashSet<ItemType> ItemsAccepted()
	{
		HashSet<ItemType> accepted = new HashSet<ItemType>();
		if (null == itemConsumer)
			return accepted;
		foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues)
		{
			if (!kvp.Value.isLocked)
				accepted.Add(kvp.Key);
		}
		return accepted;
	}

	/// <summary>
	/// How badly the house wants any of the listed goods: the largest room left in an open bar
	/// that one of them fills.
	/// </summary>
	public float HighestDemandForItemInList(ItemList list)
	{
		float best = 0f;
		if (null == itemConsumer)
			return best;
		foreach (KeyValuePair<ItemType, int> kvp in list.items)
		{
			if (kvp.Value <= 0)
				continue;
			ProgressValueHappiness bar = itemConsumer.GetSupplyValue(kvp.Key);
			if (null == bar || bar.isLocked)
				continue;
			float demand = bar.RemainingCapacity();
			if (demand > best)
				best = demand;
		}
		return best;
	}

	/// <summary>
	/// Bars whose category needs more upgrades than the house has stay locked.
	/// </summary>
	void UpdateLockedCategories()
	{
		if (null == itemConsumer)
			return;
		foreach (ProgressValueHappiness bar in itemConsumer.resourceValues.Values)
		{
			if (null != bar.satisfactionCategory)
				bar.isLocked = numLevelUpgrades < bar.satisfactionCategory.minHouseUpgrades;
		}
	}

	public override void UpdateBuildingSimulation()
	{
		base.UpdateBuildingSimulation();
		if (TimeManager.isPaused || null == itemConsumer)
			return;
		bool changed = itemConsumer.didStateChange;
		if (inventory.totalItemCount > 0 && TryConsumeGood())
			changed = true;
		if (changed)
			CalcHappinessProvided();
	}

	/// <summary>
	/// Consumes one held good into the lowest bar that takes it and pays its coins.
	/// </summary>
	bool TryConsumeGood()
	{
		ItemType consumed;
		if (itemConsumer.TryConsumeFromInventory(inventory.itemList, out consumed) != ProductionState.Producing)
			return false;
		inventory.RemoveItem(consumed, 1);
		Consume(consumed);
		OnInventoryChanged(InventoryChangeMode.Remove);
		return true;
	}

	/// <summary>
	/// Fills the bars a good satisfies and pays its price, whether it came from the house's own
	/// stock or a market.
	/// </summary>
	public void Consume(ItemType good)
	{
		ProgressValueHappiness bar = itemConsumer.GetSupplyValue(good);
		if (null != bar)
			bar.Consume(good);
		HouseSellData sellData;
		if (Data.Instance.houseSellData.TryGetValue(good, out sellData))
		{
			itemConsumer.SupplySatisfactionBars(sellData);
			GameManager.Instance.ModifyPlayerResource(targetID, sellData.coinType, sellData.goldValue);
		}
		CalcHappinessProvided();
	}

	/// <summary>
	/// Each open, satisfied bar adds its category's value; the total feeds the town's happiness.
	/// </summary>
	public void CalcHappinessProvided()
	{
		int total = 0;
		if (null != itemConsumer)
		{
			foreach (ProgressValueHappiness bar in itemConsumer.resourceValues.Values)
			{
				if (!bar.isLocked)
					total += bar.HappinessValue() * (int)Data.ValueForSatisfyingCategory(bar.progressType);
			}
		}
		if (total != currentHappinessProvided)
		{
			currentHappinessProvided = total;
			GameManager.Instance.isHappinessStale = true;
		}
	}
}
