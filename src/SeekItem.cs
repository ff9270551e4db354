using UnityEngine;

/// <summary>
/// A default behaviour: when nothing else is to be done, the agent fetches one of its valid item
/// types from the nearest place providing it.
/// </summary>
public class SeekItem : PickUpItem
{
	public static SeekItem CreateSeekItem()
	{
		SeekItem seekItem = ScriptableObject.CreateInstance<SeekItem>();
		seekItem.moveItemTarget = new TargetData();
		seekItem.type = BehaviorType.SeekItem;
		seekItem.category = BehaviorCategory.Default;
		seekItem.title = "Seek";
		seekItem.OnCreated();
		return seekItem;
	}

	public override void AssessTarget()
	{
		// The search starts from where the agent stands now.
		if (null != itemAgent.occupiedNode)
		{
			startPosition = itemAgent.occupiedNode.position;
		}
		base.AssessTarget();
	}

	public override bool ShouldBeCurrent()
	{
		// Without a wanted type there is nothing to seek.
		return validItemTypes != null && validItemTypes.Count > 0 && base.ShouldBeCurrent();
	}
}
