/// <summary>
/// A condition that unlocks a building, structure, item or recipe. IsMet judges the whole game;
/// IsBuildingMet judges one building.
/// </summary>
public abstract class Requirement
{
	public abstract bool IsMet();
	public abstract bool IsBuildingMet(Building b);
}
