using UnityEngine;

/// <summary>
/// Adds shaped gradient noise. The raw noise (0..1) is bent in this order: ridge, local cutoffs,
/// low/high compression, knee; then the value at the anchor (localOffset) becomes height 0, scaleV
/// sets the height range, globalOffset shifts it and the global cutoffs clamp it. scaleH is the
/// horizontal size of a feature. Each noise in a stack samples its own region, chosen by the map
/// seed and its place in the stack.
/// </summary>
public class TerrainGenFunctionNoise : TerrainGenFunction
{
    public float scaleH = 40f;
    public float scaleV = 5f;
    public float kneeAngle;
    public float kneePos;
    public float kneeSize;
    public float ridge;
    public float lowCompression;
    public float highCompression;
    public float cutoffLow = 0f;
    public float cutoffHigh = 1f;
    public float localOffset;
    public float globalOffset;
    public float globalCutoffLow = -50f;
    public float globalCutoffHigh = 50f;

    private int noiseIndex;
    private int cachedSeed = int.MinValue;
    private float originX, originZ;

    public TerrainGenFunctionNoise()
    {
        displayName = "Noise";
    }

    public override void CacheCalculations(ref int noiseIndex)
    {
        base.CacheCalculations(ref noiseIndex);
        this.noiseIndex = noiseIndex++;
        cachedSeed = int.MinValue;
    }

    public override float Evaluate(float x, float z, float input, int seed)
    {
        if (seed != cachedSeed)
        {
            System.Random r = RepeatableRandom.SeededInstance(unchecked(seed * 7919 + noiseIndex));
            originX = (float)r.NextDouble() * 10000f;
            originZ = (float)r.NextDouble() * 10000f;
            cachedSeed = seed;
        }
        float h = Mathf.Max(scaleH, 0.01f);
        float n = Noise01((x + originX) / h, (z + originZ) / h);

        n = Mathf.Lerp(n, 1f - Mathf.Abs(2f * n - 1f), ridge);
        n = Mathf.Clamp(n, cutoffLow, cutoffHigh);
        if (n < 0.5f)
        {
            n = 0.5f - (0.5f - n) * (1f - lowCompression);
        }
        else
        {
            n = 0.5f + (n - 0.5f) * (1f - highCompression);
        }

        // Past kneePos the slope changes by kneeAngle, eased in over kneeSize.
        float s = n * 2f - 1f;
        float past = kneeSize > 0f ? Mathf.Clamp01((s - kneePos) / kneeSize + 0.5f) : (s >= kneePos ? 1f : 0f);
        s += (s - kneePos) * kneeAngle * past;

        return Mathf.Clamp((s - localOffset) * scaleV + globalOffset, globalCutoffLow, globalCutoffHigh);
    }

    /// <summary>
    /// The same noise remapped to 0..1.
    /// </summary>
    public static float Noise01(float x, float z)
    {
        return Mathf.Clamp01(0.5f + 0.5f * Gradient(x, z));
    }

    /// <summary>
    /// 2D gradient noise in about -1..1, 0 on every integer lattice point.
    /// </summary>
    private static float Gradient(float x, float z)
    {
        int x0 = Mathf.FloorToInt(x);
        int z0 = Mathf.FloorToInt(z);
        float fx = x - x0;
        float fz = z - z0;
        float u = fx * fx * fx * (fx * (fx * 6f - 15f) + 10f);
        float v = fz * fz * fz * (fz * (fz * 6f - 15f) + 10f);
        float a = Mathf.Lerp(Dot(x0, z0, fx, fz), Dot(x0 + 1, z0, fx - 1f, fz), u);
        float b = Mathf.Lerp(Dot(x0, z0 + 1, fx, fz - 1f), Dot(x0 + 1, z0 + 1, fx - 1f, fz - 1f), u);
        return Mathf.Lerp(a, b, v);
    }

    private static float Dot(int ix, int iz, float dx, float dz)
    {
        uint h = unchecked((uint)(ix * 374761393 + iz * 668265263));
        h = unchecked((h ^ (h >> 13)) * 1274126177);
        switch ((h >> 16) & 7)
        {
            case 0: return dx + dz;
            case 1: return dx - dz;
            case 2: return -dx + dz;
            case 3: return -dx - dz;
            case 4: return dx;
            case 5: return -dx;
            case 6: return dz;
            default: return -dz;
        }
    }
}
