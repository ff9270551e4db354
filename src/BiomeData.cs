/*
 * Converts a Biome to a serializable record and back. LoadFromBiome flattens the biome's resource
 * adjustment map into a list of ItemCount pairs, and RestoredBiome writes them back into a new
 * Biome's map.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class BiomeData
{
    public string dataString;
    public TerrainGenFunctionStack genFunction;
    public List<ItemCount> resourceAdjustments;
    public TerrainTextureType primaryTexture;

    public static BiomeData LoadFromBiome(Biome b)
    {
        BiomeData bd = new BiomeData();
        bd.genFunction = b.genFunction;
        bd.primaryTexture = b.primaryTexture;

        // An empty map leaves resourceAdjustments null, which RestoredBiome reads as no
        // adjustments.
        if (b.resourceAdjustments.Count > 0)
        {
            bd.resourceAdjustments = new List<ItemCount>();
            foreach (KeyValuePair<ItemType, int> kvp in b.resourceAdjustments)
            {
                bd.resourceAdjustments.Add(new ItemCount(kvp.Key, kvp.Value));
            }
        }
        return bd;
    }

    public Biome RestoredBiome()
    {
        Biome b = new Biome();
        b.genFunction = genFunction;
        b.primaryTexture = primaryTexture;

        if (resourceAdjustments != null)
        {
            foreach (ItemCount itemCount in resourceAdjustments)
            {
                // Assignment through the indexer means a duplicate item type in the list keeps its
                // last count.
                b.resourceAdjustments[itemCount.itemType] = itemCount.count;
            }
        }
        // A generator stack with no functions marks the restored biome as empty.
        if (b.genFunction.functions.Count == 0)
        {
            b.isEmpty = true;
        }
        return b;
    }
}
