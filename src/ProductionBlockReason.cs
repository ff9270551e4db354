// ProductionBlockReason
using UnityEngine;

/// <summary>
/// None is 0 and the default; the three reasons take 1 to 3.
/// </summary>
public enum ProductionBlockReason
{
	None,
	NoRecipe,
	NoInventorySpaceForOutput,
	NoValidOutputNode
}
