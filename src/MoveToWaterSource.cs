/// <summary>
/// One-shot command that paths the agent to water. Its search condition seeks the Water resource
/// using the agent's harvest and walkability filters, being adjacent counts as arrival, and
/// reaching the target completes at once with no transfer.
/// </summary>
[System.Serializable]
public class MoveToWaterSource : Behavior
{
	public static MoveToWaterSource CreateMoveToWaterSource()
	{
		MoveToWaterSource moveToWaterSource = UnityEngine.ScriptableObject.CreateInstance<MoveToWaterSource>();
		moveToWaterSource.type = BehaviorType.MoveToWaterSource;
		moveToWaterSource.category = BehaviorCategory.Command;
		moveToWaterSource.isOneShot = true;
		moveToWaterSource.title = "Move to Water";
		moveToWaterSource.isTargetReachedWhenAdjacent = true;
		moveToWaterSource.OnCreated();
		return moveToWaterSource;
	}

	public override UnityEngine.Sprite Icon()
	{
		return IconManager.Instance.water;
	}

	/// <summary>
	/// Sets the node and rebuilds the search condition together; PathSearchCondition reads
	/// itemAgent, so the agent must already be set.
	/// </summary>
	public void AssignTarget(NavData t)
	{
		UnityEngine.Debug.Log("Assign water move target " + t);
		targetNode = t;
		navSearchCondition = PathSearchCondition();
	}

	public override NavSearchCondition PathSearchCondition()
	{
		NavSearchCondition navSearchCondition = base.PathSearchCondition();
		navSearchCondition.seekResourceType = ItemType.Water;
		navSearchCondition.agentHarvestFilter = itemAgent.harvestableFilter;
		navSearchCondition.agentWalkabilityFilter = itemAgent.type;
		return navSearchCondition;
	}

	public override void OnReachedTarget()
	{
		OnCompleted();
	}
}
