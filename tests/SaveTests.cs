/*
 * Checks that saves read back as they were written. An XML save built in memory must survive text
 * round trips, a running game saved as JSON must reload to the same state, and an XML save in the
 * legacy folder must load into the game. SampleXmlSave is shared by the XML and legacy tests. The
 * other tests start from a new game, save or write a file, clear the map and then load it, so each
 * load is seen against an emptied world. Broken or missing files must return an error result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("Game")]
public class SaveTests
{
    /// <summary>
    /// Fills many parts of a save with distinct values: a mill block holding seven wood with a
    /// half-done SawPlank recipe, a logic gate overlay on the block next to it along x, a worker
    /// carrying three stone, a noise terrain function, finished and counted research, player gold
    /// and a hidden building. This lets a read-back be checked field by field.
    /// </summary>
    internal static GameSaveFileXml SampleXmlSave()
    {
        var slot = new ItemSlot(SlotType.Input, ItemType.Wood, 10) { filledItemType = ItemType.Wood, itemCount = 7 };
        var building = new BuildingData { targetID = 12, type = BuildingType.LumberMill, facingDir = 2, inventory = new List<ItemSlot> { slot } };
        building.currentlyAssignedRecipes = new List<RecipeInstanceData> {
            new RecipeInstanceData { type = RecipeType.SawPlank, productionState = ProductionState.Producing, progress = 0.5f,
                inputs = new List<ItemCount> { new ItemCount(ItemType.Wood, 2) }, outputs = new List<ItemCount> { new ItemCount(ItemType.Plank, 1) } } };
        building.AddInt("workers", 2);
        var gate = new StructureData { structureType = StructureType.LogicGate };
        gate.AddProperty("gate", "Xor");
        var agent = new AgentData { targetID = 30, agentType = ItemType.Worker, occupiedNodeString = "1,2,3",
            inventory = new List<ItemSlot> { new ItemSlot(SlotType.WorkerTransport, ItemType.None, 5) { filledItemType = ItemType.Stone, itemCount = 3 } },
            behaviors = new List<BehaviorData> { new BehaviorData { type = BehaviorType.DeliverAll, isCurrent = "y" } } };
        var stack = new TerrainGenFunctionStack { displayName = "Hills" };
        stack.functions.Add(new TerrainGenFunctionNoise { scaleH = 33f, ridge = 0.5f });
        var gen = new TerrainGenData { primaryBiomeIndex = 0 };
        gen.biomes.Add(BiomeData.LoadFromBiome(new Biome(stack)));
        gen.resourceGenRecords.Add(new ResourceGenData(ItemType.Wood, new UnityEngine.Vector2(4f, 5f), 0.6f, 10f));
        return new GameSaveFileXml {
            isPaused = true, randomSeed = 77, chunkSize = 16, lastSavedVersion = 1.5f,
            blocks = new List<BlockData> {
                new BlockData { positionString = "4,1,-3", building = building },
                new BlockData { positionString = "5,1,-3", overlay = gate } },
            agents = new List<AgentData> { agent },
            completedResearch = new List<string> { "KnowledgeFarming" },
            playerInventory = new List<ItemSlot> { new ItemSlot(SlotType.Storage, ItemType.None, 50) { filledItemType = ItemType.Gold, itemCount = 20 } },
            researchCountList = new List<ItemCount> { new ItemCount(ItemType.KnowledgeMining, 4) },
            hiddenBuildings = new List<HiddenBuildingData> { new HiddenBuildingData { type = BuildingType.FireTemple, x = 40, z = -8 } },
            terrainGenData = gen,
            terrainColumns = new List<TerrainSaveData>(),
        };
    }

    [Fact]
    public void XmlSaveReadsBackEqual()
    {
        TestWorld.EnsureData();
        // Absent lists read back empty, so equality is checked from the first read on.
        GameSaveFileXml read = GameSaveFileXml.LoadFromXMLString(SampleXmlSave().GetXMLString());
        string xml = read.GetXMLString();
        Assert.Equal(xml, GameSaveFileXml.LoadFromXMLString(xml).GetXMLString());
        // Each field checked below comes from a different part of SampleXmlSave, so a part dropped
        // by the serializer shows up here.
        BuildingData b = read.blocks[0].building;
        Assert.Equal(BuildingType.LumberMill, b.type);
        Assert.Equal(ItemType.Wood, b.inventory[0].filledItemType);
        Assert.Equal(7, b.inventory[0].itemCount);
        Assert.Equal(ItemType.Plank, b.currentlyAssignedRecipes[0].outputs[0].itemType);
        Assert.Equal(2, b.IntProperty("workers"));
        Assert.Equal("Xor", read.blocks[1].overlay.GetProperty("gate"));
        Assert.Equal(ItemType.Stone, read.agents[0].inventory[0].filledItemType);
        Assert.Equal(BehaviorType.DeliverAll, read.agents[0].behaviors[0].type);
        var noise = (TerrainGenFunctionNoise)read.terrainGenData.biomes[0].genFunction.functions[0];
        Assert.Equal(33f, noise.scaleH);
        Assert.Equal(ItemType.KnowledgeMining, read.researchCountList[0].itemType);
        // XML cut off mid-element loads as null.
        Assert.Null(GameSaveFileXml.LoadFromXMLString("<SaveFile><Blocks>"));
    }

    // Chunk order follows the terrain dictionary, and loading resets a worker's max water to 100
    // (Person.LoadFromData): neither is part of what must read back.
    static JObject Comparable(string json)
    {
        JObject save = JObject.Parse(json);
        // Sorting the chunks by their JSON text gives both saves the same order, whatever order
        // the dictionary had.
        save["terrainChunks"] = new JArray(save["terrainChunks"].OrderBy(c => c.ToString()));
        // The JSONPath picks each agent property entry whose key is mw. ToList is taken first so
        // the tokens can be removed while the list is walked.
        foreach (JToken maxWater in save.SelectTokens("agents[*].p[?(@.key == 'mw')]").ToList())
            maxWater.Remove();
        return save;
    }

    [Fact]
    public void JsonSaveReadsBackEqual()
    {
        GameManager gm = TestWorld.NewGame();
        Building mill = TestWorld.Place(BuildingType.LumberMill, 3, 0);
        mill.inventory.AddItem(ItemType.Wood, 5);
        mill.OnInventoryChanged(InventoryChangeMode.Add);
        // Two seconds into sawing, the mill holds three wood and its recipe stands at half
        // progress. The checks after loading expect exactly these values.
        TestWorld.Simulate(2f);
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeMining, 4);
        // Ten Woodwork completes that research while four Mining stay as a count, so both kinds of
        // research state go into the save.
        gm.ModifyPlayerResource(0u, ItemType.KnowledgeWoodwork, 10);

        Assert.True(FileManager.SaveAs("Round Trip", false));
        // The save's text is read from disk before the map is cleared, so it can be compared with
        // the state rebuilt by the load.
        string written = File.ReadAllText(FileManager.FullPathForSaveFile("Round Trip", FileSource.ApplicationPersistentData));
        GameManager.ClearMap();
        Assert.Equal(0, BuildingManager.Instance.NumBuildingsOfType(BuildingType.LumberMill));
        Assert.Equal(LoadResult.OK, FileManager.TryLoad("Round Trip", FileSource.ApplicationPersistentData));

        // The game state written out again after loading must match the file, once both have
        // passed through Comparable.
        Assert.True(JToken.DeepEquals(Comparable(written), Comparable(GameSaveFileJson.GameStateAsString(false))));
        Building loaded = BuildingManager.Instance.buildings.GetList(BuildingType.LumberMill).Single();
        Assert.Equal(0.5f, loaded.currentlyAssignedRecipes[0].progress);
        Assert.Equal(3, loaded.inventory.Count(ItemType.Wood));
        Assert.True(Research.IsCompleted(ItemType.KnowledgeWoodwork));
        Assert.Equal(4, gm.researchInventory.Count(ItemType.KnowledgeMining));
        Assert.Equal("Round Trip", gm.currentFileName);

        // A save cut off inside the blocks array must fail with LoadResult.Error and leave a
        // message in loadErrorMessage.
        File.WriteAllText(FileManager.FullPathForSaveFile("Broken", FileSource.ApplicationPersistentData), "{\"blocks\": [");
        Assert.Equal(LoadResult.Error, FileManager.TryLoad("Broken", FileSource.ApplicationPersistentData));
        Assert.NotNull(gm.loadErrorMessage);
    }

    [Fact]
    public void LegacyXmlSaveLoadsIntoTheGame()
    {
        GameManager gm = TestWorld.NewGame();
        using (FileStream file = File.Create(FileManager.FullPathForSaveFile("Old Town", FileSource.LegacyTowerFolder)))
        {
            GameSaveFileXml save = SampleXmlSave();
            // research saved past its present count was finished, and stays so
            save.researchCountList.Add(new ItemCount(ItemType.KnowledgeWoodwork, 120));
            // XmlSerializer writes the sample straight into the legacy folder, where TryLoad with
            // FileSource.LegacyTowerFolder reads it.
            new XmlSerializer(typeof(GameSaveFileXml)).Serialize(file, save);
        }
        GameManager.ClearMap();

        Assert.Equal(LoadResult.OK, FileManager.TryLoad("Old Town", FileSource.LegacyTowerFolder));
        Building mill = BuildingManager.Instance.buildings.GetList(BuildingType.LumberMill).Single();
        // The block's position string becomes the mill's grid position, and its slot of seven wood
        // becomes the mill's inventory.
        Assert.Equal(new GridPos(4, 1, -3), mill.block.Position);
        Assert.Equal(7, mill.inventory.Count(ItemType.Wood));
        var gate = (LogicGate)BlockManager.Instance.GetBlock(5, 1, -3).overlayStructure;
        // The gate's string property Xor becomes its LogicGateType.
        Assert.Equal(LogicGateType.Xor, gate.logicGateType);
        Assert.True(Research.IsCompleted(ItemType.KnowledgeFarming));
        Assert.True(Research.IsCompleted(ItemType.KnowledgeWoodwork));
        Assert.Equal(20, gm._playerInventory.Count(ItemType.Gold));
        // A name with no file in the folder gives NoSaveFileFound, not Error.
        Assert.Equal(LoadResult.NoSaveFileFound, FileManager.TryLoad("Missing", FileSource.LegacyTowerFolder));
    }
}
