// StructureCursorType
using UnityEngine;

/// <summary>
/// Default is 1, not 0; the zero value, and so the default, is None.
/// </summary>
public enum StructureCursorType
{
	None,
	Default,
	Block,
	Pipe
}
