/*
 * Captures the running game into a serializable snapshot and restores a game from one, using
 * FullSerializer with a set of compact converters. To save, GameStateAsString creates an instance,
 * StoreCurrentGameState copies manager state into its public fields, and the shared static
 * serializer writes it as compressed JSON. To load, TryProcessFileContents parses the text,
 * deserializes it through the same serializer, and PushToGameState writes the fields back in a
 * fixed order: settings and research, then terrain, blocks, buildings, networks, agents, and
 * finally camera and hotbars. The nested converters give the format its short keys and packed
 * arrays. BlockDataPreProcessor renames long block keys to the short ones before they are read.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using CityBoard.Serialization;
using UnityEngine;

#pragma warning disable 0618

[Serializable]
public class GameSaveFileJson : GameSaveFile
{
    /// <summary>
    /// Holds only coordinates of chunks that are not temporary, while terrainChunks holds every
    /// chunk; on load, a chunk whose coordinate is missing here is recreated as temporary.
    /// </summary>
    public List<CoordData> revealedCoords;
    public List<TerrainChunkData> terrainChunks;
    public List<BlockData> blocks;
    public List<AgentData> agents;
    /// <summary>
    /// Each entry is the serialized item name for a count of 1, or "name,count" for counts above 1;
    /// items with a count of 0 or below are not written.
    /// </summary>
    public List<string> completedResearch;
	/// <summary>
	/// Stays null when there are no hidden buildings, and PushToGameState checks for null before
	/// reading it.
	/// </summary>
	public List<HiddenBuildingData> hiddenBuildings;
	public List<ItemCount> playerInventory;
	public List<ItemCount> researchCountList;
	public ItemType activeResearch;
	public TerrainGenData terrainGenData;
    public int maxChunkRadius;
    /// <summary>
    /// A stored 0 makes PushToGameState fall back to Data.DefaultChunkSize.
    /// </summary>
    public int chunkSize;
    public int chunksPurchased;
	public bool creativeMode;
    public bool infiniteMarkets;
	public int randomSeed;
	public int teleportations;
	public float mapCreateVersion;
	public float lastSavedVersion;
    public TutorialManager tutorialManager;
	public bool isAutosave;
	public string baseFileName;
	public bool hotbarState;
	/// <summary>
	/// Index into the hotbar config record list at save time; it is -1 when the active record is
	/// not in that list, and load then uses the first record.
	/// </summary>
	public int currentHotbarIndex;
	public List<HotbarConfigData> hotbarConfigurations;
	public List<ItemType> inventoryHotbarItems;
	public List<ItemType> pausedConsumptionItems;
    public StartState startState;

    /// <summary>
    /// Built once by ConfigureProcessor and shared by saving and loading, so the converters and the
    /// processor are registered a single time per run.
    /// </summary>
    private static fsSerializer _serializer;

    /// <summary>
    /// Both entry points that use _serializer call this first; every call after the first returns
    /// at once.
    /// </summary>
    private static void ConfigureProcessor()
    {
        if (_serializer != null)
        {
            return;
        }

        _serializer = new fsSerializer();
        _serializer.AddConverter(new CustomBlockDataConverter());
        _serializer.AddConverter(new ItemSourceConverter());
        _serializer.AddConverter(new ItemCountConverter());
        _serializer.AddConverter(new AgentDataConverter());
        _serializer.AddConverter(new StructureDataConverter());
        // The processor rewrites BlockData key names before CustomBlockDataConverter reads them.
        _serializer.AddProcessor(new BlockDataPreProcessor());
        _serializer.AddConverter(new ItemSlotConverter());
    }

    /// <summary>
    /// Returns null after showing an error dialog with a button that opens the log folder if
    /// serialization fails, and otherwise returns compressed JSON of a fresh snapshot; the autosave
    /// flag is set after StoreCurrentGameState so that it is written into the file.
    /// </summary>
    public static string GameStateAsString(bool isAutosave)
    {
        ConfigureProcessor();
        GameSaveFileJson json = new GameSaveFileJson();
		json.StoreCurrentGameState();
		json.isAutosave = isAutosave;
        fsData serializedData;

        var result = _serializer.TrySerialize(typeof(GameSaveFileJson), json, out serializedData);
        if (result.Failed)
        {
			Menu.Instance.modalMessagePanel.ShowMessage( "There was an error saving the game. Please send the output_log.txt to support@studio.example",
				new ButtonFunction( "Show Log Folder", MenuFunction.ShowOutputLogLocation ) );

            return null;
        }
		return fsJsonPrinter.CompressedJson( serializedData );
    }

	/// <summary>
	/// Copies live state from the managers into this object's fields, building each list from
	/// scratch on every call.
	/// </summary>
	public void StoreCurrentGameState(){
		playerInventory = gm._playerInventory.ItemCountList();
		researchCountList = gm.researchInventory.ItemCountList();
		completedResearch = new List<string>();
        // A research item with count 3 is written as its serialized name followed by ",3", and
        // count 1 as the bare name.
        foreach (var item in gm.researchCompleted.items)
        {
            if (item.Value == 1)
            {
                completedResearch.Add(Item.Serialized(item.Key));
            }
            else if (item.Value > 1)
            {
                completedResearch.Add(Item.Serialized(item.Key) + "," + item.Value);
            }
        }

        // Camera fields are filled in by the camera manager, which receives this object, rather
        // than being assigned here.
        CameraManager.Instance.SaveCameraState(this);

		blocks = new List<BlockData>();
		terrainChunks = new List<TerrainChunkData>();
        startState = gm.startState;
		maxChunkRadius = bm.maxChunkRadius;
		chunkSize = TerrainManager.terrainSize;
		chunksPurchased = TerrainManager.Instance.chunksPurchased;
		creativeMode = gm.creativeMode;
        infiniteMarkets = gm.infiniteMarkets;
		randomSeed = bm.randomSeed;
		isPaused = TimeManager.isManuallyPaused;
        tutorialManager = gm.tutorialManager;
        revealedCoords = new List<CoordData>();
		// Two passes over the same dictionary: this one records only permanent chunks, and the
		// later one saves every chunk.
		foreach (KeyValuePair<Coord, TerrainContainer> terrain in TerrainManager.Instance.terrainDictionary)
		{
			if (!terrain.Value.isTemporary)
			{
				revealedCoords.Add(new CoordData(terrain.Key));
			}
		}
		terrainGenData = new TerrainGenData();
		terrainGenData.StoreCurrentGameState();
		mapCreateVersion = gm.mapCreateVersion;
		lastSavedVersion = ChangeNotes.GameVersionFloat;
		baseFileName = gm.currentFileName;
		foreach (KeyValuePair<Coord, TerrainContainer> terrain in TerrainManager.Instance.terrainDictionary)
        {
			terrainChunks.Add( new TerrainChunkData( terrain.Value ) );
        }
		if (bm.hiddenBuildings.Count > 0) {
			hiddenBuildings = new List<HiddenBuildingData> ();
            foreach (KeyValuePair<Coord, BuildingType> item in bm.hiddenBuildings) {
                HiddenBuildingData hidden = new HiddenBuildingData();
                hidden.type = item.Value;
                hidden.x = item.Key.x;
                hidden.z = item.Key.z;
                hiddenBuildings.Add(hidden);
            }
		}
		// Child blocks and blocks without a serializable game entity are left out of the save.
		foreach (KeyValuePair<GridPos, Block> entry in bm.blocks) {
			var block = entry.Value;
			if (!block.isChildBlock && block.HasSerializableGameEntity()) {
				blocks.Add( new BlockData( block ) );
			}
		}
		agents = new List<AgentData>();
		// Agents from four sources go into one list; pooled physical movers and mana pipe items
		// count only while their game object is active in the hierarchy, so idle pool entries are
		// not saved.
		foreach (ItemAgent moverAgent in AgentManager.Instance.agents) {
			agents.Add( moverAgent.GetData ());
		}
		foreach (PhysicalItemMover mover in AgentManager.Instance.physicalMoverPool) {
			if (mover.gameObject.activeInHierarchy) {
				agents.Add( mover.GetData() );
			}
		}
		foreach (ManaPipeItem manapipeItem in AgentManager.Instance.manaPipeItemPool) {
			if (manapipeItem.gameObject.activeInHierarchy) {
				agents.Add(manapipeItem.GetData());
			}
		}
		foreach (RailCart cart in AgentManager.Instance.railCarts) {
			agents.Add( cart.GetData() );
		}
		hotbarState = Menu.Instance.hotbarPanel.IsVisible();
		// IndexOf gives -1 when the active record is not found in the list.
		currentHotbarIndex = gm.hotbarConfigRecords.IndexOf(Menu.Instance.hotbarPanel.activeConfigRecord);
		hotbarConfigurations = new List<HotbarConfigData>();
		for (int i = 0 ; i < gm.hotbarConfigRecords.Count ; i++) {
			hotbarConfigurations.Add(gm.hotbarConfigRecords[i].GetData());
		}
		inventoryHotbarItems = new List<ItemType>();
		// The items go into a new list, so later Add or Clear calls on gm.inventoryHotbarItems do
		// not change the saved list.
		inventoryHotbarItems.AddRange(gm.inventoryHotbarItems);
		pausedConsumptionItems = new List<ItemType>();
        foreach (var item in GameManager.Instance.pausedItemList)
        {
            pausedConsumptionItems.Add(item);
        }
	}

    /// <summary>
    /// Order matters because later steps read state set by earlier ones: terrain before blocks, all
    /// blocks before building links, and networks before agents. Player inventory, research, hotbar
    /// records and paused items are added to what the game already holds rather than replacing it;
    /// only the inventory hotbar is cleared first.
    /// </summary>
    public void PushToGameState()
	{
		// Both loading flags are set before any state is pushed; the TargetManager flag is cleared
		// near the end before CalcIndex, while GameManager.isLoading is not cleared in this
		// method.
		GameManager.isLoading = true;
		TargetManager.Instance.isLoading = true;

		gm.creativeMode = creativeMode;
        gm.infiniteMarkets = infiniteMarkets;
        gm.startState = startState;

		// A save with chunkSize 0 loads with Data.DefaultChunkSize; any other value is used as
		// stored.
		if (chunkSize == 0)
		{
			TerrainManager.terrainSize = Data.DefaultChunkSize;
		}
		else
		{
			TerrainManager.terrainSize = chunkSize;
		}

        TerrainManager.Instance.chunksPurchased = chunksPurchased;

		bm.InitializeRandomSeed( randomSeed );

		// Items are added on top of whatever the player inventory already holds.
		foreach (var item in playerInventory)
		{
			gm._playerInventory.AddItemCount(item);
		}

        Debug.Log("---- PUSHING TO GAME STATE. Previous " + this.lastSavedVersion);

		if (completedResearch != null)
		{
			// Reverses the encoding from StoreCurrentGameState: "name,3" adds 3 and a bare name
			// adds 1. An entry with more than one comma is skipped without a log. An unknown name
			// or a count that is not a number is only logged. A bare unknown name is dropped.
			foreach (var item in completedResearch)
			{
				if (item.Contains(","))
				{
					var split = item.Split(',');
					
					if (split.Length == 2)
					{
						var type = Item.Deserialized(split[0]);
						int amount;

						if (type != ItemType.None && int.TryParse(split[1], out amount))
						{
							gm.researchCompleted.AddItem(type, amount);
						}
						else 
						{
							Debug.Log("Unable to parse item " + split[0] + " " + split[1]);
						}
					}
				}
				else
				{
					var type = Item.Deserialized(item);

					if (type != ItemType.None)
					{
						gm.researchCompleted.AddItem(type, 1);
					}
				}
			}
		}

        // Compatibility post-processing and the belt speed calculation run once completed research
        // is restored.
        BackwardsCompatibility.PostProcessCompletedResearch();
		AutoMover.CalcBeltSpeed();

		if (hiddenBuildings != null) {
			foreach (var item in hiddenBuildings) {
                Coord key = new Coord(item.x, item.z);
                // Assigning through the indexer overwrites any existing entry for the same
                // coordinate instead of throwing on duplicates.
                bm.hiddenBuildings[key] = item.type;
			}
		}
		gm.researchInventory.AddList( researchCountList );

		// These three compatibility steps run after the research inventory and hidden buildings
		// are in place.
		BackwardsCompatibility.InitCompletedResearchFromBuildings();
		BackwardsCompatibility.InitPurchasedResearchFromInventory();
		BackwardsCompatibility.InitCompletedResearchFromInventory();

		gm.isRestoredFromAutosave = isAutosave;
		// A null baseFileName leaves the current file name null.
		gm.currentFileName = null;
		if (baseFileName != null)
		{
			gm.currentFileName = baseFileName;
		}
		TimeManager.isManuallyPaused = isPaused;
		gm.mapCreateVersion = mapCreateVersion;
		gm.lastSavedVersion = lastSavedVersion;
        Debug.Log("Loading last saved version " + gm.lastSavedVersion);

		Menu.Instance.inventoryPanel.isStale = true;

		Crafting.InitializeForGame();

		// When the save has no tutorial manager, a new one is created and assigned.
		if (tutorialManager == null)
		{
	        tutorialManager = new TutorialManager();
		}
		gm.tutorialManager = tutorialManager;

		bm.maxChunkRadius = maxChunkRadius;

		// Without terrain generation data, defaults are initialized and allowTerrainPurchases is
		// not set by this method.
		if (terrainGenData != null) 
		{
			terrainGenData.PushToGameState();
			gm.allowTerrainPurchases = true;
		}
		else
		{
			InitDefaultTerrainGenData();
		}
		// List.Contains is linear, so each chunk check below scans the whole revealed list.
		List<Coord> revealed = new List<Coord>();
		foreach (var coordData in revealedCoords)
		{
			revealed.Add( new Coord( coordData.x, coordData.z ) );
		}

		// Each chunk is created, as temporary if its coordinate was not revealed, before its saved
		// terrain is restored into it.
		for (var i = 0; i < terrainChunks.Count; i++)
        {
			var data = terrainChunks[i];
			var coord = data.GetRestoredCoord();
			var isTemporary = !revealed.Contains( coord );
			TerrainManager.Instance.Create(coord, isTemporary);
			data.RestoreTerrain();
		}

        // Reveal triggers are made only when purchases are allowed, which loading terrain
        // generation data turns on.
        if (gm.allowTerrainPurchases)
        {
            TerrainManager.Instance.CreateRevealTriggersForMissingTerrain();
        }

        TerrainManager.ApplyTerrainModification();

		// Every RestoreBlock call finishes before the first RestoreBlockObjects call, so no object
		// restore runs against a partly restored set of blocks.
		for (int i = 0; i < blocks.Count; i++) {
			blocks[i].RestoreBlock();
		}
		for (int i = 0; i < blocks.Count; i++) {
			blocks[i].RestoreBlockObjects();
		}
		// Metadata, meshes and chutes are computed once, after all blocks exist, rather than per
		// block.
		bm.CalculateAllMetadataAndMeshes();

        bm.ScanAllChutes();

        // Linked positions are calculated for every building first, because
        // CalcAllHouseMarketLinks runs next over the complete set.
        foreach (var key in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var building in key.Value)
            {
                building.CalcAllLinkedPositions();
            }
        }

        BuildingManager.CalcAllHouseMarketLinks(false);

        // Per-building compatibility processing, finalizing and neighbour metadata run only after
        // links are known.
        foreach (var key in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (var building in key.Value)
            {
                BackwardsCompatibility.PostProcessBuilding(building);
				building.FinalizeLoad();
                building.CalcNeighborMetadata();
            }
        }


		bm.ScanAllOverlayConnectors();
		bm.ProcessNavUpdateQueue();

		// Power networks are recalculated after overlay connectors and navigation updates are
		// processed, and before agents are created.
		PowerNetworkManager.RecalcAllPowerNetworks();

		// Every agent is created before any behavior is loaded, so behaviors load only once the
		// full set of agents exists.
		for (int i = 0 ; i < agents.Count ; i++) {
			agents[i].CreateAgent();
		}

		for (int i = 0 ; i < agents.Count ; i++) {
			agents[i].LoadBehavior();
		}

		// The target index is calculated once, with all agents present.
		TargetManager.Instance.isLoading = false;
		TargetManager.Instance.CalcIndex();

		CameraManager.Instance.RestoreCameraState(this);
		// The restored camera state is also stored as the temporary camera state.
		CameraManager.Instance.SaveTempCameraState();

        gm.isRestoredFromAutosave = isAutosave;
		// Missing or empty hotbar data gives the default action hotbar; otherwise the saved
		// records are appended to gm.hotbarConfigRecords.
		if (hotbarConfigurations == null || hotbarConfigurations.Count == 0) {
			gm.InitDefaultActionHotbar();
		} else {
			for (int i = 0 ; i < hotbarConfigurations.Count ; i++) {
				HotbarConfigRecord newRecord = new HotbarConfigRecord();
				newRecord.LoadFromData(hotbarConfigurations[i]);
				gm.hotbarConfigRecords.Add(newRecord);
			}
			// An index of -1, which comes from a record not found at save time, or any index past
			// the end selects record 0.
			if (currentHotbarIndex >= 0 && currentHotbarIndex < gm.hotbarConfigRecords.Count) {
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
		// The inventory hotbar is cleared and replaced, unlike the action hotbar records, which
		// are appended.
		if (inventoryHotbarItems == null || inventoryHotbarItems.Count == 0) {
			gm.InitDefaultInventoryHotbar();
		} else {
			gm.inventoryHotbarItems.Clear();
			foreach (var item in inventoryHotbarItems) {
				gm.inventoryHotbarItems.Add(item);
			}
		}
        if (pausedConsumptionItems != null)
        {
            foreach (var item in pausedConsumptionItems)
            {
                gm.pausedItemList.Add(item);
            }
        }

		// Fixed item slot compatibility is keyed on the version the file was last saved with.
		BackwardsCompatibility.UpdateFixedItemSlots( lastSavedVersion );

		gm.OnGameObjectsLoaded();
    }
	/// <summary>
	/// File extension for save files, including the leading dot.
	/// </summary>
	public static string Extension()
	{
		return ".sav";
	}

	/// <summary>
	/// Parses the text, deserializes it with the shared serializer, and pushes the result into the
	/// game.
	/// </summary>
	public static LoadResult TryProcessFileContents( string fileContents) {
		ConfigureProcessor();
		fsData fsData = fsJsonParser.Parse(fileContents);

		object deserializedSave = null;
		// A failed TryDeserialize throws before anything is pushed; otherwise the method reports
		// OK once PushToGameState returns.
		_serializer.TryDeserialize(fsData, typeof(GameSaveFileJson), ref deserializedSave).AssertSuccess();

		GameSaveFileJson fileData = (GameSaveFileJson) deserializedSave;
		fileData.PushToGameState();

		return LoadResult.OK;
	}

    /// <summary>
    /// ItemCount is stored as a two-element array, [item type as int, count], instead of an object
    /// with named fields.
    /// </summary>
    public class ItemCountConverter : fsDirectConverter
    {
        public override Type ModelType
        {
            get { return typeof(ItemCount); }
        }

        public override object CreateInstance(fsData data, Type storageType)
        {
            return new ItemCount();
        }

        public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            ItemCount contract = (ItemCount) instance;

            serialized = new fsData(new List<fsData>(2)
            {
				new fsData(((int)contract.itemType)),
                new fsData(contract.count)
            });

            return fsResult.Success;
        }

        public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            // Expects at least two elements in that order; the 64-bit values are cast back to the
            // enum and to int.
            List<fsData> datas = data.AsList;

            instance = new ItemCount((ItemType)datas[0].AsInt64, (int)datas[1].AsInt64);

            return fsResult.Success;
        }
    }

	/// <summary>
	/// Uses short keys: "t" for structure type, "f" for facing direction, and "p" for optional
	/// properties.
	/// </summary>
	public class StructureDataConverter : CustomConverter<StructureData> {
		public override object CreateInstance(fsData data, System.Type storageType) {
			return new StructureData();
		}

		protected override fsResult DoSerialize(StructureData model, Dictionary<string, fsData> serialized) {
			serialized["t"] = new fsData( (int)model.structureType );
			serialized["f"] = new fsData( model.facingDir );
			NullSafeSerialize<List<BehaviorProperty>>( serialized, "p", model.properties );
			return fsResult.Success;
		}

		protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref StructureData model) {
			var result = fsResult.Success;
			long structureType;
			DeserializeMember( data, null, "t", out structureType );
			model.structureType = (StructureType)structureType ;
			// "f" is read directly from the dictionary, so a structure without it throws instead
			// of returning a failed result.
			model.facingDir = (int)data["f"].AsInt64;
			NullSafeDeserialize<List<BehaviorProperty>>( data, "p", out model.properties );
			return result;
		}
	}

	/// <summary>
	/// Agents use short keys and pack their inventory into a flat array of four numbers per slot.
	/// </summary>
	public class AgentDataConverter : CustomConverter<AgentData> {
		public override object CreateInstance(fsData data, System.Type storageType) {
			return new AgentData();
		}

		protected override fsResult DoSerialize(AgentData model, Dictionary<string, fsData> serialized) {
			serialized["id"] = new fsData( model.targetID );
			serialized["t"] = new fsData( (int)model.agentType );
			NullSafeSerialize<List<BehaviorData>>( serialized, "b", model.behaviors );
			NullSafeSerialize<string>( serialized, "n", model.occupiedNodeString );
			serialized["rc"] = new fsData( model.recalcCooldown );
			serialized["ms"] = new fsData( model.moveState );
			serialized["d"] = new fsData( model.moveDir );
			NullSafeSerialize<List<BehaviorProperty>>( serialized, "p", model.properties );
            // Two slots give eight entries: designated type, filled type, count and raw capacity
            // for the first slot, then the same four for the second.
            var list = new List<fsData>( model.inventory.Count * 4);
			foreach (var item in model.inventory) {
				list.Add( new fsData( (int)item.designatedItemType ) );
				list.Add( new fsData( (int)item.filledItemType ) );
				list.Add( new fsData( item.itemCount ) );
                list.Add( new fsData( item.rawCapacity ) );
			}
			serialized["i"] = new fsData( list );
			return fsResult.Success;
		}

		protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref AgentData model) {
			var result = fsResult.Success;
			DeserializeMember( data, null, "id", out model.targetID );
			long itemType;
			DeserializeMember( data, null, "t", out itemType );
			model.agentType = (ItemType)itemType;
			NullSafeDeserialize<List<BehaviorData>>( data, "b", out model.behaviors );
			NullSafeDeserialize<string>( data, "n", out model.occupiedNodeString );

			// DoSerialize never writes "sn" or "an". When "sn" is present it is appended after a
			// slash; otherwise "an" appends "/alt". For example, "n" = "A" with "sn" = "B" gives
			// "A/B".
			string seafarerOccupiedNode;
			NullSafeDeserialize<string>( data, "sn", out seafarerOccupiedNode );
			string airliftOccupiedNode;
			NullSafeDeserialize<string>( data, "an", out airliftOccupiedNode );
			if (seafarerOccupiedNode != null) {
				model.occupiedNodeString += "/" + seafarerOccupiedNode;
			} else if (airliftOccupiedNode != null) {
				model.occupiedNodeString += "/alt";
			}
			DeserializeMember( data, null, "rc", out model.recalcCooldown );
			DeserializeMember( data, null, "ms", out model.moveState );
			DeserializeMember( data, null, "d", out model.moveDir );
			NullSafeDeserialize<List<BehaviorProperty>>( data, "p", out model.properties );

			var inventory = data["i"].AsList;
			// Integer division drops trailing entries, so nine values give two slots.
			int inventoryLength = inventory.Count / 4;

			var itemList = new List<ItemSlot>(inventoryLength);
			for (int i = 0 ; i < inventoryLength ; i++) {
				var dataIndex = i*4;
				ItemType desigType = (ItemType)inventory[dataIndex].AsInt64;
				ItemType fillType = (ItemType)inventory[dataIndex + 1].AsInt64;
				int count = (int)inventory[dataIndex + 2].AsInt64;
                int capacity = (int)inventory[dataIndex + 3].AsInt64;
                ItemSlot slot = new ItemSlot();
				// Every slot is rebuilt as an active worker transport slot, with itemCapacity
				// equal to the saved raw capacity.
				slot.baseSlotType = SlotType.WorkerTransport;
				slot.designatedItemType = desigType;
				slot.filledItemType = fillType;
				slot.itemCount = count;
                slot.itemCapacity = capacity;
                slot.rawCapacity = capacity;
				slot.active = true;
                // An empty slot has its filled type cleared even if one was saved.
                if (slot.itemCount == 0)
                    slot.filledItemType = ItemType.None;

                // Fishing boat slots are forced to fish and a dedicated slot type, whatever
                // designated type was saved.
                if (model.agentType == ItemType.FishingBoat) {
                    slot.designatedItemType = ItemType.Fish;
                    slot.baseSlotType = SlotType.WorkerTransportDedicated;
                }

				itemList.Add( slot );
			}

			model.inventory = itemList;
			return result;
		}
	}

	/// <summary>
	/// Item slots use short keys, and "a" is written only for an inactive slot.
	/// </summary>
	public class ItemSlotConverter : CustomConverter<ItemSlot> {
		public override object CreateInstance(fsData data, System.Type storageType) {
			return new ItemSlot();
		}

		protected override fsResult DoSerialize(ItemSlot model, Dictionary<string, fsData> serialized) {
			serialized["t"] = new fsData( (int)model.baseSlotType );
			serialized["d"] = new fsData( (int)model.designatedItemType );
			serialized["f"] = new fsData( (int)model.filledItemType );
			serialized["c"] = new fsData( model.itemCount );
            serialized["cap"] = new fsData( model.rawCapacity );
			if (!model.active) {
				serialized["a"] = new fsData( model.active );
			}
			return fsResult.Success;
		}

		protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ItemSlot model) {
			// All five keys, "t", "d", "f", "c" and "cap", must be present; a missing one is
			// logged and fails before the model is changed.
			if (!data.ContainsKey("t")) {
				Debug.Log("Missing t!!");
				return fsResult.Fail("no slot type");
			}
			if (!data.ContainsKey("d")) {
				Debug.Log("Missing d!!");
				return fsResult.Fail("no slot designated item");
			}
			if (!data.ContainsKey("f")) {
				Debug.Log("Missing f!!");
				return fsResult.Fail("no slot filled item");
			}
			if (!data.ContainsKey("c")) {
				Debug.Log("Missing c!!");
				return fsResult.Fail("no slot count");
			}
            
            if (!data.ContainsKey("cap")) {
				Debug.Log("Missing cap!!");
				return fsResult.Fail("no slot capacity");
			}

			var result = fsResult.Success;
			model.baseSlotType = (SlotType)data["t"].AsInt64;
			model.designatedItemType = (ItemType)data["d"].AsInt64;
			model.filledItemType = (ItemType)data["f"].AsInt64;
			model.itemCount = (int)data["c"].AsInt64;
			int cap = (int) data["cap"].AsInt64;
            model.itemCapacity = cap;
            model.rawCapacity = cap;
			model.active = true;
			// The presence of "a" alone marks the slot inactive; its stored value is never read.
			if (data.ContainsKey("a")) {
				model.active = false;
			}
			return result;
		}
	}

	/// <summary>
	/// Only the first inventory slot is saved, as [item, count, raw capacity], so the inventory
	/// must have at least one slot.
	/// </summary>
	public class ItemSourceConverter : CustomConverter<ItemSourceData> {
		public override object CreateInstance(fsData data, System.Type storageType) {
			return new ItemSourceData();
		}

		protected override fsResult DoSerialize(ItemSourceData model, Dictionary<string, fsData> serialized) {
			serialized["id"] = new fsData( model.targetID );
			var listData = new List<fsData>();
			listData.Add( new fsData( (int)model.item ) );
			listData.Add( new fsData( model.inventory[0].itemCount ) );
			listData.Add( new fsData( model.inventory[0].rawCapacity ) );
			var list = listData;
			serialized["i"] = new fsData( list );
			NullSafeSerialize<List<BehaviorProperty>>( serialized, "p", model.properties );
			return fsResult.Success;
		}

		protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ItemSourceData model) {
			var result = fsResult.Success;
			NullSafeDeserialize<uint>( data, "id", out model.targetID );
			NullSafeDeserialize<List<BehaviorProperty>>( data, "p", out model.properties );

			var items = data["i"].AsList;
			ItemType item = (ItemType)items[0].AsInt64;
			int itemCount = (int)items[1].AsInt64;
			int itemCapacity = (int)items[2].AsInt64;

			model.item = item;
			ItemSlot slot = new ItemSlot();
			slot.baseSlotType = SlotType.Resource;
			slot.designatedItemType = item;
			
			// With a count of 0 or less, itemCount and filledItemType are not set here.
			if (itemCount > 0) {
				slot.itemCount = itemCount;
				slot.filledItemType = item;
			}
			slot.rawCapacity = itemCapacity;
            slot.itemCapacity = itemCapacity;
			slot.active = true;

			model.inventory = new List<ItemSlot>{ slot };
			return result;
		}
	}

    /// <summary>
    /// Each block field is optional and stored under a short key, the same keys that
    /// BlockDataPreProcessor renames the long names to.
    /// </summary>
    public class CustomBlockDataConverter : CustomConverter<BlockData>
    {
        public override object CreateInstance(fsData data, Type storageType)
        {
            return new BlockData();
        }

        protected override fsResult DoSerialize(BlockData model, Dictionary<string, fsData> serialized)
        {
			NullSafeSerialize<string>( serialized, "pos", model.positionString );
			NullSafeSerialize<WaterData>( serialized, "w", model.water );
			NullSafeSerialize<StructureData>( serialized, "s", model.structure );
			NullSafeSerialize<StructureData>( serialized, "o", model.overlay );
			NullSafeSerialize<StructureData>( serialized, "p", model.pathStructure );
			NullSafeSerialize<BuildingData>( serialized, "b", model.building );
			NullSafeSerialize<ItemSourceData>( serialized, "i", model.itemSource );
			return fsResult.Success;
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref BlockData model)
        {
			// Results are accumulated with +=, and reading stops at the first failed field,
			// leaving the fields after it unset.
			fsResult result = fsResult.Success;
			if ((result += NullSafeDeserialize<string>( data, "pos", out model.positionString )).Failed)
				return result;
			if ((result += NullSafeDeserialize<WaterData>( data, "w", out model.water )).Failed)
				return result;
			if ((result += NullSafeDeserialize<StructureData>( data, "s", out model.structure )).Failed)
				return result;
			if ((result += NullSafeDeserialize<StructureData>( data, "o", out model.overlay )).Failed)
				return result;
			if ((result += NullSafeDeserialize<StructureData>( data, "p", out model.pathStructure )).Failed)
				return result;
			if ((result += NullSafeDeserialize<BuildingData>( data, "b", out model.building )).Failed)
				return result;
			if ((result += NullSafeDeserialize<ItemSourceData>( data, "i", out model.itemSource )).Failed) {
				return result;
			}
			return result;
        }


    }

	/// <summary>
	/// Runs before a BlockData is deserialized and maps the long field names to the short keys the
	/// converter reads, so files with either spelling load.
	/// </summary>
	public class BlockDataPreProcessor : fsObjectProcessor
    {
        public override bool CanProcess(Type type)
        {
            return type == typeof(BlockData);
        }
        
        public override void OnBeforeDeserialize(Type storageType, ref fsData data)
        {
            TrySwapKeys("positionString", "pos", ref data);
			TrySwapKeys("water", "w", ref data);
			TrySwapKeys("structure", "s", ref data);
			TrySwapKeys("overlay", "o", ref data);
			TrySwapKeys("pathStructure", "p", ref data);
			TrySwapKeys("building", "b", ref data);
			TrySwapKeys("itemSource", "i", ref data);
			
        }

		/// <summary>
		/// Moves the value only when the old key exists and the new one does not, so {"water": X}
		/// becomes {"w": X}. If both exist, the new key's value is kept and the old key stays in
		/// the dictionary.
		/// </summary>
		private void TrySwapKeys( string obsoleteKey, string newKey, ref fsData data )
		{
			Dictionary<string, fsData> dict = data.AsDictionary;
			
			if (dict.ContainsKey(obsoleteKey) && !dict.ContainsKey(newKey) )
			{
				fsData value = dict[obsoleteKey];
				dict.Remove(obsoleteKey);
				dict[newKey] = value;
			}			 
		}
    }
}
