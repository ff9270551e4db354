/*
 * Defines the XML save format and restores a loaded save into the running game. Load opens the
 * file, XmlSerializer fills a GameSaveFileXml, and PushToGameState then writes its fields into the
 * singleton managers in a fixed order: settings and seed, inventory and research, terrain, blocks,
 * buildings, agents, camera, and finally hotbars. The helper classes below are the records nested
 * inside the save. They turn positions, transforms, water and generation settings into attributes
 * or comma strings. TerrainGenData both captures and restores BlockManager's generation settings.
 * Much of the restore order is needed because later steps read what earlier steps built.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using System;

// GameSaveFile and related data objects must be serializable.
// It contains only lists, no dictionaries


#region game saves

[XmlRoot("SaveFile")]
public class GameSaveFileXml : GameSaveFile {
    
    // Game state data

    [XmlArray("RevealedChunks")]
    [XmlArrayItem("Coord")]
    public List<CoordData> revealedCoords;

    /// <summary>
    /// Restored only after the terrain containers exist. When no revealed coords were saved, this
    /// list also seeds the containers through the heightmap compatibility path.
    /// </summary>
    [XmlArray("Terrain")]
    [XmlArrayItem("T")]
    public List<TerrainSaveData> terrainColumns;

    /// <summary>
    /// Restored in two passes: every block is placed before any block's objects are restored.
    /// </summary>
    [XmlArray("Blocks")]
    [XmlArrayItem("Block")]
    public List<BlockData> blocks;

    /// <summary>
    /// Every agent is created before any agent's behavior is loaded.
    /// </summary>
    [XmlArray("Agents")]
    [XmlArrayItem("Agent")]
    public List<AgentData> agents;
    /// <summary>
    /// Stored as names and turned back into item types by Item.Deserialized. Names that yield None
    /// are skipped.
    /// </summary>
    [XmlArray("PurchasedResearch")]
    [XmlArrayItem("Research")]
    public List<string> purchasedResearch;
    [XmlArray("CompletedResearch")]
    [XmlArrayItem("Research")]
    public List<string> completedResearch;
    /// <summary>
    /// Keyed by an (x, z) Coord on restore, so a later entry for the same coord overwrites an
    /// earlier one.
    /// </summary>
    [XmlArray("HiddenBuildings")]
    [XmlArrayItem("Building")]
    public List<HiddenBuildingData> hiddenBuildings;

    /// <summary>
    /// Slots with a count of zero or less, or an item type of 0, are skipped on restore.
    /// </summary>
    public List<ItemSlot> playerInventory;
    public List<ItemCount> researchCountList;
    public ItemType activeResearch;

    /// <summary>
    /// When null, default generation data is initialised instead, and allowTerrainPurchases is not
    /// set by this method.
    /// </summary>
    public TerrainGenData terrainGenData;
    public int mapSize;
    /// <summary>
    /// A value of 0, as in a save without this element, falls back to Data.DefaultChunkSize.
    /// </summary>
    public int chunkSize;
    public int chunksPurchased;
    public bool creativeMode;
    public int randomSeed;
    public int teleportations;

    public float mapCreateVersion;
    public float lastSavedVersion;

    /// <summary>
    /// A missing tutorial manager is replaced with a new one before it is handed to the game
    /// manager.
    /// </summary>
    public TutorialManager tutorialManager;
    
    public bool isAutosave;
    /// <summary>
    /// A null name leaves the game manager's current file name unchanged.
    /// </summary>
    public string baseFileName;
    
    // UI state
    public bool hotbarState;
    /// <summary>
    /// An index outside the restored records falls back to the first record.
    /// </summary>
    public int currentHotbarIndex;
    /// <summary>
    /// Null or empty makes the game use its default action hotbar.
    /// </summary>
    public List<HotbarConfigData> hotbarConfigurations;
    /// <summary>
    /// Null or empty makes the game use its default inventory hotbar. Otherwise these items replace
    /// the current hotbar contents.
    /// </summary>
    public List<ItemType> inventoryHotbarItems;
    
    public StartState startState;

    #region commands

    /// <summary>
    /// Writes every saved field into the game managers. The order of steps matters: containers
    /// before columns, columns before heightmap application, blocks before metadata and power, and
    /// linked positions before buildings finalize. GameManager.isLoading is set here but is not
    /// cleared in this method.
    /// </summary>
    public void PushToGameState () {
        GameManager.isLoading = true;
        TargetManager.Instance.isLoading = true;
         
        gm.creativeMode = this.creativeMode;
        gm.startState = startState;

        // For example, an old save with chunkSize 0 gets Data.DefaultChunkSize as its terrain
        // size, while a save with 32 keeps 32.
        if (chunkSize == 0) {
            TerrainManager.terrainSize = Data.DefaultChunkSize;
        } else {
            TerrainManager.terrainSize = this.chunkSize;
        }

        TerrainManager.Instance.chunksPurchased = this.chunksPurchased;

        // The chunk radius is reset before the seed is initialised.
        BlockManager.Instance.maxChunkRadius = 0; 
        BlockManager.Instance.InitializeRandomSeed(randomSeed);

        foreach (ItemSlot s in playerInventory) {
            if (s.itemCount > 0 && s.filledItemType != 0) {
                gm._playerInventory.AddItem(s.filledItemType, s.itemCount);
            }
        }
        
        Debug.Log("---- PUSHING TO GAME STATE. Previous " + lastSavedVersion);
        
        // When an older save lacks the element, this list stays null and is skipped. Names that
        // deserialize to None are dropped.
        if (purchasedResearch != null) {
            foreach (string s in purchasedResearch) {
                var t = Item.Deserialized(s);
                if(t != ItemType.None) {
                    gm.researchPurchased.Add(t);
                }
            }
        }

        if (completedResearch != null) {
            foreach (string s in completedResearch) {
                var t = Item.Deserialized(s);
                if (t != ItemType.None) {
                    gm.researchCompleted.AddItem(t, 1);
                }
            }
        }

        if(hiddenBuildings != null) {
            foreach (var h in hiddenBuildings) {
                var c = new Coord(h.x, h.z);
                BlockManager.Instance.hiddenBuildings[c] = h.type;
            }
        }

        gm.researchInventory.AddList(researchCountList);
        
        // These compatibility passes run after the explicit research lists and research inventory
        // are filled, so they can work from what was loaded.
        BackwardsCompatibility.InitCompletedResearchFromBuildings();
        BackwardsCompatibility.InitPurchasedResearchFromInventory();
        BackwardsCompatibility.InitCompletedResearchFromInventory();

        gm.isRestoredFromAutosave = isAutosave;
        if (baseFileName != null) {
            gm.currentFileName = baseFileName;
        }
        TimeManager.isManuallyPaused = isPaused;
        gm.mapCreateVersion = mapCreateVersion;
        gm.lastSavedVersion = lastSavedVersion;
        Debug.Log("Loading last saved version " + gm.lastSavedVersion);

        Menu.Instance.inventoryPanel.isStale = true;
        Crafting.InitializeForGame();

        if (tutorialManager == null) {
            tutorialManager = new TutorialManager();
        }
        gm.tutorialManager = tutorialManager; 
        
        // Each saved revealed coord becomes an empty terrain container. Older saves without coords
        // build containers from the column heightmap.
        if (revealedCoords != null &&
            revealedCoords.Count > 0) {
            for (var i = 0; i < revealedCoords.Count; i++) {
                var c = revealedCoords[i];
                TerrainManager.Instance.Create(new Coord(c.x, c.z), false);
            }
        } else {
            BackwardsCompatibility.InitTerrainContainersFromHeightmap(terrainColumns);
        }

        // Reset before generation data is pushed. TerrainGenData.PushToGameState overwrites it
        // with the saved index, or with -1 if a terrain function string is restored.
        BlockManager.Instance.primaryBiomeIndex = -1;
        
        if (terrainGenData != null) {
            terrainGenData.PushToGameState();
            gm.allowTerrainPurchases = true;
        } else {
            InitDefaultTerrainGenData();
        }

        // Columns look up their container or terrain column, so this runs only after the
        // containers exist.
        for (var i = 0; i < terrainColumns.Count; i++) {
            terrainColumns[i].RestoreTerrain();
        }

        if (gm.allowTerrainPurchases) {
            TerrainManager.Instance.CreateRevealTriggersForMissingTerrain();
        }

        // Each container's columns are copied into its heightmap before the global terrain
        // modification is applied.
        foreach(var pair in TerrainManager.Instance.terrainDictionary) {
            pair.Value.ApplyColumnsToHeightmap();
        }
        TerrainManager.ApplyTerrainModification();

        // The first pass places every block. The second restores block objects only after the
        // whole grid is filled.
        for (var i = 0; i < blocks.Count; i++) {
            blocks[i].RestoreBlock();
        }

        for (var i = 0; i < blocks.Count; i++) {
            blocks[i].RestoreBlockObjects();
        }
        
        // Mesh metadata, chute scanning and power networks are computed once, after all blocks are
        // in place.
        BlockManager.Instance.CalculateAllMetadataAndMeshes();
        BlockManager.Instance.ScanAllChutes();
        PowerNetworkManager.RecalcAllPowerNetworks();

        // Linked positions for every building are computed before any building is post-processed
        // or finalized.
        foreach (var t in BuildingManager.Instance.buildings.dictionary) {
            foreach (var b in t.Value) {
                b.CalcAllLinkedPositions();
            }
        }

        // Each building is passed through backward compatibility, then finalized, then has its
        // neighbor metadata computed.
        foreach (var t in BuildingManager.Instance.buildings.dictionary) {
            foreach (var b in t.Value) {
                BackwardsCompatibility.PostProcessBuilding(b);
                b.FinalizeLoad();
                
                b.CalcNeighborMetadata();
            }
        }
        
        for (var i = 0; i < agents.Count; i++) {
            agents[i].CreateAgent();
        }

        for (var i = 0; i < agents.Count; i++) {
            agents[i].LoadBehavior();
        }
        
        // The loading flag is cleared before the index is calculated.
        TargetManager.Instance.isLoading = false;
        TargetManager.Instance.CalcIndex();
        
        // The restored camera state is also saved as the temporary camera state.
        CameraManager.Instance.RestoreCameraState(this);
        CameraManager.Instance.SaveTempCameraState();

        gm.isRestoredFromAutosave = isAutosave;

        if (hotbarConfigurations == null ||
            hotbarConfigurations.Count == 0) {
            gm.InitDefaultActionHotbar();
        } else {

            // Each saved config becomes a HotbarConfigRecord that is appended to the game
            // manager's list.
            for (var i = 0; i < hotbarConfigurations.Count; i++) {
                var r = new HotbarConfigRecord();
                r.LoadFromData(hotbarConfigurations[i]);
                gm.hotbarConfigRecords.Add(r);
            }

            // Index 0 in the fallback is valid because the loop above added at least one record.
            if (currentHotbarIndex >= 0 &&
                currentHotbarIndex < gm.hotbarConfigRecords.Count) {
                Menu.Instance.hotbarPanel.LoadConfigRecord(gm.hotbarConfigRecords[currentHotbarIndex]);
            } else {
                Menu.Instance.hotbarPanel.LoadConfigRecord(gm.hotbarConfigRecords[0]);
            }

            if (hotbarState) {
                Menu.Instance.hotbarPanel.Show();
            } else {
                Menu.Instance.hotbarPanel.Hide();
            }
        }

        if (inventoryHotbarItems == null ||
            inventoryHotbarItems.Count == 0) {
            gm.InitDefaultInventoryHotbar();
        } else {
            gm.inventoryHotbarItems.Clear();
            foreach (var itemType in inventoryHotbarItems) {
                gm.inventoryHotbarItems.Add(itemType);
            }
        }

        // Item slot fixes depend on the version that last wrote the save.
        BackwardsCompatibility.UpdateFixedItemSlots(lastSavedVersion);

        // The game manager is notified last, once every object and UI state is restored.
        gm.OnGameObjectsLoaded();
    }

    #endregion
    
    #region Serialization / Deserialization

    /// <summary>
    /// Any exception during parsing is swallowed and only logged as a warning. Callers get null in
    /// that case and must check for it.
    /// </summary>
    public static GameSaveFileXml LoadFromXMLString(string xmlString) {
        try {
            XmlSerializer serializer = new XmlSerializer(typeof(GameSaveFileXml));
            TextReader reader = new StringReader(xmlString);
            return serializer.Deserialize(reader) as GameSaveFileXml;
        } catch {
            Debug.LogWarning("failed to read from xml text");
            return null;
        }
    }
    
    /// <summary>
    /// Produces the same XML layout that Load and LoadFromXMLString read back.
    /// </summary>
    public string GetXMLString() {
        var serializer = new XmlSerializer(typeof(GameSaveFileXml));
        var textWriter = new StringWriter();

        serializer.Serialize(textWriter, this);

        return textWriter.ToString();
    }

    public static string Extension() {
        return ".xml";
    }

    /// <summary>
    /// Returns NoSaveFileFound when the file is missing. It returns Error when deserializing or
    /// restoring throws, and stores the exception text in loadErrorMessage. The file is closed in
    /// finally whether or not deserializing succeeds. If the cast yields null, the call to
    /// PushToGameState throws and is reported as Error too.
    /// </summary>
    public static LoadResult Load(string fileName) {
        var path = FileManager.FullPathForSaveFile(fileName, FileSource.LegacyTowerFolder);
        if(!File.Exists(path)) {
            Debug.Log("No save file found:" + path + " filename:" + fileName);
            return LoadResult.NoSaveFileFound; 
        }
        var bf = new XmlSerializer(typeof(GameSaveFileXml));
        FileStream file = File.Open(path, FileMode.Open);
        GameSaveFileXml download = null;
        try {
            download = bf.Deserialize(file) as GameSaveFileXml; 
        }
        catch (Exception e) {
            Debug.LogError("UNABLE TO DESERIALIZE! " + e.ToString());
            GameManager.Instance.loadErrorMessage = e.ToString();
            return LoadResult.Error;
        }
        finally {
            file.Close();
        }
        try {
            download.PushToGameState();
        }
        catch (Exception e) {
            Debug.LogError("UNABLE TO RESTORE GAME STATE! " + e.ToString());
            GameManager.Instance.loadErrorMessage = e.ToString();
            return LoadResult.Error;
        }
        return LoadResult.OK;
    }
    
    #endregion
    
}

#endregion

/// <summary>
/// Because it implements IXmlSerializable, XmlSerializer calls ReadXml and WriteXml. The element is
/// stored as the text "x,y,z", and the attribute markings on the fields do not shape the output.
/// </summary>
public class PositionData : IXmlSerializable {
    [XmlAttribute("x")]
    public int x;
    [XmlAttribute("y")]
    public int y;
    [XmlAttribute("z")]
    public int z;

    public PositionData() { }

    public PositionData(GridPos p) {
        this.x = p.x;
        this.y = p.y;
        this.z = p.z;
    }

    /// <summary>
    /// The invariant culture keeps the decimal point as '.', so it cannot clash with the ','
    /// separator.
    /// </summary>
    public static string Write(Vector3 v) {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", v.x, v.y, v.z);
    }

    public static string Write(GridPos p) {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", p.x, p.y, p.z);
    }

    /// <summary>
    /// Any string that does not split into exactly three parts gives Vector3.zero.
    /// </summary>
    public static Vector3 ReadVector(string serializedString) {
        var values = serializedString.Split(',');
        if (values.Length == 3) {
            return new Vector3(GameUtility.ParsedFloat(values[0]), GameUtility.ParsedFloat(values[1]), GameUtility.ParsedFloat(values[2]));
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Tries an integer parse first. If that fails, it parses a float and rounds it, so "7" gives 7
    /// and "2.6" gives 3.
    /// </summary>
    public static int ReadRoundedInt(string s) {
        int i;
        if (GameUtility.TryParse(s, out i)) {
            return i;
        } else {
            return Mathf.RoundToInt(GameUtility.ParsedFloat(s));
        }
    }

    /// <summary>
    /// A null string gives GridPos.Zero and false without logging. A string without exactly three
    /// parts also gives Zero and false, but logs an error.
    /// </summary>
    public static bool ReadPosition(string serializedString, out GridPos pos) {
        if(serializedString == null) {
            pos = GridPos.Zero;
            return false;
        }
        var values = serializedString.Split(',');
        if (values.Length == 3) {
            pos = new GridPos(ReadRoundedInt(values[0]), ReadRoundedInt(values[1]), ReadRoundedInt(values[2]));
            return true;
        }
        pos = GridPos.Zero;
        Debug.LogError("Unable to parse position " + serializedString);
        return false;
    }

    public GridPos GetGridPos() {
        return new GridPos(x, y, z);
    }

    public System.Xml.Schema.XmlSchema GetSchema() {
        return null;
    }

    /// <summary>
    /// If the text does not hold exactly three values, x, y and z keep their current values.
    /// </summary>
    public void ReadXml(XmlReader reader) {
        string s = reader.ReadString();
        string[] values = s.Split(',');
        if (values.Length == 3) {
            x = ReadRoundedInt(values[0]);
            y = ReadRoundedInt(values[1]);
            z = ReadRoundedInt(values[2]);
        }
    }
    
    public void WriteXml(XmlWriter writer) {
        var s = string.Format("{0},{1},{2}", x, y, z);
        writer.WriteString(s);
    }
}


/// <summary>
/// Holds a world position and a rotation quaternion as seven floats.
/// </summary>
[Serializable]
public class TransformData {
    [XmlAttribute("pX")]
    public float pX;
    [XmlAttribute("pY")]
    public float pY;
    [XmlAttribute("pZ")]
    public float pZ;

    [XmlAttribute("rX")]
    public float rX;
    [XmlAttribute("rY")]
    public float rY;
    [XmlAttribute("rZ")]
    public float rZ;
    [XmlAttribute("rW")]
    public float rW ;

    public TransformData() {}

    /// <summary>
    /// Expects seven comma-separated values in the order written by ToString. A shorter string
    /// throws IndexOutOfRangeException.
    /// </summary>
    public TransformData(string s) {

        var values = s.Split(',');
        pX = GameUtility.ParsedFloat(values[0]);
        pY = GameUtility.ParsedFloat(values[1]);
        pZ = GameUtility.ParsedFloat(values[2]);
        rX = GameUtility.ParsedFloat(values[3]);
        rY = GameUtility.ParsedFloat(values[4]);
        rZ = GameUtility.ParsedFloat(values[5]);
        rW = GameUtility.ParsedFloat(values[6]);
    }

    public TransformData(Transform t) {
        pX = t.position.x;
        pY = t.position.y;
        pZ = t.position.z;
        rX = t.rotation.x;
        rY = t.rotation.y;
        rZ = t.rotation.z;
        rW = t.rotation.w;
    }

    /// <summary>
    /// Uses the invariant culture and the same field order that the string constructor reads, so
    /// the text round-trips.
    /// </summary>
    public override string ToString () {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6}",
            pX, pY, pZ, rX, rY, rZ, rW);
    }

    public Vector3 GetPosition() {
        return new Vector3(pX, pY, pZ);
    }
    
    /// <summary>
    /// The components are used as stored, with no normalisation.
    /// </summary>
    public Quaternion GetRotation() {
        return new Quaternion(rX, rY, rZ, rW);
    }
}

[Serializable]
public class ItemSourceData : PropertyList {
    [XmlAttribute("id")]
    public uint targetID;
    [XmlAttribute("item")]
    public ItemType item;
    [XmlArray("i")]
    [XmlArrayItem("s")]
    public List<ItemSlot> inventory;
    public ItemSourceData() { }
}


/// <summary>
/// Short attribute names keep each target record small in the XML.
/// </summary>
[Serializable]
public class TargetSavedData {
    [XmlAttribute("t")]
    public uint targetID;
    [XmlAttribute("s")]
    public bool isTargetingStructure;
    [XmlAttribute("n")]
    public string nodeString;
    [XmlAttribute("i")]
    public string itemType;
    [XmlAttribute("p")]
    public bool isSpecified;
}

[Serializable]
public class StructureData : PropertyList {
    [XmlAttribute("t")]
    public StructureType structureType;
    [XmlAttribute("f")]
    public int facingDir;
}

[Serializable]
public class WaterData : PropertyList {
    public float fill;
    public string activeFlag;
    public string sourceFlag;

    public WaterData() { }
    /// <summary>
    /// The flags are set to "y" only when true and stay null otherwise.
    /// </summary>
    public WaterData (WaterColumn w) {
        fill = w.fillAmount;
        if (w.isActive) {
            activeFlag = "y";
        }
        if (w.isSource) {
            sourceFlag = "y";
        }
    }
}

/// <summary>
/// Each field carries both an XML attribute name and a FullSerializer property name, so the same
/// short keys are used in XML and JSON.
/// </summary>
[Serializable]
public class ResourceGenData {

    [XmlAttribute("item")]
    [FullSerializer.fsProperty("item")]
    public ItemType itemType;

    [XmlAttribute("x")]
    [FullSerializer.fsProperty("x")]
    public float offsetX;

    [XmlAttribute("z")]
    [FullSerializer.fsProperty("z")]
    public float offsetZ;

    [XmlAttribute("t")]
    [FullSerializer.fsProperty("t")]
    public float threshold;

    [XmlAttribute("s")]
    [FullSerializer.fsProperty("s")]
    public float scale;

    [XmlAttribute("x2")]
    [FullSerializer.fsProperty("x2")]
    public float offsetX2;

    [XmlAttribute("z2")]
    [FullSerializer.fsProperty("z2")]
    public float offsetZ2;

    [XmlAttribute("t2")]
    [FullSerializer.fsProperty("t2")]
    public float secondaryThreshold;

    [XmlAttribute("s2")]
    [FullSerializer.fsProperty("s2")]
    public float secondaryScale;
    
    public ResourceGenData() { }
    
    /// <summary>
    /// Single-layer constructor. Every secondary offset, threshold and scale is set to 0.
    /// </summary>
    public ResourceGenData(ItemType itemType, Vector2 offset, float threshold, float scale) {
        this.itemType = itemType;
        this.offsetX = offset.x;
        this.offsetZ = offset.y;
        this.threshold = threshold;
        this.scale = scale;
        this.offsetX2 = 0;
        this.offsetZ2 = 0;
        this.secondaryThreshold = 0;
        this.secondaryScale = 0;
    }

    public ResourceGenData (ItemType itemType, Vector2 offset, float threshold, float scale, Vector2 secondaryOffset, float secondaryThreshold, float secondaryScale) {
        this.itemType = itemType;
        this.offsetX = offset.x;
        this.offsetZ = offset.y;
        this.threshold = threshold;
        this.scale = scale;
        this.offsetX2 = secondaryOffset.x;
        this.offsetZ2 = secondaryOffset.y;
        this.secondaryThreshold = secondaryThreshold;
        this.secondaryScale = secondaryScale;
    }
}

[Serializable]
public class TerrainGenFunctionData : PropertyList {
}

[Serializable]
public class HotbarConfigData : PropertyList {
    [XmlAttribute("slot")]
    public int assignedSlot;
}

public class InventoryData {
    public InventoryData(Inventory i) {
    }

    public InventoryData() { }
}

[Serializable]
public class RequirementData : PropertyList {
}

/// <summary>
/// Captures and restores BlockManager's resource offsets, biomes and primary biome.
/// </summary>
[Serializable]
public class TerrainGenData {
    public List<ResourceGenData> resourceGenRecords;
    public string terrainGenFunctionString;
    public List<BiomeData> biomes;
    public BiomeData optionalPrimaryBiome;
    /// <summary>
    /// Restored to BlockManager unless a valid terrain function string overrides it with -1.
    /// </summary>
    public int primaryBiomeIndex = 0;

    public TerrainGenData() {
        resourceGenRecords = new List<ResourceGenData>();
        biomes = new List<BiomeData>();
    }
    
    /// <summary>
    /// Appends to the lists created by the constructor without clearing them first. The optional
    /// primary biome is set to null when BlockManager has none.
    /// </summary>
    public void StoreCurrentGameState() {
        var l = BlockManager.Instance;

        // build resource offset list for saveable data structure
        foreach(KeyValuePair<ItemType,ResourceGenData> pair in l.randomItemOffsets) {
            resourceGenRecords.Add(pair.Value);
        }
        primaryBiomeIndex = l.primaryBiomeIndex;

        foreach (var b in l.randomlyAvailableBiomes) {
            var rec = BiomeData.LoadFromBiome(b);
            biomes.Add(rec);
        }
        
        if(l.optionalPrimaryBiome != null) {
            optionalPrimaryBiome = BiomeData.LoadFromBiome(l.optionalPrimaryBiome);
        } else {
            optionalPrimaryBiome = null;
        }
    }

    
    /// <summary>
    /// Resource offsets are merged into BlockManager by item type, so a saved record overwrites an
    /// existing entry for the same item. Available biomes and the optional primary biome are
    /// cleared and rebuilt.
    /// </summary>
    public void PushToGameState () {
        var l = BlockManager.Instance;
        
        foreach (var r in resourceGenRecords) {
            l.randomItemOffsets[r.itemType] = r;
        }

        l.randomlyAvailableBiomes.Clear();
        l.optionalPrimaryBiome = null;

        l.primaryBiomeIndex = primaryBiomeIndex;

        FullSerializer.fsSerializer s = new FullSerializer.fsSerializer();

        if (biomes != null) {
            foreach (var b in biomes) {
                Biome newBiome;
                // The literal string "null" counts as absent, just like a null reference. Such
                // biomes are rebuilt from their older stored fields instead of from JSON.
                if (b.dataString != null && b.dataString != "null") {
                    FullSerializer.fsData assetsData = FullSerializer.fsJsonParser.Parse(b.dataString);
                    object biomeStackObject = null;
                    s.TryDeserialize(assetsData, typeof(TerrainGenFunctionStack), ref biomeStackObject);
                    newBiome = new Biome((TerrainGenFunctionStack)biomeStackObject);
                } else {
                    // BACKWARDS COMPAT
                    newBiome = b.RestoredBiome();
                }
                // A biome without a function stack is logged and left out of the available biomes.
                // The others have their calculations cached before they are added.
                if (newBiome.genFunction == null) {
                    Debug.LogError("Got null function stack");
                } else {
                    newBiome.genFunction.CacheCalculations();
                    l.randomlyAvailableBiomes.Add(newBiome);
                }
            }
        }
        
        if (optionalPrimaryBiome != null) {
            // BACKWARDS COMPAT
            l.optionalPrimaryBiome = optionalPrimaryBiome.RestoredBiome();
        }

        // If the JSON deserializes successfully, it replaces any optional primary biome restored
        // above. It also sets the primary index to -1. A failed parse leaves both as they were.
        if (terrainGenFunctionString != null &&
            terrainGenFunctionString != "null") {
            FullSerializer.fsData assetsData = FullSerializer.fsJsonParser.Parse(terrainGenFunctionString);
            object biomeStackObject = null;
            if (s.TryDeserialize(assetsData, typeof(TerrainGenFunctionStack), ref biomeStackObject).Succeeded) {
                var func = (TerrainGenFunctionStack)biomeStackObject;
                func.CacheCalculations();
                var newBiome = new Biome(func);
                l.optionalPrimaryBiome = newBiome;
                // Override loaded biome index
                l.primaryBiomeIndex = -1;
            }
        }
    }
}
