using UnityEngine;
using Xunit;

// Rules that hold across jobs: what a save restores is what placing gives, and runtime prefabs carry
// the parts their scripts move.
[Collection("Game")]
public class ReviewTests
{
    // A new School's knowledge slot has the room a reloaded one has (BackwardsCompatibility sets 200).
    [Fact]
    public void SchoolHasAsMuchRoomForKnowledgeAsAfterALoad()
    {
        TestWorld.NewGame();
        Building school = TestWorld.Place(BuildingType.School, 3, 0);
        Assert.True(school.inventory.HasSpaceForItem(ItemType.Paper, 50));
    }

    // The wheel's rotation origin comes with the runtime prefab, so the wheel turns each frame.
    [Fact]
    public void PlacedWaterWheelTurns()
    {
        TestWorld.NewGame();
        BlockManager bm = BlockManager.Instance;
        GridPos p = bm.GetTerrainPos(bm.baseOrigin.x + 5, bm.baseOrigin.z + 5);
        WaterWheel wheel = (WaterWheel)bm.CreateStructure(StructureType.WaterWheel, p, 0);
        Assert.NotNull(wheel.rotationOrigin);
        Quaternion before = wheel.rotationOrigin.rotation;
        EngineLoop.RunFrame();
        Assert.NotEqual(before, wheel.rotationOrigin.rotation);
    }
}
