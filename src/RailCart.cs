/// <summary>
/// A cart running along rails. At a rail stop it unloads into the building beside the stop, loads
/// that building's outputs, or both, as the stop's access says, then runs on.
/// </summary>
public class RailCart : AutoMover
{
	protected override void UpdateWhileAtTarget()
	{
		base.UpdateWhileAtTarget();
		if (null == occupiedNode || null == occupiedNode.parentBlock)
			return;
		Block b = occupiedNode.parentBlock;
		RailStop stop = b.overlayStructure as RailStop;
		if (null == stop)
			stop = b.structure as RailStop;
		if (null != stop)
			ServeStop(stop);
		RunAutomatically();
	}

	void ServeStop(RailStop stop)
	{
		Building building = stop.ServedBuilding();
		if (null == building)
			return;
		AccessType access = stop.accessType.value;
		if ((access == AccessType.Out || access == AccessType.InOut) && inventory.totalItemCount > 0)
			TryDepositInto(building);
		if (access == AccessType.In || access == AccessType.InOut)
			LoadFrom(building);
	}

	/// <summary>
	/// Takes whatever the building offers for pickup, as much as the cart holds.
	/// </summary>
	void LoadFrom(Building building)
	{
		bool moved = false;
		foreach (ItemType t in building.ItemsPotentiallyAvailableForPickup())
		{
			int available = building.inventory.Count(t);
			if (available <= 0 || !inventory.HasSpaceForItem(t, 1, SlotFilter.None))
				continue;
			if (Item.TryTransfer(t, 1, available, building.inventory, inventory) == ItemTransferResult.Success)
				moved = true;
		}
		if (moved)
		{
			building.OnInventoryChanged(InventoryChangeMode.Remove);
			OnInventoryChanged(InventoryChangeMode.Add);
		}
	}

	public void OnRepositionedFromCursor()
	{
		RunAutomatically();
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		if (updateMetadata && null != AgentManager.Instance)
			AgentManager.Instance.railCarts.Remove(this);
		base.RemoveFromGame(updateMetadata);
	}
}
