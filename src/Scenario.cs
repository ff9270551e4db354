using System.Collections.Generic;
using UnityEngine;

public class Scenario
{
    public string localizationKey;
    public string description;
    public Biome primaryBiome;
    /// <summary>
    /// This list is never null after construction, so a caller can add to it without a null check.
    /// </summary>
    public List<Biome> availableBiomes;
    public bool creativeMode;
    public MapSizeType sizeLimit;
    public StartState startState;

    public Scenario()
    {
        // must be an explicit ctor or else using initializer list errors
        availableBiomes = new List<Biome>();
    }
}
