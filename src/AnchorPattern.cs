/// <summary>
/// The local directions in which a structure anchors to its neighbours: bit n is GridData direction
/// n, as GridData.BitwiseContainsDir reads it (bit 8 is up, 9 down).
/// </summary>
[System.Flags]
public enum AnchorPattern
{
}
