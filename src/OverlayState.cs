/// <summary>
/// Older name of StructureOverlayLayer, still compared against Menu.OverlayState().
/// </summary>
public static class OverlayState
{
	public const StructureOverlayLayer None = StructureOverlayLayer.None;
}
