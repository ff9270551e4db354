/// <summary>
/// How well a house is supplied, from worst to best.
/// </summary>
public enum HouseRating
{
	VeryLow,
	Low,
	Neutral,
	High
}
