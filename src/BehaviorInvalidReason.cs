/// <summary>
/// Older name of InvalidBehaviorReason, still compared against a behaviour's invalidReason.
/// </summary>
public static class BehaviorInvalidReason
{
	public const InvalidBehaviorReason None = InvalidBehaviorReason.None;
}
