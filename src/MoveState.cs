// MoveState
using UnityEngine;

/// <summary>
/// Idle is 0, so a default MoveState is Idle; values run by position up to ContinueToTarget at 11.
/// </summary>
public enum MoveState
{
	Idle,
	Moving,
	ReachedTarget,
	WaitingForOccupiedNodeToClear,
	TargetBlocked,
	AvoidingObstruction,
	Invalid,
	RecalculatingBehavior,
	PendingAssess,
	PendingFinalize,
	PendingPath,
	ContinueToTarget
}
