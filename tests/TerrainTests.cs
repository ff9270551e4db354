/*
 * Checks terrain generation: the seeded height sampler repeats its heights for one seed and gives
 * other heights for another, and a function stack runs its functions in order, skipping bypassed
 * ones and blending a masked one by its mask.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class TerrainTests
{
    static List<float> Heights(BlockManager bm, int seed)
    {
        bm.InitializeRandomSeed(seed);
        var heights = new List<float>();
        // Samples 18 x values by 14 z values, 252 heights spread over the map.
        for (int x = -200; x <= 200; x += 23)
            for (int z = -200; z <= 200; z += 29)
                heights.Add(bm.GeneratedHeightAt(x, z));
        return heights;
    }

    [Fact]
    public void GeneratedTerrainRepeatsForItsSeedAcrossTheShippedBiomes()
    {
        TestWorld.Start();
        BlockManager bm = BlockManager.Instance;
        Assert.Equal(15, bm.biomeTemplateCache.Count);
        bm.randomlyAvailableBiomes.Clear();
        bm.randomlyAvailableBiomes.AddRange(bm.biomeTemplateCache.Where(b => !b.isEmpty));
        // Only the non-empty shipped biomes can be picked, with the named one as primary; a miss
        // would leave -1.
        bm.primaryBiomeIndex = bm.randomlyAvailableBiomes.FindIndex(b => b.genFunction.displayName == "Plains And Rivers");
        Assert.True(bm.primaryBiomeIndex >= 0);

        List<float> first = Heights(bm, 42);
        List<float> other = Heights(bm, 43);
        Assert.Equal(first, Heights(bm, 42));
        Assert.NotEqual(first, other);
        // More than half the samples differ, so the generated terrain is not flat.
        Assert.True(first.Distinct().Count() > first.Count / 2);
    }

    [Fact]
    public void StackRunsItsFunctionsInOrderSkippingBypassedAndBlendingByMask()
    {
        var stack = new TerrainGenFunctionStack();
        stack.functions.Add(new TerrainGenFunctionConstant { constantValue = 2f });
        // Bypassed, so its 7 never replaces the 2 that reaches the scale.
        stack.functions.Add(new TerrainGenFunctionConstant { constantValue = 7f, bypass = true });
        stack.functions.Add(new TerrainGenFunctionScale { inMin = 0f, inMax = 4f, outMin = 0f, outMax = 100f });
        var masked = new TerrainGenFunctionConstant { constantValue = 10f };
        masked.inputMask = new TerrainGenFunctionConstant { constantValue = 0.5f };
        stack.functions.Add(masked);
        var compare = (TerrainGenFunctionComparator)stack.AddStackFunction(TerrainFunctionType.Comparator);
        compare.mathOperator = MathOperator.Subtract;
        compare.compareValue = 5f;
        stack.CacheCalculations();
        Assert.Equal(50f, stack.Evaluate(3f, 4f, 0f, 1));
    }
}
