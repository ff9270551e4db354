// MoveDir
using UnityEngine;

public enum MoveDir
{
	/// <summary>
	/// None is set to -1 so that N takes 0, then E 1, S 2, W 3, Up 4, Down 5; default(MoveDir) is
	/// therefore N, not None.
	/// </summary>
	None = -1,
	N,
	E,
	S,
	W,
	Up,
	Down
}
