using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sells the goods workers bring to the houses its road network reaches. Each sale fills the
/// house's satisfaction and pays the good's price; more upgraded houses in reach raise the market's
/// tier, which lets it hold more of each good.
/// </summary>
public class Market : Building
{
	public HashSet<House> linkedHouses;
	public HashSet<GridPos> cachedInfluenceNetwork;
	// a change of the road network anywhere may change what the market reaches
	public bool isCachedNetworkStale
	{
		get { return isNetworkStale || BlockManager.Instance.isHouseMarketRoadNetworkStale; }
		set { isNetworkStale = value; }
	}
	bool isNetworkStale = true;
	public int derivedLinkedHouseUpgrades;
	public ProgressValueCounter tierProgress;

	public const int maxTier = 5;
	public float saleInterval = 4f;
	float saleTimer;

	protected override void Awake()
	{
		base.Awake();
		linkedHouses = new HashSet<House>();
		cachedInfluenceNetwork = new HashSet<GridPos>();
		tierProgress = new ProgressValueCounter();
		tierProgress.maxValue = 1;
	}

	protected override void OnCreatedFromCursor(BuildingType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		if (null == itemConsumer && null != itemFilter && itemFilter.value != ItemType.None)
		{
			itemConsumer = gameObject.AddComponent<ItemConsumer>();
			itemConsumer.Configure(itemFilter.value, new float[maxTier]);
		}
		// the sell recipe sets the pace of sales; the market sells by itself rather than running it
		foreach (RecipeType rt in PotentialRecipeTypesForBuilding(type))
		{
			Recipe r = Crafting.GetRecipe(rt);
			if (null != r && r.cachedOutput.Exists(ic => ic.itemType == ItemType.UtilitySellToHouses) && r.craftingTime > 0f)
				saleInterval = r.craftingTime;
		}
		BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
	}

	protected override bool IsDefaultRecipe(Recipe r)
	{
		return false;
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		foreach (House h in linkedHouses)
		{
			if (null != h)
				h.linkedMarkets.Remove(this);
		}
		linkedHouses.Clear();
		BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
		base.RemoveFromGame(updateMetadata);
	}

	/// <summary>
	/// Tier 1, plus one for each requirement in turn that the linked house upgrades meet.
	/// </summary>
	public int MaxTier()
	{
		IList<int> reqs = Data.Instance.marketTierRequirements;
		int tier = 1;
		while (tier < maxTier && tier - 1 < reqs.Count && derivedLinkedHouseUpgrades >= reqs[tier - 1])
			tier++;
		return tier;
	}

	public override void CalcStaticProductionModifier()
	{
		base.CalcStaticProductionModifier();
		derivedLinkedHouseUpgrades = 0;
		foreach (House h in linkedHouses)
		{
			if (null != h)
				derivedLinkedHouseUpgrades += h.numLevelUpgrades + 1;
		}
		int tier = MaxTier();
		IList<int> reqs = Data.Instance.marketTierRequirements;
		tierProgress.maxValue = tier - 1 < reqs.Count ? Mathf.Max(1, reqs[tier - 1]) : Mathf.Max(1, derivedLinkedHouseUpgrades);
		tierProgress.SetValue(derivedLinkedHouseUpgrades, true);
		if (null != itemConsumer)
			itemConsumer.SetMaxValue(tier);
	}

	/// <summary>
	/// The nodes near the market, then along worker paths up to the maximum path length and
	/// radius. Houses whose footprint touches this set are in reach.
	/// </summary>
	public override void CalcAllLinkedPositions()
	{
		base.CalcAllLinkedPositions();
		cachedInfluenceNetwork.Clear();
		isCachedNetworkStale = false;
		if (null == block)
			return;
		NavSearchConditionMarketPath condition = NavManager.Instance.searchConditionMarketPath;
		condition.origin = block.Position;
		foreach (NavData n in NavManager.Instance.NavListWithCondition(NavManager.Instance.GetData(block.Position), condition))
			cachedInfluenceNetwork.Add(n.position);
	}

	public override void UpdateBuildingSimulation()
	{
		base.UpdateBuildingSimulation();
		if (TimeManager.isPaused)
			return;
		UpdateStockBars();
		saleTimer += TimeManager.deltaGameTime * Mathf.Max(0.1f, 1f + productionModifierFinal);
		if (saleTimer < saleInterval)
			return;
		saleTimer = 0f;
		SellToLinkedHouses();
	}

	/// <summary>
	/// Each linked house buys at most one good per sale round: one it can take right now.
	/// </summary>
	void SellToLinkedHouses()
	{
		bool sold = false;
		foreach (House h in linkedHouses)
		{
			if (null == h || null == h.itemConsumer)
				continue;
			foreach (ItemSlot slot in inventory.itemSlotList.itemSlots)
			{
				if (slot.itemCount <= 0)
					continue;
				ItemType good = slot.filledItemType;
				ProgressValueHappiness bar = h.itemConsumer.GetSupplyValue(good);
				if (null == bar || bar.isLocked || !h.itemConsumer.CanConsume(good))
					continue;
				slot.RemoveItems(1);
				h.Consume(good);
				sold = true;
				break;
			}
		}
		if (sold)
			OnInventoryChanged(InventoryChangeMode.Remove);
	}

	void UpdateStockBars()
	{
		if (null == itemConsumer)
			return;
		foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues)
			kvp.Value.currentValue = Mathf.Min(kvp.Value.maxValue, inventory.CountFilter(kvp.Key));
	}
}
