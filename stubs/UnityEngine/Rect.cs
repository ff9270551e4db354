// Stands in for the engine (UnityEngine): Rect.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the corner and size as given and derives edges, center and tests from them.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float xMinValue, yMinValue, widthValue, heightValue;
        public Rect(float x, float y, float width, float height) { xMinValue = x; yMinValue = y; widthValue = width; heightValue = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }


        public float x { get => xMinValue; set => xMinValue = value; }
        public float y { get => yMinValue; set => yMinValue = value; }
        public float width { get => widthValue; set => widthValue = value; }
        public float height { get => heightValue; set => heightValue = value; }
        public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
        public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
        public Vector2 center { get => new Vector2(x + width / 2f, y + height / 2f); set { x = value.x - width / 2f; y = value.y - height / 2f; } }
        /// <summary>
        /// Normalised for a negative width here, whereas Unity's xMin is always x and xMax is x +
        /// width; yMin and yMax likewise.
        /// </summary>
        public float xMin { get => Math.Min(x, x + width); set { float m = xMax; x = value; width = m - value; } }
        public float yMin { get => Math.Min(y, y + height); set { float m = yMax; y = value; height = m - value; } }
        public float xMax { get => Math.Max(x, x + width); set => width = value - x; }
        public float yMax { get => Math.Max(y, y + height); set => height = value - y; }

        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains((Vector2)p);
        public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;

        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
        public bool Equals(Rect o) => x == o.x && y == o.y && width == o.width && height == o.height;
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
