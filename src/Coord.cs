/// <summary>
/// A column of the grid (x and z of a GridPos). Also the key of a terrain chunk. Directions and
/// offsets are GridPos's, taken at y 0.
/// </summary>
[System.Serializable]
public readonly struct Coord : System.IEquatable<Coord>
{
    public readonly int x;
    public readonly int z;

    public Coord(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public GridPos Pos(int y = 0)
    {
        return new GridPos(x, y, z);
    }

    public Coord Offset(int dirInt)
    {
        return Pos().Offset(dirInt).GetCoord();
    }

    public int DirTo(Coord other)
    {
        return Pos().DirTo(other.Pos());
    }

    public int FuzzyDirTo(Coord other)
    {
        return Pos().FuzzyDirTo(other.Pos());
    }

    public bool Equals(Coord other)
    {
        return x == other.x && z == other.z;
    }

    public override bool Equals(object obj)
    {
        return obj is Coord && Equals((Coord)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            return x * 73856093 ^ z * 19349663;
        }
    }

    public static bool operator ==(Coord a, Coord b) { return a.Equals(b); }
    public static bool operator !=(Coord a, Coord b) { return !a.Equals(b); }

    public override string ToString()
    {
        return string.Format("({0},{1})", x, z);
    }
}
