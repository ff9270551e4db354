/// <summary>
/// Label of a farming action, as the build buttons show it.
/// </summary>
public static class FarmingActionExtensions
{
	public static string GetLabel(this FarmingAction action)
	{
		return TextDisplay.LabelForFarmingAction(action);
	}
}
