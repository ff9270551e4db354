/// <summary>
/// The platform without a store: everything is local (see Platform), so it is ready at once.
/// </summary>
public class PlatformStandalone : Platform
{
	public override bool Init()
	{
		IsReady = true;
		return true;
	}
}
