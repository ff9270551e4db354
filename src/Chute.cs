using UnityEngine;

/// <summary>
/// A slide that rolls round items downhill. The first item to leave it fixes the way the ones
/// dropped into it later go.
/// </summary>
public class Chute : AgentPath
{
	public MoveDir derivedMoveDir = MoveDir.None;

	protected override void Awake()
	{
		if (null == pathRenders)
			pathRenders = new GameObject[0];
		base.Awake();
	}

	public MoveDir SpawnMoveDirection()
	{
		if (derivedMoveDir != MoveDir.None)
			return derivedMoveDir;
		return facingMoveDir;
	}

	/// <summary>
	/// Items can be dropped in while nothing lies in the chute and it leads somewhere.
	/// </summary>
	public bool IsValidDropoff()
	{
		NavData node = null != cachedNavNode ? cachedNavNode : NavManager.Instance.GetData(block.Position);
		return null != node && !node.isOccupied && (numConnectedNeighbors > 0 || derivedMoveDir != MoveDir.None);
	}

	/// <summary>
	/// Besides its connected neighbours, a chute hands on straight ahead into a building at its end.
	/// </summary>
	public override bool IsLocalPathOutletForMoveDir(MoveDir moveDir, MoveDir outletDir)
	{
		Block next = block.NeighborBlock(outletDir);
		return base.IsLocalPathOutletForMoveDir(moveDir, outletDir) || (outletDir == moveDir && null != next && null != next.obstructingBuilding);
	}

	public override void CalcNeighborPathConnections()
	{
		base.CalcNeighborPathConnections();
		derivedMoveDir = MoveDir.None;
	}
}
