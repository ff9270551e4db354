using UnityEngine;

/// <summary>
/// A belt that carries items lying on it toward the way it faces, at the speed of its material.
/// </summary>
public class ConveyorBelt : AgentPath
{
	public float moveSpeed;

	protected override void Awake()
	{
		if (null == pathRenders)
			pathRenders = new GameObject[0];
		base.Awake();
	}

	protected override void OnCreatedFromCursor(StructureType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		ConfigureBeltFromType();
	}

	public void ConfigureBeltFromType()
	{
		switch (type)
		{
			case StructureType.ConveyorBeltCloth: moveSpeed = AutoMover.ClothBeltSpeed; break;
			case StructureType.ConveyorBeltMagic: moveSpeed = AutoMover.MagicBeltSpeed; break;
			default: moveSpeed = AutoMover.MetalBeltSpeed; break;
		}
	}

	public override bool HasPathOutletFacing(MoveDir moveDir)
	{
		return moveDir == facingMoveDir;
	}

	public override bool HasPathInletFacing(MoveDir moveDir)
	{
		return moveDir != facingMoveDir;
	}

	/// <summary>
	/// A belt hands on only forward, into whatever lies ahead: a belt, a chute or a building.
	/// </summary>
	public override bool IsLocalPathOutletForMoveDir(MoveDir moveDir, MoveDir outletDir)
	{
		return outletDir == facingMoveDir;
	}

	public override MoveDir DefaultMoveDir(NavData originNode)
	{
		return facingMoveDir;
	}
}
