// SlotFilter
using UnityEngine;

/// <summary>
/// None is 0 and the default; InputOnly, the last member, is 4.
/// </summary>
public enum SlotFilter
{
	None,
	ExcludeOutput,
	ExcludeInput,
	OutputOnly,
	InputOnly
}
