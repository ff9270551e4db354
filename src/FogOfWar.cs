/// <summary>
/// Imported statically by the agents that move through unrevealed terrain; it holds nothing of its
/// own.
/// </summary>
public static class FogOfWar
{
}
