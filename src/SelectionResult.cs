// SelectionResult
using UnityEngine;

/// <summary>
/// The default value is None, distinct from both Valid and Invalid.
/// </summary>
public enum SelectionResult
{
	None,
	Valid,
	Invalid
}
