// MathOperator
using UnityEngine;

/// <summary>
/// Add through Divide take 1 to 4, the six comparisons 5 to 10, and Modulo 11; inserting a member
/// shifts every later value.
/// </summary>
public enum MathOperator
{
	None,
	Add,
	Subtract,
	Multiply,
	Divide,
	Equals,
	NotEquals,
	GreaterThan,
	GreaterEqualThan,
	LesserThan,
	LesserEqualThan,
	Modulo
}
