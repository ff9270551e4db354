/*
 * Parses console-style debug command strings and applies them to the running game through the
 * game's singleton managers and the entities selected with the cursor. ExecuteCommand first
 * matches whole-string commands, then splits the string on spaces and sends two-part commands such
 * as "f 50" and three-part commands such as "a Gold 5" to static helpers. Item helpers act on each
 * selected BehaviorTarget, while currency item types change the player's resources instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugCommands : MonoBehaviour
{
    /// <summary>
    /// Shorthands for the BlockManager and CustomCursor singletons; each read goes back to
    /// Instance, so they follow whichever instance is current.
    /// </summary>
    public static BlockManager bm { get { return BlockManager.Instance; } }
    public static CustomCursor cursor { get { return CustomCursor.Instance; } }

    /// <summary>
    /// Debug switches for other code to read; nothing in this class assigns them.
    /// </summary>
    public static bool everythingUnlocked;
    public static bool worldEditorMode;
    public static bool loadImmediately;
    public static bool debugResourceGen;
    public static bool hideHighlightTiles;
    public static bool isTestingIcons;
    public static bool isRotatingTrailerCamera;
    public static bool isCapturingTrailer;
    public static bool isCapturingAutoTrailer;
    public static bool debugPaintWater;
    public static bool showAgentsInHierarchy;
    public static bool showConveyorsInHierarchy;
    public static bool debugFastWorkers;
    public static bool debugRemoveItemSources;
    public static bool debugHighlight;
    public static bool instantGrowth;
    public static bool quickHarvest;
    public static bool customGrass;
    public static bool noRes;
    public static bool hideRailPower;

    /// <summary>
    /// Runs one command string. Most whole-string checks are separate ifs, but the run from "r" to
    /// "grass" is one else-if chain; a few branches return early, and every other command falls
    /// through to the token stage at the end. Matching is exact and case-sensitive, e.g. "Admin"
    /// does nothing.
    /// </summary>
    public static void ExecuteCommand(string command)
    {
        // Null or empty input returns before any matching or splitting.
        if (command == null || command.Length == 0)
        {
            return;
        }

        if (command == "scan")
        {
             NavManager.Instance.ScanAll();
        }
        if (command == "center")
        {
            CameraManager.Instance.transform.position = Vector3.zero;
        }
        if (command == "camsave")
        {
            CameraManager.Instance.SaveTempCameraState();
        }
        if (command == "camload")
        {
            CameraManager.Instance.RestoreTempCameraState();
        }
        // Walks every structure list in the BuildingManager dictionary and re-orients the path
        // renders of each ManaPipe.
        if (command == "path")
        {
            foreach (var kv1 in BuildingManager.Instance.structures.dictionary)
            {
                foreach (Structure s1 in kv1.Value)
                {
                    if (s1 is ManaPipe)
                    {
                        (s1 as ManaPipe).OrientPathRenders();
                    }
                }
            }
        }
        if (command == "as")
        {
            FileManager.AutoSave();
        }
        // Puts the autosave timer three seconds short of autosaveIntervalSeconds.
        if (command == "astest")
        {
            TimeManager.timeSinceAutosave = TimeManager.autosaveIntervalSeconds - 3;
        }
        if (command == "apply")
        {
            Preferences.ApplyAll();
        }
        // Prints the counts of blocks, block columns, terrain columns and targets, one console
        // line each.
        if (command == "info")
        {
            Debug.Log(BlockManager.Instance.blocks.Count);
            Debug.Log(BlockManager.Instance.blockColumns.Count);
            Debug.Log(BlockManager.Instance.terrainColumns.Count);
            Debug.Log(TargetManager.Instance.targetDictionary.Count);
        }
        // Finishes growth of each selected ItemSource whose growProgress is still below 1; fully
        // grown ones are skipped.
        if (command == "grow")
        {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities)
            {
                if (entity is ItemSource)
                {
                    ItemSource i = (ItemSource)entity;
                    if (i.growProgress < 1)
                    {
                        i.CompleteGrowth();
                    }
                }
            }
        }
        // Completes research for the first assigned recipe, across the selected buildings in
        // order, whose result is a research item, then prunes obsolete research and returns, so
        // one command completes at most one research. With no such recipe it still prunes.
        if (command == "r")
        {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities)
            {
                if (entity is Building)
                {
                    Building target = ((Building)entity);
                    foreach (RecipeInstance ri in target.currentlyAssignedRecipes)
                    {
                        ItemType resourceType = Research.ResearchResultFromRecipe(ri.type);
                        if (Item.IsResearch(resourceType))
                        {
                            Research.DebugSetCompleted(resourceType);
                            GameManager.Instance.RemoveObsoleteResearch();
                            return;
                        }
                    }
                }
            }
            GameManager.Instance.RemoveObsoleteResearch();
        }
        else if (command == "export biome")
        {
            // Saves the biome at primaryBiomeIndex in randomlyAvailableBiomes and logs its index
            // and generator name.
            Biome biomeToSave = bm.randomlyAvailableBiomes[bm.primaryBiomeIndex];
            Debug.Log("Exporting stack " + bm.primaryBiomeIndex + ":" + biomeToSave.genFunction.displayName);
            BiomeSaveFile.Save(biomeToSave);
        }
        else if (command == "unlock")
        {

        }
        else if (command == "admin")
        {
            // Both admin commands refresh the hotbar, recompute the house maximum and mark the
            // inventory panel stale after switching creative mode.
            GameManager.Instance.creativeMode = true;
            Menu.ShowTimedMessage("Admin Mode On");
            Menu.Instance.hotbarPanel.RefreshAll();
            GameManager.Instance.CalcHouseMax();
            Menu.Instance.inventoryPanel.isStale = true;
        }
        else if (command == "admin off")
        {
            GameManager.Instance.creativeMode = false;
            Menu.ShowTimedMessage("Admin Mode Off");
            Menu.Instance.hotbarPanel.RefreshAll();
            GameManager.Instance.CalcHouseMax();
            Menu.Instance.inventoryPanel.isStale = true;
        }
        else if (command == "res")
        {
            // Completes the KnowledgeOmniPipeSpeed research and passes its current completed count
            // to OnCompletedResearch.
            ItemType licence = ItemType.KnowledgeOmniPipeSpeed;
            Research.SetCompleted((licence));
            GameManager.Instance.OnCompletedResearch((licence), GameManager.Instance.researchCompleted.Count(licence));
        }
        else if (command == "nores on")
        {
            Menu.ShowTimedMessage("Research Requirements Disabled");
            // Sets a GameManager flag; the static noRes field of this class is not touched.
            GameManager.Instance.ignoreResearchRequirements = true;
        }
        else if (command == "nores off")
        {
            Menu.ShowTimedMessage("Research Requirements Enabled");
            GameManager.Instance.ignoreResearchRequirements = false;
        }
        else if (command == "res all")
        {
            // Marks every research item type complete except infinite research, without calling
            // OnCompletedResearch as "res" does.
            foreach (ItemType type in Data.Instance.researchItemTypes)
            {

                if (!Item.IsInfiniteResearch(type))
                {
                    Research.SetCompleted(type);
                }
            }
        }
        else if (command == "grass")
        {
            // Toggles grass detail per terrain: a distance of 0 becomes 250 and anything else
            // becomes 0, so terrains in mixed states each flip separately.
            foreach (KeyValuePair<Coord, TerrainContainer> kv in TerrainManager.Instance.terrainDictionary)
            {
                if (kv.Value.terrain.detailObjectDistance == 0)
                {
                    kv.Value.terrain.detailObjectDistance = 250;
                }
                else
                {
                    kv.Value.terrain.detailObjectDistance = 0;
                }
            }
        }

        if (command == "idle")
        {
            foreach (ItemAgent i in AgentManager.Instance.agents)
            {
                i.SetAsIdle();
            }
        }

        if (command == "generate fish")
        {
            // Registers generation data for Fish only when none exists, so repeated runs keep the
            // first noise offset.
            if (!BlockManager.Instance.randomItemOffsets.ContainsKey(ItemType.Fish))
            {
                BlockManager.Instance.randomItemOffsets[ItemType.Fish] = new ResourceGenData(ItemType.Fish, BlockManager.Instance.RandomNoiseOffset(), 0.8f, 10);
            }

            // Scans every grid column of every terrain container, bounds inclusive, and tests for
            // fish wherever the terrain height at y 0 is below sea level.
            foreach (KeyValuePair<Coord, TerrainContainer> kv in TerrainManager.Instance.terrainDictionary)
            {
                for (int x = kv.Value.minGridPosCoord.x; x <= kv.Value.maxGridPosCoord.x; x++)
                {
                    for (int z = kv.Value.minGridPosCoord.z; z <= kv.Value.maxGridPosCoord.z; z++)
                    {
                        if (BlockManager.Instance.GetTerrain(new GridPos(x, 0, z)).entityHeight < BlockManager.seaLevel)
                        {
                            BlockManager.Instance.TestForItemSource(ItemType.Fish, x, z, 0);
                        }
                    }
                }
            }
        }


        // Puts agents that have no current behavior back into behavior recalculation; agents with
        // a behavior are left alone.
        if (command == "unidle")
        {
            foreach (ItemAgent i in AgentManager.Instance.agents)
            {
                if (null == i.currentBehavior)
                {
                    i.moveState = MoveState.RecalculatingBehavior;
                }
            }
        }
        if (command == "coal")
        {
            SetCoalStock();
        }
        if (command == "mana")
        {
            SetManaStock();
        }
        // Raises each booster and mana power progress value present on the single selected
        // building by 1; missing ones are skipped, and nothing happens when SingleBuilding returns
        // null.
        if (command == "boost")
        {
            Building building = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
            if (null != building)
            {
                if (null != building.progressValueFireBooster)
                {
                    building.progressValueFireBooster.ModifyValue(1);
                }
                if (null != building.progressValueWaterBooster)
                {
                    building.progressValueWaterBooster.ModifyValue(1);
                }
                if (null != building.progressValueEarthBooster)
                {
                    building.progressValueEarthBooster.ModifyValue(1);
                }
                if (null != building.progressValueAirBooster)
                {
                    building.progressValueAirBooster.ModifyValue(1);
                }
                if (null != building.progressValueManaPower)
                {
                    building.progressValueManaPower.ModifyValue(1);
                }
            }
        }
        if (command == "ba")
        {
            GameManager.Instance.tutorialManager.AddAlert(BuildingType.Base);
        }
        if (command == "nav")
        {
            NavManager.Instance.drawDebugLines = true;
            NavManager.Instance.drawDebugNodes = true;
        }
        if (command == "ra")
        {
            Platform.Instance.ResetStats(true);
        }
        // Rebuilds the default inventory hotbar and reloads its icons, then returns before the
        // token stage.
        if (command == "reset item hotbar")
        {
            Debug.Log("resetting");
            GameManager.Instance.InitDefaultInventoryHotbar();
            Menu.Instance.inventoryPanel.ClearHotbarIcons();
            Menu.Instance.inventoryPanel.LoadHotbarIcons();
            Menu.Instance.inventoryPanel.isStale = true;
            return;
        }
        // Removes every item source and conveyor in the scene, every building except markets and
        // lodges, and only those structures that are farm tiles, tree planters or rail stops;
        // other structures stay.
        if (command == "clear")
        {
            foreach (WorldEntity ent in UnityEngine.Object.FindObjectsOfType<WorldEntity>())
            {
                if (ent is ItemSource)
                {
                    ((ItemSource)ent).RemoveFromGame(true);
                }
                else if (ent is ItemConveyor)
                {
                    ((ItemConveyor)ent).RemoveFromGame(true);
                }
                else if (ent is Building)
                {
                    Building b = (Building)ent;
                    if (!Building.IsMarket(b.type) && b.type != BuildingType.Lodge)
                    {
                        b.RemoveFromGame(true);
                    }
                }
                else if (ent is Structure)
                {
                    Structure s = (Structure)ent;
                    if (s.type == StructureType.FarmTile)
                    {
                        s.RemoveFromGame(true);
                    }
                    if (s.type == StructureType.TreePlanter)
                    {
                        s.RemoveFromGame(true);
                    }
                    if (s.type == StructureType.RailStop)
                    {
                        s.RemoveFromGame(true);
                    }
                }
            }

        }
        // For each selected building, fills designated inventory slots to capacity, reports the
        // addition, and sets every happiness value of its item consumer to its maximum.
        if (command == "fill")
        {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities)
            {
                if (entity is Building)
                {
                    Building target = ((Building)entity);
                    target.inventory.FillDesignatedSlotsToCapacity();
                    target.OnInventoryChanged(InventoryChangeMode.Add);
                    if (null != target.itemConsumer)
                    {
                        foreach (KeyValuePair<ItemType, ProgressValueHappiness> kv in target.itemConsumer.resourceValues)
                        {
                            kv.Value.currentValue = kv.Value.maxValue;
                        }
                    }
                }
            }
        }
        // Resets inventories of the selection: agents and conveyors return to default contents,
        // buildings rebuild slots either from fixed slots or from default recipes, and each
        // reports the change.
        if (command == "ri")
        {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities)
            {
                if (entity is ItemAgent)
                {
                    ItemAgent target = ((ItemAgent)entity);
                    target.inventory.ResetToDefault();
                    target.LoadItemSlots();
                    target.OnInventoryChanged(InventoryChangeMode.Remove);
                }
                else if (entity is Building)
                {
                    Building target = ((Building)entity);
                    target.AvailableRecipeTypes();
                    if (target.areInventorySlotsFixed)
                    {
                        target.ReconfigureFixedItemSlots();
                    }
                    else
                    {
                        target.SelectDefaultRecipes();
                        target.ReconfigureSlotsFromCurrentRecipes();
                    }
                    target.OnInventoryChanged(InventoryChangeMode.AddAndRemove);
                }
                else if (entity is ItemConveyor)
                {
                    ItemConveyor target = ((ItemConveyor)entity);
                    target.inventory.ResetToDefault();
                    target.LoadItemSlots();
                    target.OnInventoryChanged(InventoryChangeMode.Remove);
                }
            }
        }

        // Finishes each selected construction; an OmniTemple that is already built gets its
        // request counter filled, otherwise its build progress is filled and its display updated
        // for the level.
        if (command == "c")
        {
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities)
            {
                if (entity is Construction)
                {
                    Construction target = ((Construction)entity);
                    target.CompleteConstruction();
                }
                else if (entity is OmniTemple)
                {
                    OmniTemple omni = (OmniTemple)entity;
                    if (omni.hasFinishedBuilding)
                    {
                        omni.requestCompletionCounter.currentValue = omni.requestCompletionCounter.maxValue;
                        omni.SelectDefaultRecipes();
                    }
                    else
                    {
                        omni.buildProgress.currentValue = omni.buildProgress.maxValue;
                        omni.SelectDefaultRecipes();
                        omni.UpdateDisplayForLevel();
                    }
                }
            }
        }
        // Blocks are copied to a list first so the dictionary isn't being enumerated while water
        // columns are removed; a Dictionary changed during foreach throws.
        if (command == "clear water")
        {
            List<Block> blocksToClean = new List<Block>();
            foreach (KeyValuePair<GridPos, Block> kv in BlockManager.Instance.blocks)
            {
                blocksToClean.Add(kv.Value);
            }
            foreach (Block block in blocksToClean)
            {
                if (null != block.waterColumn)
                {
                    block.waterColumn.RemoveFromGame(true);
                    block.OnComponentRemoved();
                }
            }
        }
        // Splits on single spaces, so a doubled space yields an empty token and changes the count,
        // e.g. "a Gold  5" has four parts and runs nothing. Two-word literals such as "admin off"
        // also arrive here but match no base command.
        var cmds = command.Split(' ');
        if (cmds.Length == 2)
        {

            string baseCmd = cmds[0];
            string postfix = cmds[1];
            // "f N" sets the selected worker's food.
            if (baseCmd == "f")
            {
                SetWorkerFood(postfix);
            }
            if (baseCmd == "trees")
            {
                SetTreeStock(postfix);
            }
            if (baseCmd == "stock")
            {
                ReloadNaturalResource(postfix);
            }
            // Parses a StructureType name and fills x 10 to 50 (placed at negative x), z 10 to 50
            // and y 0 to 9, which is 41 × 41 × 10 = 16810 cells, queueing metadata for each; the
            // queue is processed once after every cell is placed.
            if (baseCmd == "blocks")
            {
                StructureType type;
                if (Data.TryParse<StructureType>(postfix, out type))
                {
                    for (int x = 10; x <= 50; x++)
                    {
                        for (int z = 10; z <= 50; z++)
                        {
                            for (int y = 0; y < 10; y++)
                            {
                                GridPos gp = new GridPos(-x, y, z);
                                BlockManager.Instance.CreateStructure(type, gp, blendIndex: 0, surfaceVersion: false);
                                BlockManager.Instance.TryQueueMetadata(gp);
                            }
                        }
                    }
                    BlockManager.Instance.ProcessMetadataQueue();
                }
            }
            // "idle N" idles every agent whose targetID text differs from N, leaving only that one
            // running.
            if (baseCmd == "idle")
            {
                foreach (ItemAgent ia in AgentManager.Instance.agents)
                {
                    if (ia.targetID.ToString() != postfix)
                    {
                        ia.SetAsIdle();
                    }
                }
            }
            // "complete X" returns right after completing the research named from X.
            if (baseCmd == "complete")
            {
                DebugCommands.CompleteResearch(postfix);
                return;
            }
        }
        else if (cmds.Length == 3)
        {
            string baseCmd = cmds[0];
            string commandString = cmds[1];
            string numberString = cmds[2];
            // "a" and "r" with an item name and count add to or remove from the selection.
            if (baseCmd == "a")
            {
                AddItemToSelected(commandString, numberString);
            }
            if (baseCmd == "r")
            {
                RemoveFromSelected(commandString, numberString);
            }
        }
    }

    /// <summary>
    /// Prefixes "Research" to the argument and, only when a RecipeType has that exact name,
    /// completes the research item that recipe yields; e.g. "complete Foo" looks for
    /// RecipeType.ResearchFoo, and unknown names do nothing.
    /// </summary>
    public static void CompleteResearch(string researchString)
    {
        researchString = "Research" + researchString;
        if (Enum.IsDefined(typeof(RecipeType), researchString))
        {
            RecipeType r = (RecipeType)Enum.Parse(typeof(RecipeType), researchString);
            ItemType item = Research.ResearchResultFromRecipe(r);
            // These checks only log; SetCompleted still runs for None or already completed
            // research.
            if (r == RecipeType.None)
            {
                Debug.Log("Invalid research item");
            }
            if (Research.IsCompleted(item))
            {
                Debug.Log("Already completed");
            }
            Research.SetCompleted(item);
        }
    }
    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Gives one unit of the item.
    /// </summary>
    static void TryGiveItem(ItemType itemType)
    {
        TryGiveItem(itemType, 1);
    }

    /// <summary>
    /// Removes up to amount from each selected BehaviorTarget. amount is clamped to the target's
    /// count and the clamped value carries to later targets, e.g. asking for 10 with a first target
    /// holding 3 removes at most 3 from each target after it. Targets holding none are skipped.
    /// </summary>
    static void TryRemoveItem(ItemType itemType, int amount)
    {
        foreach (WorldEntity entity in cursor.selectedWorldEntities.worldEntities)
        {
            if (entity is BehaviorTarget)
            {
                BehaviorTarget target = ((BehaviorTarget)entity);

                int targetTotalItems = target.inventory.Count(itemType);
                if (targetTotalItems < amount)
                {
                    amount = targetTotalItems;
                }
                if (targetTotalItems != 0)
                {
                    target.inventory.RemoveItem(itemType, amount);
                    target.OnInventoryChanged(InventoryChangeMode.Remove);
                }
            }
        }
    }

    /// <summary>
    /// Currency types change the player's resources directly, with 0u as the first argument, and
    /// ignore the selection; other items go to each selected BehaviorTarget. amount is clamped to
    /// remaining capacity, and as in removal the reduced value is kept for later targets.
    /// </summary>
    static void TryGiveItem(ItemType itemType, int amount)
    {
        if (Item.IsCurrency(itemType))
        {
            Debug.Log("Adding currency " + itemType + " amount " + amount);
            GameManager.Instance.ModifyPlayerResource(0u, itemType, amount);
        }
        else
        {
            Debug.Log("Try give item " + itemType + ":" + amount);
            foreach (WorldEntity entity in CustomCursor.Instance.selectedWorldEntities.worldEntities)
            {
                if (entity is BehaviorTarget)
                {
                    BehaviorTarget target = ((BehaviorTarget)entity);

                    int maximumCanHold = target.inventory.RemainingItemCapacity(itemType);
                    if (maximumCanHold < amount)
                    {
                        amount = maximumCanHold;
                    }

                    // The space check runs after clamping; when it fails only a log line is
                    // written.
                    if (target.inventory.HasSpaceForItem(itemType, amount))
                    {
                        target.inventory.AddItem(itemType, amount);
                        target.OnInventoryChanged(InventoryChangeMode.Add);
                    }
                    else
                    {
                        Debug.Log("Insufficient space");
                    }
                }
            }
        }
    }


    /// <summary>
    /// Rebuilds each agent's default behavior list from an empty list and then reselects its
    /// current behavior.
    /// </summary>
    void ResetBehaviors()
    {
        foreach (ItemAgent ia in AgentManager.Instance.agents)
        {
            ia.defaultBehaviors.Clear();
            ia.LoadDefaultBehaviors();
            ia.SelectCurrentBehavior();
        }
    }

    /// <summary>
    /// Parses the count and, only if the selected agent is a Worker, sets its food capped at
    /// maxFood, e.g. 500 with maxFood 100 stores 100; the Person cast relies on that Worker check.
    /// </summary>
    static void SetWorkerFood(string countString)
    {
        int food;
        if (int.TryParse(countString, out food))
        {
            Debug.Log("Set food " + food);
            ItemAgent agent = CustomCursor.Instance.selectedAgent;
            if (null != agent && ItemType.Worker == agent.type)
            {
                Person p = (Person)agent;
                p.food = Mathf.Min(food, p.maxFood);
            }
        }
    }

    static void SetManaStock()
    {
    }
    static void SetCoalStock()
    {
    }

    static void SetTreeStock(string stockString)
    {
    }

    static void ReloadNaturalResource(string itemString)
    {
    }

    static void ReloadNaturalResource(ItemType resourceToReload)
    {
    }

    /// <summary>
    /// The count is parsed before the name, and the name must match an ItemType member exactly,
    /// case included.
    /// </summary>
    static void AddItemToSelected(string itemString, string numberString)
    {
        int itemCount;
        if (!int.TryParse(numberString, out itemCount))
        {
            return;
        }
        if (Enum.IsDefined(typeof(ItemType), itemString))
        {
            TryGiveItem((ItemType)Enum.Parse(typeof(ItemType), itemString), itemCount);
        }
    }

    /// <summary>
    /// Currency removal passes the negated count to ModifyPlayerResource, e.g. a count of 5 is sent
    /// as -5; other items are removed from the selection.
    /// </summary>
    static void RemoveFromSelected(string itemString, string numberString)
    {
        if (Enum.IsDefined(typeof(ItemType), itemString))
        {
            int itemCount;
            if (!int.TryParse(numberString, out itemCount))
            {
                return;
            }
            ItemType itemType = (ItemType)Enum.Parse(typeof(ItemType), itemString);
            if (Item.IsCurrency(itemType))
            {
                GameManager.Instance.ModifyPlayerResource(0u, itemType, -itemCount);
            }
            else
            {
                TryRemoveItem(itemType, itemCount);
            }
        }
    }


    /// <summary>
    /// Calls to this method and to LogError are compiled only when the UNITY_EDITORZ symbol is
    /// defined; otherwise the call sites, argument evaluation included, are dropped.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITORZ")]
    public static void Log(string s)
    {
        Debug.Log(s);
    }

    [System.Diagnostics.Conditional("UNITY_EDITORZ")]
    public static void LogError(string s)
    {
        Debug.LogError(s);
    }
}
