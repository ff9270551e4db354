/*
 * Planting behavior built on DropOffItem. Its filter holds seed types, and targets come from
 * BuildingManager.ClosestPlantTargetNode searched from the agent's node within 20.
 * lastPlantPosition is saved, copied into startPosition on every CalcTarget, and moved to the
 * agent's position after each completion that is not one-shot. A node whose block already has an
 * item source is refused when a target is chosen and again on arrival.
 */
using System.Collections.Generic;

[System.Serializable]
public class PlantItem : DropOffItem
{
	private UnityEngine.Vector3 lastPlantPosition;

	public static PlantItem CreatePlantItem()
	{
		PlantItem plantItem = UnityEngine.ScriptableObject.CreateInstance<PlantItem>();
		plantItem.type = BehaviorType.PlantItem;
		plantItem.category = BehaviorCategory.Command;
		plantItem.title = "PlantItem";
		plantItem.OnCreated();
		return plantItem;
	}

	public override BehaviorData GetData()
	{
		BehaviorData data = base.GetData();
		data.AddProperty("lastPlantPosition", PositionData.Write(lastPlantPosition));
		return data;
	}

	protected override void LoadFromData(BehaviorData data, ItemAgent agent)
	{
		base.LoadFromData(data, agent);
		lastPlantPosition = data.VectorForProperty("lastPlantPosition");
	}

	/// <summary>
	/// Fills the seed filter and the first plant position; the title is built from the behavior
	/// type value.
	/// </summary>
	public void ConfigurePlant(HashSet<ItemType> seedTypes, UnityEngine.Vector3 initialPlantPosition)
	{
		validItemTypes = new List<ItemType>();
		validItemTypes.AddRange(seedTypes);
		lastPlantPosition = initialPlantPosition;
		title = "Plant " + type;
	}

	/// <summary>
	/// Gives an item from the agent's inventory that matches the seed list; an empty list logs an
	/// error and yields None.
	/// </summary>
	private ItemType ItemToPlant()
	{
		if (validItemTypes.Count < 1)
		{
			UnityEngine.Debug.LogError("Plant behavior but no seed specified");
			return ItemType.None;
		}
		return itemAgent.inventory.AnyItemInList(validItemTypes);
	}

	/// <summary>
	/// A target is usable only if it is assigned, has a node target, and that node's block has no
	/// item source.
	/// </summary>
	private bool IsTargetAssignedAndValid(TargetData d)
	{
		if (!TargetData.IsAssigned(d))
		{
			return false;
		}
		if (null == d.nodeTarget)
		{
			UnityEngine.Debug.LogError("No node target for plant item");
			return false;
		}
		Block parentBlock = d.nodeTarget.parentBlock;
		if (null != parentBlock && null != parentBlock.itemSource)
		{
			return false;
		}
		return true;
	}

	protected override TargetData CalcTarget()
	{
		startPosition = lastPlantPosition;
		if (IsTargetAssignedAndValid(moveItemTarget))
		{
			return moveItemTarget;
		}
		ItemType itemToPlant = ItemToPlant();
		// The last argument is false here and true in TryAlternateTarget, which is the only
		// difference between the two searches.
		return BuildingManager.ClosestPlantTargetNode(itemAgent, itemToPlant, itemAgent.occupiedNode, 20, false);
	}

	public override void TryAlternateTarget()
	{
		// The current target is cleared first, so a failed search leaves no target assigned.
		moveItemTarget.Clear();
		ItemType itemToPlant = ItemToPlant();
		moveItemTarget.Load(BuildingManager.ClosestPlantTargetNode(itemAgent, itemToPlant, itemAgent.occupiedNode, 20, true));
		if (TargetData.IsAssigned(moveItemTarget))
		{
			OnFoundAlternateTarget();
		}
		else
		{
			OnAlternateTargetFailed();
		}
	}

	public override void OnReachedTarget()
	{
		if (null == moveItemTarget.nodeTarget)
		{
			UnityEngine.Debug.LogWarning("!!! null node target on " + itemAgent);
			return;
		}
		Block parentBlock = moveItemTarget.nodeTarget.parentBlock;
		// The block gained an item source after the target was chosen, so planting fails and the
		// agent is set back to PendingAssess.
		if (null != parentBlock && null != parentBlock.itemSource)
		{
			Invalidate(InvalidBehaviorReason.ItemTransferFailed);
			itemAgent.moveState = MoveState.PendingAssess;
		}
	}

	public override void OnCompleted()
	{
		// A one-shot plant idles the agent and skips base.OnCompleted. A repeating plant records
		// where it planted so the next search starts from there.
		if (isOneShot)
		{
			UnityEngine.Debug.Log("Idling worker after one-shot plant");
			itemAgent.SetAsIdle();
		}
		else
		{
			lastPlantPosition = itemAgent.transform.position;
			base.OnCompleted();
		}
	}
}
