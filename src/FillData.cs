/// <summary>
/// A fill summary as the cursor tests it; made from a GroundFillData.
/// </summary>
public struct FillData
{
    public GroundFillData data;

    public static implicit operator FillData(GroundFillData data)
    {
        return new FillData { data = data };
    }

    public bool IsIrregular()
    {
        return data.IsIrregular();
    }
}
