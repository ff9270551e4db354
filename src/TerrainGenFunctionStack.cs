using System.Collections.Generic;

/// <summary>
/// Runs its functions in order from 0. A biome's root is a stack; a nested stack adds its result
/// to the running value of its parent.
/// </summary>
public class TerrainGenFunctionStack : TerrainGenFunction
{
    public List<TerrainGenFunction> functions;

    public TerrainGenFunctionStack()
    {
        displayName = "Stack";
        functions = new List<TerrainGenFunction>();
    }

    public override float Evaluate(float x, float z, float input, int seed)
    {
        float value = 0f;
        for (int i = 0; i < functions.Count; i++)
        {
            value = functions[i].Apply(x, z, value, seed);
        }
        return value;
    }

    public TerrainGenFunction AddStackFunction(TerrainFunctionType functionType)
    {
        TerrainGenFunction function = Create(functionType);
        functions.Add(function);
        return function;
    }

    public void CacheCalculations()
    {
        int noiseIndex = 0;
        CacheCalculations(ref noiseIndex);
    }

    public override void CacheCalculations(ref int noiseIndex)
    {
        base.CacheCalculations(ref noiseIndex);
        foreach (TerrainGenFunction function in functions)
        {
            function.CacheCalculations(ref noiseIndex);
        }
    }
}
