/// <summary>
/// Older name of TargetDragDirection, still compared against the cursor's drag direction.
/// </summary>
public static class AgentDirection
{
	public const TargetDragDirection None = TargetDragDirection.None;
}
