using UnityEngine;

public static class Utility
{
    /// <summary>
    /// A colour from 0..255 channels: (255, 128, 0, 255) is opaque orange.
    /// </summary>
    public static Color Color256(int r, int g, int b, int a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// Always in 0..m-1: -1 mod 128 gives 127.
    /// </summary>
    public static int PositiveModulo(int x, int m)
    {
        int r = x % m;
        return r < 0 ? r + m : r;
    }

    public static float RandomRadians()
    {
        return Random.Range(0f, Mathf.PI * 2f);
    }

    /// <summary>
    /// A random turn about the vertical axis.
    /// </summary>
    public static Quaternion RandomRotation()
    {
        return Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
    }
}
