/// <summary>
/// Sends passing items of its filter out of each side in turn, never back the way they came.
/// </summary>
public class Splitter : PathLogicStructure
{
	public int maxDirections = 4;
	public int nextOutletDirection;

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddInt("next", nextOutletDirection);
	}

	protected override void LoadFromData(StructureData data)
	{
		nextOutletDirection = data.IntProperty("next") % maxDirections;
		base.LoadFromData(data);
	}
}
