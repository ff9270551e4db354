using UnityEngine;

/// <summary>
/// Where mana pipes meet a building. Charged pipe items stop here and pour their charge into the
/// building's power for their element; a building that takes pipe items as inputs receives them
/// through its recipes instead.
/// </summary>
public class ManaConnector : PipeItemTransmitter
{
	public PropertyItem<AccessType> accessType;
	public Building parentChargeTarget;
	public Building parentRecevier;
	public ManaPipeItem attachedItem;

	// charge poured per second of game time
	public const float disperseRate = 1f;

	protected override void Awake()
	{
		base.Awake();
		accessType = new PropertyItem<AccessType>(OnAccessChanged);
		accessType.InitializeValue(AccessType.In);
	}

	void OnAccessChanged()
	{
		ScanConnections();
	}

	public override void ScanConnections()
	{
		base.ScanConnections();
		parentChargeTarget = null;
		parentRecevier = null;
		if (null == columnBuilding || accessType.value == AccessType.Out)
			return;
		if (columnBuilding.CanLinkToMana())
			parentChargeTarget = columnBuilding;
		else
			parentRecevier = columnBuilding;
	}

	public override void ClearAllEntityLinks()
	{
		base.ClearAllEntityLinks();
		parentChargeTarget = null;
		parentRecevier = null;
	}

	public override bool CanReceive()
	{
		return accessType.value != AccessType.Out && null == attachedItem;
	}

	public override bool CanTransmit()
	{
		return accessType.value != AccessType.In;
	}

	public bool TryAttachPipeItem(ManaPipeItem item)
	{
		if (null == parentChargeTarget || (null != attachedItem && attachedItem != item))
			return false;
		if (null == parentChargeTarget.ProgressValueForElement(ElementForCarriedItem(item.carriedItem)))
			return false;
		attachedItem = item;
		item.activeConsumer = this;
		item.moveState = MoveState.ReachedTarget;
		return true;
	}

	public void DetachPipeItem(ManaPipeItem item)
	{
		if (attachedItem == item)
			attachedItem = null;
		if (item.activeConsumer == this)
			item.activeConsumer = null;
	}

	/// <summary>
	/// Moves charge from the item into the target's power, as much as the time step, the item and
	/// the room left allow. True when any moved.
	/// </summary>
	public bool TryDisperse(ManaPipeItem item, float delta)
	{
		if (null == parentChargeTarget)
			return false;
		ProgressValue power = parentChargeTarget.ProgressValueForElement(ElementForCarriedItem(item.carriedItem));
		if (null == power)
			return false;
		float amount = Mathf.Min(item.chargeRemaining, delta * disperseRate, power.RemainingCapacity());
		if (amount <= 0f)
			return false;
		item.chargeRemaining -= amount;
		// float steps can leave an emptied crystal's power a hair short of a whole unit
		float whole = Mathf.Round(power.currentValue + amount);
		if (item.chargeRemaining < 0.001f && Mathf.Abs(whole - power.currentValue - amount) < 0.001f)
		{
			item.chargeRemaining = 0f;
			amount = whole - power.currentValue;
		}
		power.ModifyValue(amount);
		return true;
	}

	public static ItemType ElementForCarriedItem(ItemType carried)
	{
		switch (carried)
		{
			case ItemType.PurifiedMana: return ItemType.UtilityManaPower;
			case ItemType.PurifiedFire: return ItemType.UtilityElementalFirePower;
			case ItemType.PurifiedWater: return ItemType.UtilityElementalWaterPower;
			case ItemType.PurifiedEarth: return ItemType.UtilityElementalEarthPower;
			case ItemType.PurifiedAir: return ItemType.UtilityElementalAirPower;
		}
		return carried;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddProperty("access", accessType.value.ToString());
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		AccessType a = accessType.value;
		data.TryGetEnumProperty("access", ref a);
		accessType.InitializeValue(a);
	}
}
