using UnityEngine;

/// <summary>
/// A pipe on the steam, mana or omni layer. Each of its six faces is open or closed; pipes crossing
/// without joining are a crossover.
/// </summary>
public class PipePath : AgentPath
{
	// one entry per face in GridData.faceDirections order: 1 open, 0 closed
	public int[] pathDirs;
	public MeshRenderer meshRenderer;
	public bool isCrossover;

	protected override void Awake()
	{
		pathDirs = new int[GameManager.maxPipeDirs];
		if (null == pathRenders || pathRenders.Length < GameManager.maxPipeDirs)
			pathRenders = new GameObject[GameManager.maxPipeDirs];
		if (null == meshRenderer)
			meshRenderer = GetComponentInChildren<MeshRenderer>(true);
		base.Awake();
	}

	public override void AddPipeDir(MoveDir inletDir, MoveDir outletDir)
	{
		if (inletDir != MoveDir.None)
			pathDirs[(int)inletDir] = 1;
		if (outletDir != MoveDir.None)
			pathDirs[(int)outletDir] = 1;
		CalcCrossover();
	}

	public override void ClearPipeDir(MoveDir dir)
	{
		if (dir != MoveDir.None)
			pathDirs[(int)dir] = 0;
		CalcCrossover();
	}

	/// <summary>
	/// Two straight runs at right angles through one cell pass each other without joining.
	/// </summary>
	void CalcCrossover()
	{
		isCrossover = pathDirs[0] != 0 && pathDirs[1] != 0 && pathDirs[2] != 0 && pathDirs[3] != 0;
	}

	public override bool HasPathOutletFacing(MoveDir outletDir)
	{
		return outletDir != MoveDir.None && pathDirs[(int)outletDir] != 0;
	}

	public override bool HasPathInletFacing(MoveDir inletDir)
	{
		return inletDir != MoveDir.None && pathDirs[(int)inletDir] != 0;
	}

	public override void SetVisibility(bool shouldShow)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			r.enabled = shouldShow;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		int mask = 0;
		for (int i = 0; i < pathDirs.Length; i++)
		{
			if (pathDirs[i] != 0)
				mask |= 1 << i;
		}
		data.AddInt("dirs", mask);
	}

	protected override void LoadFromData(StructureData data)
	{
		base.LoadFromData(data);
		int mask = data.IntProperty("dirs");
		for (int i = 0; i < pathDirs.Length; i++)
			pathDirs[i] = (mask & (1 << i)) != 0 ? 1 : 0;
		CalcCrossover();
	}
}
