/*
 * Applies an arithmetic or comparison operator to the running value and an operand, and its
 * Combine override makes the result replace the running value instead of adding to it. The operand
 * is compareValue, or the value of a nested function evaluated at the same point.
 * CacheCalculations numbers the mask's noises before the operand function's noises.
 */
using UnityEngine;

/// <summary>
/// Applies mathOperator to the running value and an operand: compareValue, or the value of
/// compareFunction when isFunctionCompare. Comparisons give 1 or 0, which suits masks.
/// </summary>
public class TerrainGenFunctionComparator : TerrainGenFunction
{
    public MathOperator mathOperator = MathOperator.GreaterThan;
    public bool isFunctionCompare;
    public float compareValue;
    public TerrainGenFunction compareFunction;

    public TerrainGenFunctionComparator()
    {
        displayName = "Comparator";
    }

    public TerrainGenFunction AddComparatorFunction(TerrainFunctionType functionType)
    {
        compareFunction = Create(functionType);
        isFunctionCompare = true;
        return compareFunction;
    }

    public override float Evaluate(float x, float z, float input, int seed)
    {
        // compareValue stays the operand when isFunctionCompare is set but compareFunction is
        // null.
        float operand = compareValue;
        if (isFunctionCompare && null != compareFunction)
        {
            // The operand function gets the same running value as its input, but a nested stack
            // ignores it and starts from 0.
            operand = compareFunction.Evaluate(x, z, input, seed);
        }
        switch (mathOperator)
        {
            case MathOperator.Add: return input + operand;
            case MathOperator.Subtract: return input - operand;
            case MathOperator.Multiply: return input * operand;
            // A zero operand leaves the running value unchanged instead of giving infinity or NaN.
            case MathOperator.Divide: return operand == 0f ? input : input / operand;
            case MathOperator.Modulo: return operand == 0f ? input : input % operand;
            case MathOperator.Equals: return Mathf.Approximately(input, operand) ? 1f : 0f;
            case MathOperator.NotEquals: return Mathf.Approximately(input, operand) ? 0f : 1f;
            case MathOperator.GreaterThan: return input > operand ? 1f : 0f;
            case MathOperator.GreaterEqualThan: return input >= operand ? 1f : 0f;
            case MathOperator.LesserThan: return input < operand ? 1f : 0f;
            case MathOperator.LesserEqualThan: return input <= operand ? 1f : 0f;
            default: return input;
        }
    }

    protected override float Combine(float input, float value)
    {
        return value;
    }

    /// <summary>
    /// Changing this order shifts the noise indices, which moves each noise's sample region and so
    /// changes the terrain for the same seed.
    /// </summary>
    public override void CacheCalculations(ref int noiseIndex)
    {
        base.CacheCalculations(ref noiseIndex);
        if (null != compareFunction)
        {
            compareFunction.CacheCalculations(ref noiseIndex);
        }
    }
}
