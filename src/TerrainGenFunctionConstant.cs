/// <summary>
/// Adds a fixed height.
/// </summary>
public class TerrainGenFunctionConstant : TerrainGenFunction
{
    public float constantValue;

    public TerrainGenFunctionConstant()
    {
        displayName = "Constant";
    }

    /// <summary>
    /// Position, seed and running value are ignored; the base Combine adds this, so an input of 3
    /// with constantValue 2 gives 5.
    /// </summary>
    public override float Evaluate(float x, float z, float input, int seed)
    {
        return constantValue;
    }
}
