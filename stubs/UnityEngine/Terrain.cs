// Stands in for the engine (UnityEngine): Terrain and TerrainData keep their detail layers (real
// arrays) and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public float detailObjectDistance { get; set; } = 80f;
    }

    public sealed class TerrainData : Object
    {
        readonly Dictionary<int, int[,]> layers = new Dictionary<int, int[,]>();

        public int detailResolution { get; private set; }
        public int detailResolutionPerPatch { get; private set; }

        /// <summary>
        /// Both values are stored as given, with no range check, where Unity warns about and clamps
        /// out-of-range values; each call here also drops every layer, so all detail then reads
        /// back as zero.
        /// </summary>
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            this.detailResolution = detailResolution;
            detailResolutionPerPatch = resolutionPerPatch;
            layers.Clear();
        }

        int[,] Layer(int layer)
        {
            if (!layers.TryGetValue(layer, out int[,] d)) layers[layer] = d = new int[detailResolution, detailResolution];
            return d;
        }

        // Arrays are indexed [y, x], as the engine's.
        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            int[,] d = Layer(layer), result = new int[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (yBase + y < detailResolution && xBase + x < detailResolution) result[y, x] = d[yBase + y, xBase + x];
            return result;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            int[,] d = Layer(layer);
            for (int y = 0; y < details.GetLength(0); y++)
                for (int x = 0; x < details.GetLength(1); x++)
                    if (yBase + y < detailResolution && xBase + x < detailResolution) d[yBase + y, xBase + x] = details[y, x];
        }
    }
}
