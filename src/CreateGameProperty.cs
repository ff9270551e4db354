/// <summary>
/// The settings listed on the new game screen.
/// </summary>
public enum CreateGameProperty
{
    None,
    Scenario,
    Biome,
    AvailableBiomes,
    MapSize,
    CreativeMode,
    InfiniteMarkets,
    AutoBase,
    FlattenOrigin,
    StartState
}
