using System.Globalization;

/// <summary>
/// The game's version. Saves record GameVersionFloat, and BackwardsCompatibility upgrades any save
/// written by an older version, so the number only grows.
/// </summary>
public static class ChangeNotes
{
	public const float GameVersionFloat = 0.111f;

	public static string VersionString
	{
		get { return GameVersionFloat.ToString("0.000", CultureInfo.InvariantCulture); }
	}
}
