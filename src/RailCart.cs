/// <summary>
/// A cart running along rails. At a rail stop it unloads into the building beside the stop, loads
/// that building's outputs, or both, as the stop's access says, then runs on; at the end of its
/// line it turns back.
/// </summary>
public class RailCart : AutoMover
{
	protected override void UpdateMove()
	{
		if (moveState == MoveState.Moving)
			UpdateSpeedFromSlope();
		base.UpdateMove();
	}

	/// <summary>
	/// On level rails a cart rolls at its coasting speed.
	/// </summary>
	protected override void ApplyCoastFriction()
	{
		currentMoveSpeed = coastMax;
	}

	/// <summary>
	/// A cart serves each stop it comes to, then runs on, back the way it came where the line ends.
	/// </summary>
	protected override void OnFullyArrivedAtOccupiedNode()
	{
		RailStop stop = occupiedNode.GetPathStructure() as RailStop;
		if (null != stop)
			ServeStop(stop);
		if (null != occupiedNode.cachedPathStructure && occupiedNode.cachedPathStructure.numConnectedNeighbors < 2)
			moveDir = GridData.InverseMove(moveDir);
		base.OnFullyArrivedAtOccupiedNode();
	}

	protected override void UpdateWhileAtTarget()
	{
		base.UpdateWhileAtTarget();
		if (null == occupiedNode)
			return;
		RailStop stop = occupiedNode.GetPathStructure() as RailStop;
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
