/// <summary>
/// Shape of a piece of an automatically joined path; a corner turns, a straight piece runs through.
/// </summary>
public enum AutoPathType
{
	Straight,
	Corner
}
