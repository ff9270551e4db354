// Job
using UnityEngine;

/// <summary>
/// None is 0 and the default; Farmer, Lumberjack and Miner take 1 to 3.
/// </summary>
public enum Job
{
	None,
	Farmer,
	Lumberjack,
	Miner
}
