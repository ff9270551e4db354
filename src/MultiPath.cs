using UnityEngine;

/// <summary>
/// A path piece that is either straight or a corner, such as rails. A straight piece joins its
/// facing side to the opposite one; a corner joins its facing side to the next side clockwise.
/// </summary>
public class MultiPath : AgentPath
{
	public AutoPathType pathType = AutoPathType.Straight;

	protected override void Awake()
	{
		if (null == pathRenders)
			pathRenders = new GameObject[0];
		base.Awake();
	}

	protected override void OnCreatedFromCursor(StructureType createdType)
	{
		CustomCursor c = CustomCursor.Instance;
		if (null != c && c.cursorStructureType == createdType)
			pathType = c.pathType;
		base.OnCreatedFromCursor(createdType);
	}

	public int OtherOutletDir()
	{
		return pathType == AutoPathType.Corner ? GridData.Rotate(facingDir, 1) : GridData.Inverse(facingDir);
	}

	public override bool HasPathOutletFacing(MoveDir moveDir)
	{
		if (moveDir == MoveDir.None || moveDir == MoveDir.Up || moveDir == MoveDir.Down)
			return false;
		int d = (int)moveDir;
		return d == facingDir || d == OtherOutletDir();
	}

	public override bool HasPathInletFacing(MoveDir moveDir)
	{
		return HasPathOutletFacing(moveDir);
	}

	/// <summary>
	/// The facing a replacement piece needs to keep its joined side and reach toward neighborDir,
	/// or -1 when no single piece can.
	/// </summary>
	public int PathDirForAppendingNeighbor(int neighborDir)
	{
		int kept = facingDir;
		int other = OtherOutletDir();
		if (null != connectedNeighbors && other < connectedNeighbors.Length && connectedNeighbors[other] && !connectedNeighbors[facingDir])
			kept = other;
		if (neighborDir == kept)
			return -1;
		if (neighborDir == GridData.Inverse(kept) || neighborDir == GridData.Rotate(kept, 1))
			return kept;
		if (neighborDir == GridData.Rotate(kept, -1))
			return neighborDir;
		return -1;
	}

	/// <summary>
	/// The piece the cursor would lay at pos. A chosen direction (0-1 straight, 2-5 corners) is
	/// taken as is; with none, the piece bends toward two neighbours at right angles, or runs
	/// straight toward one.
	/// </summary>
	public static PathEvaluation GetPathEvaluation(StructureType t, GridPos pos, int pathDir)
	{
		if (pathDir >= 0 && pathDir <= 1)
			return new PathEvaluation(AutoPathType.Straight, pathDir);
		if (pathDir >= 2 && pathDir <= 5)
			return new PathEvaluation(AutoPathType.Corner, pathDir - 2);

		bool[] hasNeighbor = new bool[GridData.cardinalMax];
		for (int d = 0; d < GridData.cardinalMax; d++)
		{
			Block b = BlockManager.Instance.GetBlock(pos.Offset(d));
			hasNeighbor[d] = null != b && null != b.pathStructure && Structure.PathTypeForStructure(b.pathStructure.type) == Structure.PathTypeForStructure(t);
		}
		for (int d = 0; d < GridData.cardinalMax; d++)
		{
			int next = GridData.Rotate(d, 1);
			if (hasNeighbor[d] && hasNeighbor[next] && !hasNeighbor[GridData.Inverse(d)] && !hasNeighbor[GridData.Inverse(next)])
				return new PathEvaluation(AutoPathType.Corner, d);
		}
		for (int d = 0; d < GridData.cardinalMax; d++)
		{
			if (hasNeighbor[d])
				return new PathEvaluation(AutoPathType.Straight, d % 2);
		}
		return new PathEvaluation(AutoPathType.Straight, 0);
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddInt("pt", (int)pathType);
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		pathType = (AutoPathType)data.IntProperty("pt");
	}
}
