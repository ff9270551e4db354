// PreviewMaterialType
using UnityEngine;

/// <summary>
/// None is 0 and the default; ValidOverlay, the last member, is 5.
/// </summary>
public enum PreviewMaterialType
{
	None,
	Valid,
	Invalid,
	Neutral,
	Watered,
	ValidOverlay
}
