// PathfindState
using UnityEngine;

/// <summary>
/// The default value is None, which is neither Valid nor Error.
/// </summary>
public enum PathfindState
{
	None,
	Valid,
	Error
}
