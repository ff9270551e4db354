using UnityEngine;

/// <summary>
/// Places a worker, wagon, boat or other agent, or a rail cart or conveyed item, on the node under
/// the cursor, and charges its cost (population included).
/// </summary>
public class CursorActionPlaceWorker : CursorAction
{
	public ItemType itemType;

	public CursorActionPlaceWorker(ItemType itemType)
	{
		this.itemType = itemType;
	}

	public override object Value()
	{
		return itemType;
	}

	protected override PreviewType BasePreviewType()
	{
		return PreviewType.Default;
	}

	public override bool AllowLayerRaycasts(int testLayer)
	{
		// Boats go on water, carts on rails.
		if ((Item.IsBoat(itemType) && testLayer == 12) || (itemType == ItemType.RailCart && testLayer == 9))
		{
			return true;
		}
		return base.AllowLayerRaycasts(testLayer);
	}

	protected override void PerformCalcTotalBuildCost()
	{
		totalBuildCost.AddList(Crafting.GetCachedPlaceItemCost(itemType));
	}

	public override InvalidReason TileActionResult(GridPos testPos)
	{
		InvalidReason result = base.TileActionResult(testPos);
		if (result != InvalidReason.None)
		{
			return result;
		}
		NavData node = NavManager.Instance.GetData(testPos);
		if (null == node || !node.IsPotentiallyWalkable(itemType))
		{
			return InvalidReason.CanNotNavigate;
		}
		if (node.isOccupied)
		{
			return InvalidReason.Occupied;
		}
		return InvalidReason.None;
	}

	public override void Perform()
	{
		NavData node = NavManager.Instance.GetData(actionPos);
		if (null == node)
		{
			return;
		}
		ItemConveyor placed;
		if (Item.IsItemAgent(itemType))
		{
			placed = AgentManager.Instance.CreateAgent(itemType, node);
		}
		else
		{
			placed = AgentManager.Instance.CreateConveyor(itemType, node);
		}
		if (null == placed)
		{
			return;
		}
		placed.transform.rotation = GridData.RotationForDir(c.derivedPlacementDir);
		// a cart set on the rails starts rolling
		if (placed is RailCart)
		{
			((RailCart)placed).OnRepositionedFromCursor();
		}
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.SubtractFromShared(totalBuildCost);
		}
		GameManager.Instance.OnCraftedAgent(itemType);
		base.Perform();
	}
}
