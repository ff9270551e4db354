using System.Collections.Generic;

/// <summary>
/// Base requirement: IsMet is false by default, so a requirement without an override blocks its
/// behavior.
/// </summary>
public class BehaviorRequirement
{
    public Behavior parentBehavior;
    public BehaviorReqType type;

    public virtual bool IsMet() {
        return false;
    }

    public virtual RequirementData GetData()
    {
        return new RequirementData();
    }

    protected virtual void LoadFromData(RequirementData data)
    {

    }
}

public class BehaviorRequirementPlantable : BehaviorRequirement
{
    /// <summary>
    /// The seedTypes argument is not stored; the item types come from the parent MoveItem at check
    /// time.
    /// </summary>
    public BehaviorRequirementPlantable(HashSet<ItemType> seedTypes)
    {
        type = BehaviorReqType.PlantableTile;
    }
    /// <summary>
    /// The parent behavior must be a MoveItem, or the cast throws. Returns true only if a plantable tile is found.
    /// </summary>
    public override bool IsMet()
    {
        foreach (ItemType it in ((MoveItem)parentBehavior).validItemTypes) {
            TargetData canPlant = BuildingManager.ClosestPlantTargetNode(parentBehavior.itemAgent, it, parentBehavior.itemAgent.occupiedNode, 20, false);
            
            if (canPlant != null)
            {
                return true;
            }
        }
        return false;
    }
}
