// LoadResult
using UnityEngine;

/// <summary>
/// OK is 0, so an uninitialized LoadResult already equals OK rather than Error.
/// </summary>
public enum LoadResult
{
	OK,
	NoSaveFileFound,
	Error
}
