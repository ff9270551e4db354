/*
 * Keeps the latest input and combines it with comparatorValue as the right-hand operand under the
 * chosen operator. A new input, a new operator or a comparator change each run OnValueChanged,
 * whose CalcBoolValue recomputes and stores result. OutputValue then sends that stored number.
 * Operator, comparator and last input are saved, and the base load recomputes result from them.
 */
using UnityEngine;

/// <summary>
/// Applies its operator to the incoming value and its set value. Arithmetic sends the result on;
/// a comparison sends 1 or 0.
/// </summary>
public class LogicFunctionMath : LogicStructure
{
	public MathOperator mathOperator = MathOperator.GreaterThan;
	public PropertyItem<float> comparatorValue;
	float lastInput;
	float result;

	protected override void Awake()
	{
		base.Awake();
		comparatorValue = new PropertyItem<float>(OnValueChanged);
	}

	public void SetOperator(MathOperator op)
	{
		mathOperator = op;
		OnValueChanged();
	}

	public override float OutputValue()
	{
		return IsActive() ? result : 0f;
	}

	protected override bool CalcBoolValue()
	{
		// result is refreshed only here, so OutputValue relies on this having run; e.g. input 5,
		// Subtract, comparator 7 gives -2, which is sent as -2 but counts as false.
		result = Calculate(lastInput, comparatorValue.value);
		return IsTrue(result);
	}

	public override void ReceiveValue(float valueToProcess)
	{
		lastInput = valueToProcess;
		OnValueChanged();
	}

	public float Calculate(float a, float b)
	{
		switch (mathOperator)
		{
			case MathOperator.Add: return a + b;
			case MathOperator.Subtract: return a - b;
			case MathOperator.Multiply: return a * b;
			// Division or modulo by zero gives 0, not infinity or NaN.
			case MathOperator.Divide: return b == 0f ? 0f : a / b;
			case MathOperator.Modulo: return b == 0f ? 0f : a % b;
			case MathOperator.Equals: return Mathf.Approximately(a, b) ? 1f : 0f;
			case MathOperator.NotEquals: return Mathf.Approximately(a, b) ? 0f : 1f;
			case MathOperator.GreaterThan: return a > b ? 1f : 0f;
			case MathOperator.GreaterEqualThan: return a >= b ? 1f : 0f;
			case MathOperator.LesserThan: return a < b ? 1f : 0f;
			case MathOperator.LesserEqualThan: return a <= b ? 1f : 0f;
		}
		// An operator not handled above passes the input through unchanged.
		return a;
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddProperty("op", mathOperator.ToString());
		data.AddFloat("compare", comparatorValue.value);
		data.AddFloat("input", lastInput);
	}

	protected override void LoadFromData(StructureData data)
	{
		data.TryGetEnumProperty("op", ref mathOperator);
		comparatorValue.InitializeValue(data.FloatProperty("compare"));
		lastInput = data.FloatProperty("input");
		base.LoadFromData(data);
	}
}
