// NodeEvent
using UnityEngine;

/// <summary>
/// Only two values exist: None at 0 and BecameUnoccupied at 1.
/// </summary>
public enum NodeEvent
{
	None,
	BecameUnoccupied
}
