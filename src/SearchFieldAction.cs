// SearchFieldAction
using UnityEngine;

/// <summary>
/// None is 0 and the default; Changed, Submitted and Escaped take 1 to 3.
/// </summary>
public enum SearchFieldAction
{
	None,
	Changed,
	Submitted,
	Escaped
}
