/// <summary>
/// Kind of a behaviour requirement.
/// </summary>
public enum BehaviorReqType
{
	PlantableTile
}
