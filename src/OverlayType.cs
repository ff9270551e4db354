/// <summary>
/// Overlay a building lays over its tiles by itself when placed; None for buildings without one.
/// </summary>
public enum OverlayType
{
	None
}
