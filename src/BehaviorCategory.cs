/// <summary>
/// Command behaviours are given by the player; default ones run when no command applies. None
/// comes from records of the old format.
/// </summary>
public enum BehaviorCategory
{
	None,
	Default,
	Command
}
