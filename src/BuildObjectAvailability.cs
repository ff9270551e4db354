/// <summary>
/// Whether a building or structure can be offered in the build menu.
/// </summary>
public enum BuildObjectAvailability
{
	None,
	Available,
	LockedByRequirements,
	Hidden
}
