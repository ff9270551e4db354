/// <summary>
/// Whether the ground under a position can carry a path structure.
/// </summary>
public enum PathValidity
{
	Valid,
	Invalid
}
