/// <summary>
/// Tools the cursor can hold besides building. Saved by name in hotbars; FlattenUp through
/// RemoveBlockFilter are the terrain and removal tools that show the cube preview, so they stay
/// together in this order.
/// </summary>
public enum CursorTool
{
	None,
	Select,
	Move,
	Build,
	Set,
	Box,
	Line,
	Remove,
	Cut,
	Cancel,
	CameraLook,
	Water,
	PaintTerrain,
	FlattenUp,
	FlattenDown,
	BlockUp,
	BlockDown,
	CutGrass,
	GrowGrass,
	RemoveResource,
	RemoveBlock,
	RemoveBlockFilter,
	RemoveAndRefund
}
