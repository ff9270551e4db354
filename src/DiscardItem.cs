/*
 * Command that drops items off, but unlike one-shot behaviors it stays on the agent after each
 * completion for as long as it should remain current.
 */
using UnityEngine;

public class DiscardItem : DropOffItem
{
    public static DiscardItem CreateDiscardItem() {
        DiscardItem d = ScriptableObject.CreateInstance<DiscardItem>();
        d.moveItemTarget = new TargetData();
        d.type = BehaviorType.DiscardItem;
        d.category = BehaviorCategory.Command;
        d.OnCreated();
        return d;
    }
    public override void OnCompleted()
    {
        // Removal happens only once ShouldBeCurrent fails, and commandBehaviorIndex is not
        // advanced here.
        if (!ShouldBeCurrent())
        {
            RemoveFromAgent();
        }
        itemAgent.moveState = MoveState.RecalculatingBehavior;
    }

    public override void ConfigureWorkerOverview(WorkerOverviewItem item) {
        // Adds one task icon per valid item type before the base configuration.
        foreach (ItemType t in validItemTypes) {
            item.AddTaskIcon(t, IconManager.SpriteForItem(t));
        }
        base.ConfigureWorkerOverview(item);
    }
}
