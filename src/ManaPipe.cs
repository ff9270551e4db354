/// <summary>
/// A mana or omni pipe carrying pipe items between connectors.
/// </summary>
public class ManaPipe : PipePath
{
	/// <summary>
	/// Shows a segment toward each open face, turned to point along it.
	/// </summary>
	public void OrientPathRenders()
	{
		for (int i = 0; i < pathRenders.Length && i < pathDirs.Length; i++)
		{
			if (null == pathRenders[i])
				continue;
			pathRenders[i].SetActive(pathDirs[i] != 0);
			pathRenders[i].transform.rotation = GridData.RotationForDir(GridData.faceDirections[i]);
		}
	}
}
