using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One step of a biome's terrain generator. A stack runs its functions in order over a running
/// value that starts at 0; the result is the world height at (x, z). Evaluate gives the function's
/// own value (also when it serves as a mask or an operand), Apply joins it to the running value.
/// </summary>
[XmlInclude(typeof(TerrainGenFunctionStack)), XmlInclude(typeof(TerrainGenFunctionNoise)), XmlInclude(typeof(TerrainGenFunctionComparator))]
[XmlInclude(typeof(TerrainGenFunctionScale)), XmlInclude(typeof(TerrainGenFunctionConstant))]
public abstract class TerrainGenFunction
{
    public string displayName;
    public bool bypass;
    public TerrainGenFunction inputMask;
    // no mode is named, so XML saves leave it out
    [XmlIgnore]
    public TerrainGenBlend blend;

    public abstract float Evaluate(float x, float z, float input, int seed);

    /// <summary>
    /// Generators add their value; transforms (comparator, scale) replace the running value. A mask
    /// (clamped to 0..1) blends between the value before and after this function.
    /// </summary>
    public float Apply(float x, float z, float input, int seed)
    {
        if (bypass)
        {
            return input;
        }
        float result = Combine(input, Evaluate(x, z, input, seed));
        if (null != inputMask)
        {
            result = Mathf.Lerp(input, result, Mathf.Clamp01(inputMask.Evaluate(x, z, input, seed)));
        }
        return result;
    }

    protected virtual float Combine(float input, float value)
    {
        return input + value;
    }

    public TerrainGenFunction AddMask(TerrainFunctionType functionType)
    {
        inputMask = Create(functionType);
        return inputMask;
    }

    public static TerrainGenFunction Create(TerrainFunctionType functionType)
    {
        switch (functionType)
        {
            case TerrainFunctionType.Stack:
                return new TerrainGenFunctionStack();
            case TerrainFunctionType.Noise:
                return new TerrainGenFunctionNoise();
            case TerrainFunctionType.Comparator:
                return new TerrainGenFunctionComparator();
            default:
                return null;
        }
    }

    /// <summary>
    /// Numbers the noise functions below this one, so each samples its own part of the noise.
    /// </summary>
    public virtual void CacheCalculations(ref int noiseIndex)
    {
        if (null != inputMask)
        {
            inputMask.CacheCalculations(ref noiseIndex);
        }
    }
}
