/// <summary>
/// Order of the save file list, stored as an int preference.
/// </summary>
public enum FileSortMethod
{
	AlphabeticalAscending,
	ModifiedDescending
}
