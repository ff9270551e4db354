/// <summary>
/// The piece a manually dragged path takes at a position and the direction it is placed in.
/// </summary>
public class PathEvaluation
{
	public AutoPathType pathType;
	public int placeDir;

	public PathEvaluation()
	{
	}

	public PathEvaluation(AutoPathType pathType, int placeDir)
	{
		this.pathType = pathType;
		this.placeDir = placeDir;
	}
}
