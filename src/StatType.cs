// StatType
using UnityEngine;

/// <summary>
/// None is 0 and the default; the 24 stats follow at 1 to 24 by position.
/// </summary>
public enum StatType
{
	None,
	OmnistonesCreated,
	FireCrystalsCreated,
	WaterCrystalsCreated,
	EarthCrystalsCreated,
	AirCrystalsCreated,
	ManaCrystalsCreated,
	BerryCakesCreated,
	FishStewsCreated,
	MeatStewsCreated,
	VeggieStewsCreated,
	WarmCoatsCreated,
	MagicCloaksCreated,
	ElixirsCreated,
	CrownsCreated,
	NecklacesCreated,
	FireRingsCreated,
	WaterRingsCreated,
	IronPlatesCreated,
	/// <summary>
	/// The four coin stats take 19 to 22, after IronPlatesCreated at 18.
	/// </summary>
	YellowCoinsEarned,
	RedCoinsEarned,
	BlueCoinsEarned,
	PurpleCoinsEarned,
	ResearchCompleted,
	MaxBaseLevel
}
