using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One saved behavior. subBehavior nests another record of the same shape.
/// </summary>
[System.Serializable]
public class BehaviorData : PropertyList
{
    [XmlAttribute("t")]
    public BehaviorType type;
    [XmlAttribute("c")]
    public BehaviorCategory category;
    [XmlAttribute("isCurrent")]
    public string isCurrent;
    public TargetSavedData targetData;
    public BehaviorData subBehavior;

    public BehaviorData() { }

    /// <summary>
    /// Types not listed leave behavior null, and the method returns null.
    /// </summary>
    public Behavior NewComponentFromData(ItemAgent agent)
    {
        Behavior behavior = null;
        switch (type)
        {
            case BehaviorType.DeliverAll:
                behavior = DeliverAll.CreateDeliverAll();
                break;
            case BehaviorType.DropOffItem:
                behavior = DropOffItem.CreateDropOffItem();
                break;
            case BehaviorType.EnterBuilding:
                behavior = EnterBuilding.CreateEnterBuilding();
                break;
            case BehaviorType.HarvestItem:
                behavior = HarvestItem.CreateHarvestItem();
                break;
            case BehaviorType.MoveToPosition:
                if (category == BehaviorCategory.None)
                {
                    // this happens when converting from the old format
                    return null;
                }
                behavior = MoveToPosition.CreateMoveToPosition();
                break;
            case BehaviorType.PickUpItem:
                behavior = PickUpItem.CreatePickUpItem();
                break;
            case BehaviorType.SupplyItem:
                behavior = SupplyItem.CreateSupplyItem();
                break;
            case BehaviorType.SeekItem:
                behavior = SeekItem.CreateSeekItem();
                break;
            case BehaviorType.DiscardItem:
                behavior = DiscardItem.CreateDiscardItem();
                break;
            case BehaviorType.PlantItem:
                behavior = PlantItem.CreatePlantItem();
                break;
            case BehaviorType.HouseDeliver:
                behavior = HouseDeliver.CreateHouseDeliver();
                break;
        }
        if (null != behavior)
        {
			// Category and agent are set before PerformLoadFromData so loading code can read them.
			behavior.category = category;
			behavior.itemAgent = agent;
            behavior.PerformLoadFromData(this, agent);
            behavior.PerformAdditionalLoadConfiguration();
		}
        return behavior;
    }

    // a status effect of this is that agents who were in the middle of a discard
    // will always be discarding at the end. This used to be a problem because
    // there was a followup behavior that would not get cleared if the discard
    // was interrupted by something else, but that problem has been fixed.
    public void LoadBehaviorForAgent(ItemAgent agent)
    {
        // A DiscardItem is skipped when the agent already has a discard behavior, so at most one
        // discard is loaded.
        if (type == BehaviorType.DiscardItem && null != agent.CurrentDiscardBehavior())
        {
            Debug.Log("Skipping redundant discard on " + agent);
            return;
        }
        Behavior behavior = NewComponentFromData(agent);
        if (null != behavior)
        {
            // Only the exact string "1" marks a behavior current. A later current entry replaces
            // an earlier one.
            if (isCurrent != null && isCurrent == "1") {
                agent.currentBehavior = behavior;
            }
        }
        else
        {
            Debug.LogError("LOADED BEHAVIOR IS NULL " + type);
        }
    }
}
