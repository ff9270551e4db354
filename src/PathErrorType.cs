// PathErrorType
using UnityEngine;

/// <summary>
/// None is 0 and the default; NullStartNode, ZeroPathLength and SafetyCountExceeded take 1 to 3.
/// </summary>
public enum PathErrorType
{
	None,
	NullStartNode,
	ZeroPathLength,
	SafetyCountExceeded
}
