/// <summary>
/// Direction items may pass through an access point.
/// </summary>
public enum AccessType
{
	In,
	Out,
	InOut
}
