/// <summary>
/// One-shot command that walks the agent to a nav node and then idles it. The factory supplies an
/// empty TargetData. ShouldBeCurrent keeps the behavior active only while a target is assigned and,
/// when requireItem is set, while the inventory is not empty. On arrival it clears navigation
/// state, idles the agent and completes. Only the node's position and requireItem are saved.
/// </summary>
[System.Serializable]
public class MoveToPosition : Behavior
{
	/// <summary>
	/// Validate that there is an item to be transported before heading their.
	/// </summary>
	public bool requireItem;

	public TargetData moveTarget;

	/// <summary>
	/// Create through this factory: GetData, AssignTarget and ShouldBeCurrent all dereference
	/// moveTarget.
	/// </summary>
	public static MoveToPosition CreateMoveToPosition()
	{
		MoveToPosition moveToPosition = UnityEngine.ScriptableObject.CreateInstance<MoveToPosition>();
		moveToPosition.moveTarget = new TargetData();
		moveToPosition.type = BehaviorType.MoveToPosition;
		moveToPosition.category = BehaviorCategory.Command;
		moveToPosition.isOneShot = true;
		moveToPosition.title = "Move";
		moveToPosition.OnCreated();
		return moveToPosition;
	}

	public override BehaviorData GetData()
	{
		BehaviorData data = base.GetData();
		if (null != moveTarget.nodeTarget)
		{
			data.AddProperty("targetNode", PositionData.Write(moveTarget.nodeTarget.position));
		}
		data.AddBool("requireItem", requireItem);
		return data;
	}

	protected override void LoadFromData(BehaviorData data, ItemAgent agent)
	{
		base.LoadFromData(data, agent);
		NavData t = data.NodeForProperty("targetNode");
		AssignTarget(t);
		requireItem = data.BoolProperty("requireItem");
	}

	public override UnityEngine.Sprite Icon()
	{
		return IconManager.Instance.move;
	}

	/// <summary>
	/// Uses the chosen nav node when there is one, and falls back to the base once arrival or
	/// removal has cleared it.
	/// </summary>
	public override UnityEngine.Vector3 TargetWorldVector()
	{
		if (null != targetNode)
		{
			return targetNode.position.WorldVector;
		}
		return base.TargetWorldVector();
	}

	public override TargetData CurrentTarget()
	{
		return moveTarget;
	}

	public void AssignTarget(NavData t)
	{
		moveTarget.LoadTarget(t);
	}

	public override bool ShouldBeCurrent()
	{
		if (!base.ShouldBeCurrent())
		{
			return false;
		}
		if (requireItem && itemAgent.inventory.totalItemCount == 0)
		{
			return false;
		}
		if (TargetData.IsAssigned(moveTarget))
		{
			return true;
		}
		return false;
	}

	public override void OnRemovedFromCurrent()
	{
		base.OnRemovedFromCurrent();
		// Drops the nav node and search condition so a removed behavior keeps no stale path
		// target.
		targetNode = null;
		navSearchCondition = null;
	}

	public override void OnReachedTarget()
	{
		targetNode = null;
		navSearchCondition = null;
		// The agent is idled before completion, so it stays in place after the move.
		itemAgent.SetAsIdle();
		OnCompleted();
	}
}
