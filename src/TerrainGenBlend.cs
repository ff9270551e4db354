/// <summary>
/// How a function's output joins the running value of its stack. The code names no mode: the
/// default (0) is the one rule TerrainGenFunction.Apply uses.
/// </summary>
public enum TerrainGenBlend
{
}
