using UnityEngine;

/// <summary>
/// A sensor that signals when agents or conveyed items matching its item filter (any when none is
/// set) step onto its watched cell, step off it, or for as long as one stands there.
/// </summary>
public class AgentTrigger : SensorStructure
{
	public const float PulseDuration = 0.5f;

	public AgentTriggerType agentTriggerType;
	public int matchingAgentsPresent;
	private float pulseTimeRemaining;

	public void EvalForOnAgentEntered(ItemConveyor agent)
	{
		if (!agent.MeetsAgentFilterReqirement(itemFilter.value))
		{
			return;
		}
		matchingAgentsPresent++;
		if (agentTriggerType == AgentTriggerType.OnEnter)
		{
			Pulse();
		}
		else if (agentTriggerType == AgentTriggerType.WhileOccupied)
		{
			SetSignal(true);
		}
	}

	public void EvalForOnAgentLeft(ItemConveyor agent)
	{
		if (!agent.MeetsAgentFilterReqirement(itemFilter.value))
		{
			return;
		}
		matchingAgentsPresent = Mathf.Max(0, matchingAgentsPresent - 1);
		if (agentTriggerType == AgentTriggerType.OnLeave)
		{
			Pulse();
		}
		else if (agentTriggerType == AgentTriggerType.WhileOccupied && matchingAgentsPresent == 0)
		{
			SetSignal(false);
		}
	}

	/// <summary>
	/// Enter and leave signals stay on for a moment of game time, so receivers see them.
	/// </summary>
	private void Pulse()
	{
		pulseTimeRemaining = PulseDuration;
		SetSignal(true);
	}

	public override void UpdateLogicSimulation()
	{
		if (pulseTimeRemaining <= 0f)
		{
			return;
		}
		pulseTimeRemaining -= TimeManager.deltaGameTime;
		if (pulseTimeRemaining <= 0f && agentTriggerType != AgentTriggerType.WhileOccupied)
		{
			SetSignal(false);
		}
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddProperty("trigger", agentTriggerType.ToString());
	}

	protected override void LoadFromData(StructureData data)
	{
		data.TryGetEnumProperty("trigger", ref agentTriggerType);
		base.LoadFromData(data);
	}
}
