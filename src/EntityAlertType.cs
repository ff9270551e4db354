/// <summary>
/// Alert shown above a world entity.
/// </summary>
public enum EntityAlertType
{
	None,
	AgentHasNoCommand,
	AgentIsIdle,
	UpgradeReady
}
