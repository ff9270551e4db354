/// <summary>
/// Input modes: default, or while an object is being placed.
/// </summary>
public enum InputContext
{
	Default,
	PlacingObject
}
