// StartState
using UnityEngine;

/// <summary>
/// None is 0 and the default; Farming, Machines and Magic take 1 to 3.
/// </summary>
public enum StartState
{
	None,
	Farming,
	Machines,
	Magic
}
