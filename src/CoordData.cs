/*
 * Serializable x/z coordinate pair copied from a Coord and written as XML attributes, with a
 * ToString that shows both values.
 */
using System.Xml.Serialization;

[System.Serializable]
public class CoordData
{
    [XmlAttribute("x")]
    public int x;
    [XmlAttribute("z")]
    public int z;
    public CoordData()
    {
    }

    public CoordData(Coord c)
    {
        x = c.x;
        z = c.z;
    }

    public override string ToString()
    {
        return string.Format("CoordData " + x + "/" + z);
    }
}
