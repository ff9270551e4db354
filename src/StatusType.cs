// StatusType
using UnityEngine;

/// <summary>
/// None is 0 and the default; Stamina, Hunger, Thirst and Health take 1 to 4.
/// </summary>
public enum StatusType
{
	None,
	Stamina,
	Hunger,
	Thirst,
	Health
}
