/// <summary>
/// Extension methods on StructureType that fetch its definition from Data, or one field of it.
/// </summary>
static class StructureExtensions
{
    public static ScriptableStructureDef Def(this StructureType t)
    {
        return Data.GetStructureDef(t);
    }

    public static StructureOverlayLayer OverlayLayer(this StructureType t)
    {
        return Data.GetStructureDef(t).overlayLayer;
    }
}
