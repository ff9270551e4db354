/// <summary>
/// The placement side of the cursor preview, as the cursor tools see it.
/// </summary>
public struct PreviewTool
{
	private readonly CursorPreview preview;

	private PreviewTool(CursorPreview preview)
	{
		this.preview = preview;
	}

	public static implicit operator PreviewTool(CursorPreview preview)
	{
		return new PreviewTool(preview);
	}

	public void PositionBuildPreview(OffsetType offsetType)
	{
		preview.PositionBuildPreview(offsetType);
	}
}
