/*
 * Replaces the running value with a linear remap: with inMin 0, inMax 1, outMin 0 and outMax 10,
 * an input of 0.5 becomes 5.
 */
using UnityEngine;

/// <summary>
/// Remaps the running value linearly from inMin..inMax to outMin..outMax (not clamped).
/// </summary>
public class TerrainGenFunctionScale : TerrainGenFunction
{
    public float inMin = 0f;
    public float inMax = 1f;
    public float outMin = 0f;
    public float outMax = 1f;

    public TerrainGenFunctionScale()
    {
        displayName = "Scale";
    }

    public override float Evaluate(float x, float z, float input, int seed)
    {
        // An empty input range yields outMin instead of dividing by zero.
        if (Mathf.Approximately(inMax, inMin))
        {
            return outMin;
        }
        return outMin + (input - inMin) / (inMax - inMin) * (outMax - outMin);
    }

    protected override float Combine(float input, float value)
    {
        return value;
    }
}
