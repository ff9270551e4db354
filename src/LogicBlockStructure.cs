/// <summary>
/// A logic piece that fills a whole block of the world, such as a water sensor, rather than lying
/// on the logic layer.
/// </summary>
public class LogicBlockStructure : LogicStructure
{
	public override bool IsPrimaryHighlightObject()
	{
		return true;
	}
}
