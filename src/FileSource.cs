/// <summary>
/// Where a save file lives: None for a game not yet saved or loaded.
/// </summary>
public enum FileSource
{
	None,
	ApplicationPersistentData,
	LegacyTowerFolder,
	PlatformStorage
}
