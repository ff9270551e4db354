// StructureCategory
using UnityEngine;

/// <summary>
/// None is 0 and the default; Path is 1 and Overlay is 2.
/// </summary>
public enum StructureCategory
{
	None,
	Path,
	Overlay
}
