/// <summary>
/// What a recipe row shows about its running recipe instance.
/// </summary>
public enum CraftProgressState
{
	Normal,
	Inactive,
	Slow,
	ResourceEnhanced,
	InputStarved,
	ExternalInputStarved,
	SharedInputStarved,
	SharedInputPaused,
	OutputBlocked,
	LinkableOutputFull,
	ManaPowerStarved,
	FireManaPowerStarved,
	WaterManaPowerStarved,
	EarthManaPowerStarved,
	AirManaPowerStarved
}
