/*
 * Saved form of one agent or conveyor, using short XML attribute names. Restoring takes two
 * passes. CreateAgent rebuilds the object under its saved ID, checks its saved navigation node and
 * hands this whole record to the object's PerformLoadFromData. LoadBehavior later finds that
 * object again by ID through TargetManager and rebuilds its behavior list. Node, sub-node,
 * cooldown and move state stay as text in the record.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class AgentData : PropertyList
{
    [XmlAttribute("id")]
    public uint targetID;
    [XmlAttribute("t")]
    public ItemType agentType;
    [XmlArray("Behaviors"), XmlArrayItem("Behavior")]
    public List<BehaviorData> behaviors;
    public List<ItemSlot> inventory;
    [XmlAttribute("o")]
    public string occupiedNodeString;
    [XmlAttribute("s")]
    public string subNodeString;
    public string isAltNode;
    [XmlAttribute("rc")]
    public string recalcCooldown;
    [XmlAttribute("ms")]
    public string moveState;
    [XmlAttribute("moveDir")]
    public int moveDir;

    /// <summary>
    /// Filled by CreateAgent from occupiedNodeString and left out of both binary and XML
    /// serialization.
    /// </summary>
    [System.NonSerialized]
    [XmlIgnore]
    public NavData restoredOccupiedNode;

    public AgentData() { }

    public void CreateAgent()
    {
        AgentManager am = AgentManager.Instance;
        // A node that can't be parsed, or that is already occupied, causes the record to be
        // dropped and counted in debugDiscardedMovers, so no second mover is placed on it.
        restoredOccupiedNode = NavData.DeserializedNode(occupiedNodeString);
        if (null == restoredOccupiedNode)
        {
            Debug.LogError("Discarding invalid conveyor - no node at " + occupiedNodeString);
            am.debugDiscardedMovers++;
            return;
        }
        if (restoredOccupiedNode.isOccupied)
        {
            Debug.LogError("Discarding invalid conveyor - already occupied found at " + occupiedNodeString);
            am.debugDiscardedMovers++;
            return;
        }
        ItemConveyor newItemConveyor;
        if (Item.IsItemAgent(agentType))
        {
            // The placeholder position (0,0,0) is passed here; the saved node and other state
            // reach the object through PerformLoadFromData below.
            newItemConveyor = am.CreateAgentWithID(agentType, new GridPos(0, 0, 0), targetID);
        }
        else if (Item.IsConveyor(agentType))
        {
            newItemConveyor = am.CreateItemConveyorWithID(agentType, new GridPos(0, 0, 0), targetID);
        }
        else
        {
            // A type that is neither an item agent nor a conveyor is logged and skipped without
            // creating anything.
            Debug.LogError("Invalid agent type in CreateAgent: " + agentType);
            return;
        }
        newItemConveyor.PerformLoadFromData(this);
    }

    /// <summary>
    /// Must run after CreateAgent has registered the target, because it looks the agent up by
    /// targetID. IDs that resolve to nothing, or to a target that is not an ItemAgent, are skipped
    /// without a message.
    /// </summary>
    public void LoadBehavior()
    {
        BehaviorTarget behaviorTarget = TargetManager.Get(targetID);
        if (null == behaviorTarget) return;
        if (!typeof(ItemAgent).IsAssignableFrom(behaviorTarget.GetType()))
        {
            return;
        }
        ItemAgent itemAgent = (ItemAgent)behaviorTarget;
        // An agent with no saved behaviors is set idle and flagged as having no command.
        if (behaviors == null || behaviors.Count == 0)
        {
            itemAgent.SetAsIdle();
            itemAgent.SetEntityAlertState(EntityAlertType.AgentHasNoCommand);
            return;
        }
        if (null != itemAgent)
        {
            foreach (BehaviorData bh in behaviors)
            {
                bh.LoadBehaviorForAgent(itemAgent);
            }
            // All behaviors are loaded before validation so it sees the full set; the one marked
            // current is then finalized.
            itemAgent.ValidateLoadedBehaviors();

            if (null != itemAgent.currentBehavior)
            {
                itemAgent.currentBehavior.FinalizeTarget();
            }
            else
            {
                // With no current behavior, an idle agent gets the no-command alert, while an
                // agent saved in any other move state is switched to RecalculatingBehavior and
                // given the idle alert.
                if (itemAgent.moveState == MoveState.Idle)
                {
                    itemAgent.SetAsIdle();
                    itemAgent.SetEntityAlertState(EntityAlertType.AgentHasNoCommand);
                }
                else
                {
                    itemAgent.moveState = MoveState.RecalculatingBehavior;
                    itemAgent.SetEntityAlertState(EntityAlertType.AgentIsIdle);
                }
            }
        }
        else
        {
            Debug.LogError("Invalid agent ID " + targetID);
        }
    }
}
