/// <summary>
/// Met once the given knowledge item is researched; a repeatable knowledge needs one level.
/// </summary>
public class RequiredResearch : Requirement
{
	public ItemType requiredResearch;

	public RequiredResearch(ItemType research)
	{
		requiredResearch = research;
	}

	override public bool IsMet()
	{
		if (Item.IsInfiniteResearch(requiredResearch)) {
			return Research.LevelOfKnowledge(requiredResearch) > 0;
		}
		return Research.IsCompleted(requiredResearch);
	}

	override public bool IsBuildingMet(Building b)
	{
		return true;
	}

	override public string ToString()
	{
		return TextDisplay.LabelForItem(requiredResearch);
	}
}
