/// <summary>
/// Older name for the result of a preview tile test, an InvalidReason; Valid is no reason.
/// </summary>
public static class CursorPreviewResult
{
	public const InvalidReason Valid = InvalidReason.None;
}
