// LogicGateType
using UnityEngine;

/// <summary>
/// None is 0 and the default; the seven gate kinds follow as 1 through 7.
/// </summary>
public enum LogicGateType
{
	None,
	And,
	Or,
	Not,
	Nand,
	Nor,
	Xor,
	Xnor
}
