// ProductionState
using UnityEngine;

/// <summary>
/// None is 0 and the default; values run by position from Producing at 1 up to SatisfactionFull at
/// 11.
/// </summary>
public enum ProductionState
{
	None,
	Producing,
	Complete,
	InputStarved,
	ExternalInputStarved,
	SharedInputStarved,
	SharedInputPaused,
	LinkableOutputFull,
	PowerStarved,
	OutputFull,
	OuputTempBlocked,
	SatisfactionFull
}
