/// <summary>
/// When an agent trigger sends its signal: as a matching agent steps on, steps off, or for as long
/// as one stands on it.
/// </summary>
public enum AgentTriggerType
{
	OnEnter,
	OnLeave,
	WhileOccupied
}
