/// <summary>
/// Tutorial steps in the order they are shown; TutorialPanel compares values, so keep the order.
/// </summary>
public enum TutorialState
{
	None,
	FinishTutorial,
	Completed
}
