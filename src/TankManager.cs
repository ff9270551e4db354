/// <summary>
/// Flow constants of water tanks (columns): water flows through the four cardinal sides.
/// </summary>
public static class TankManager
{
    public const int flowDirMax = GridData.cardinalMax;
}
