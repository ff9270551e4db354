using UnityEngine;
using Xunit;

[Collection("Game")]
public class PowerTests
{
    // A straight north-south steam line at pipe height from one building's column to another's, with
    // a connector over each and the pipes open along the run.
    static void Pipe(GridPos from, int dz)
    {
        BlockManager bm = BlockManager.Instance;
        int y = from.y + 1;
        int step = dz > 0 ? 1 : -1;
        bm.CreateStructure(StructureType.SteamConnector, new GridPos(from.x, y, from.z));
        for (int z = from.z + step; z != from.z + dz; z += step)
            bm.CreateStructure(StructureType.SteamPipe, new GridPos(from.x, y, z)).AddPipeDir(MoveDir.N, MoveDir.S);
        bm.CreateStructure(StructureType.SteamConnector, new GridPos(from.x, y, from.z + dz));
        bm.ProcessMetadataQueue();
    }

    [Fact]
    public void PlantSteamIsSharedByDemandAmongConnectedConsumersOnly()
    {
        TestWorld.NewGame();
        Building plant = TestWorld.Place(BuildingType.SteamPowerPlant, 3, 0);
        Building north = TestWorld.Place(BuildingType.Packager, 3, 4);
        Building south = TestWorld.Place(BuildingType.Packager, 3, -4);
        Building apart = TestWorld.Place(BuildingType.Packager, -3, 4);
        Pipe(plant.block.Position, 4);
        Pipe(plant.block.Position, -4);
        south.progressValueSteam.ModifyValue(5f);

        plant.inventory.AddItem(ItemType.Coal, 1);
        plant.OnInventoryChanged(InventoryChangeMode.Add);
        TestWorld.Simulate(5.5f);
        // the next frame shares what the plant made over its network
        EngineLoop.RunFrame();

        Assert.Equal(1f - 1f / 3f, north.progressValueSteam.currentValue, 3);
        Assert.Equal(5f + 1f / 3f, south.progressValueSteam.currentValue, 3);
        Assert.Equal(0f, apart.progressValueSteam.currentValue);
    }
}
