using System.Collections.Generic;

/// <summary>
/// A terrain generator (its root stack), the ground texture it paints, and per-item adjustments
/// of the natural resources it grows (in percent: 50 gives half again as many, -100 none).
/// </summary>
public class Biome
{
    public TerrainGenFunctionStack genFunction;
    public TerrainTextureType primaryTexture;
    public Dictionary<ItemType, int> resourceAdjustments;
    public bool isEmpty;

    public Biome()
    {
        resourceAdjustments = new Dictionary<ItemType, int>(new ItemEqualityComparer());
    }

    public Biome(TerrainGenFunctionStack genFunction) : this()
    {
        this.genFunction = genFunction;
        isEmpty = null == genFunction || genFunction.functions.Count == 0;
    }

    public float HeightAt(float x, float z, int seed)
    {
        if (isEmpty || null == genFunction)
        {
            return 0f;
        }
        return genFunction.Evaluate(x, z, 0f, seed);
    }

    /// <summary>
    /// The chance multiplier for a resource in this biome: 1 without an adjustment.
    /// </summary>
    public float ResourceFactor(ItemType itemType)
    {
        int adjustment;
        if (resourceAdjustments.TryGetValue(itemType, out adjustment))
        {
            return UnityEngine.Mathf.Max(0f, 1f + adjustment / 100f);
        }
        return 1f;
    }
}
