/*
 * Migrates data loaded from older saves into the current model. Most steps compare
 * GameManager.Instance.lastSavedVersion (or a passed-in version) against a threshold and apply
 * only to saves older than it, while a few, such as the Lodge, School and Elementalism steps, run
 * on every load. Pre* methods rewrite serialized data objects. Post*, Init* and Update* methods
 * patch live buildings, research lists and terrain. TryLoadLegacyRecipes and
 * TryReplaceInvalidRecipe rebuild recipes and slots from fields the current format no longer uses.
 * Every method is static and works through the GameManager, BuildingManager, BlockManager and
 * TerrainManager singletons.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BackwardsCompatibility
{
    public static void InitCompletedResearchFromBuildings() {
        // Owning at least one Pasture marks the pasture research completed, whatever the save
        // version.
        if (BuildingManager.Instance.NumBuildingsOfType(BuildingType.Pasture) > 0) {
            Research.SetCompleted(RecipeType.ResearchPasture);
        }
    }

    public static void PostProcessCompletedResearch() {
        ItemList cr = GameManager.Instance.researchCompleted;
        // Applies to every save: Elementalism implies ManaPower, and the Contains check keeps
        // ManaPower from being added twice.
        if (cr.Contains(ItemType.KnowledgeElementalism) && ! cr.Contains(ItemType.KnowledgeManaPower)) {
            cr.AddItem(ItemType.KnowledgeManaPower, 1);
        }
        if (GameManager.Instance.lastSavedVersion < .108f) {
            // For saves below .108, completed Metalwork also grants Stonework and Woodwork.
            if (cr.Contains(ItemType.KnowledgeMetalwork)) {
                cr.AddItem(ItemType.KnowledgeStonework, 1);
                cr.AddItem(ItemType.KnowledgeWoodwork, 1);
            }
        }
    }

    /// <summary>
    /// Each version gate is checked on its own, so a very old save passes through several of them
    /// in turn.
    /// </summary>
    public static void PostProcessBuilding(Building b) {
        if (GameManager.Instance.lastSavedVersion < .057f) {
            // Only buildings that allow auto-managed recipes are switched on; the others keep
            // their loaded setting.
            if (b.allowAutoManageRecipes) {
                Debug.LogWarning("Setting automanage ON for legacy building " + b);
                b.isAutoManagingRecipes = true;
            }
        }
        if (GameManager.Instance.lastSavedVersion < .061f) {
            b.flagReassessAllRecipes = true;
        }
        if (GameManager.Instance.lastSavedVersion < .063f) {
            // Steam power plants lose their loaded recipes, and a default recipe is picked later,
            // during finalize.
            if (b.type == BuildingType.SteamPowerPlant) {
                b.DestroyAllActiveRecipes();
                b.selectDefaultRecipeDuringFinalize = true;
            }
        }
        // This comparison is inclusive, so saves at exactly .064 are also reassessed.
        if (GameManager.Instance.lastSavedVersion <= .064f) {
            if (b.type == BuildingType.Packager) {
                b.flagReassessAllRecipes = true;
            }
        }
        if (GameManager.Instance.lastSavedVersion < .108f) {
            // Legacy markets lose their inventory contents and get their fixed slots rebuilt from
            // scratch; unlike ReconfigureMarketSlots, nothing is carried over.
            if (Building.IsMarket(b.type)) {
                Debug.Log("Converting legacy market!");
                b.inventory.Clear();
                b.inventory.itemSlotList.itemSlots.Clear();
                b.LoadFixedItemSlots();
            }
        }
        // Runs for every Lodge regardless of version, so each load reassesses its recipes.
        if (b.type == BuildingType.Lodge) {
            b.flagReassessAllRecipes = true;
            // Slots are loaded only when the list is empty, so an existing slot layout is left in
            // place.
            if (b.inventory.itemSlotList.itemSlots.Count == 0) {
                Debug.Log("Loading inventory slots into legacy House");
                b.LoadFixedItemSlots();
            }
        }
    }

    /// <summary>
    /// Only buildings with fixed slots are reset, and their contents are discarded; buildings with
    /// dynamic slots are left unchanged.
    /// </summary>
    public static void TryReplaceInvalidRecipe(Building b)
    {
        if (b.areInventorySlotsFixed) {
            b.inventory.Clear();
            b.inventory.itemSlotList.itemSlots.Clear();
            // Un recognized recipe, erase all slots and reconfigure from default
            b.LoadFixedItemSlots();
        }
    }

    public static void PreprocessBlock(BlockData data) {
        if (data.water != null)
        {
            // Water on blocks from saves below .053 is dropped.
            if (GameManager.Instance.lastSavedVersion < .053f) {
                data.water = null;
            }
        }
        // Converts the single upgrade level into an upgrade list; for example, a Lodge at level 2
        // becomes [UpgradeHouse x2].
        if (data.building != null && data.building.upgradeLevel > 0) {
            int legacyUpgradeCount = data.building.upgradeLevel;
            Debug.Log("Preprocessing upgrade level " + legacyUpgradeCount + " on " + data.building.type.ToString());
            // Building types not listed below end up with an empty upgrade list.
            data.building.upgradeList = new List<RecipeCount>();
            switch (data.building.type) {
                case BuildingType.Lodge:
                    data.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradeHouse, legacyUpgradeCount));
                    break;
                case BuildingType.Base:
                    data.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradeBase, legacyUpgradeCount));
                    break;
                case BuildingType.Pasture:
                    data.building.upgradeList.Add(new RecipeCount(RecipeType.UpgradePasture, legacyUpgradeCount));
                    break;
            }
        }
    }

    /// <summary>
    /// Returns true only when exactly one recipe has been appended to currentlyAssignedRecipes. The
    /// newer recipeInstance field takes precedence over the legacy string fields.
    /// </summary>
    public static bool TryLoadLegacyRecipes(BuildingData data, Building b)
    {
        if (data.recipeInstance != null)
        {
            // A recipe type that this building type cannot run is rejected, and nothing is added.
            if (Building.PotentialRecipeTypesForBuilding(data.type).Contains(data.recipeInstance.type))
            {
                RecipeInstance ri = data.recipeInstance.ToScriptableObject();
                if (null == ri) {
                    Debug.LogWarning("Tried to load non valid recipeInstance on building " + data.type.ToString());
                    return false;
                }
                // Recipes stored in the newer format always resume in the Producing state.
                ri.productionState = ProductionState.Producing;
                b.currentlyAssignedRecipes.Add(ri);
                return true;
            }
            else {
                Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type.ToString());
                return false;
            }
        }
        else if (data.legacyActiveRecipe != null) {
            // The legacy recipe is stored as a string and must parse into a RecipeType.
            if (Data.TryParse(data.legacyActiveRecipe, out RecipeType lrt)) {
                if (Building.PotentialRecipeTypesForBuilding(data.type).Contains(lrt))
                {
                    Recipe r = Crafting.GetRecipe(lrt);
                    if (r == null)
                    {
                        Debug.LogError("Legacy recipe type not in Crafting recipe array:" + lrt);
                        return false;
                    }
                    ProductionState ls;
                    // A missing or unparseable state string falls back to ProductionState.None.
                    if (data.legacyProductionState == null || ! Data.TryParse(data.legacyProductionState, out ls)) {
                        ls = ProductionState.None;
                    }
                    RecipeInstance ri = RecipeInstance.Create(r);
                    if (null == ri) {
                        Debug.LogError("Legacy recipe type not in Crafting recipe array:" + lrt);
                        return false;
                    }
                    ri.productionState = ls;
                    b.currentlyAssignedRecipes.Add(ri);
                    return true;
                }
                else {
                    Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type.ToString());
                    return false;
                }
            }
            else {
                Debug.LogWarning("Tried to load non-valid recipeInstance on building " + data.type.ToString());
                return false;
            }
        }
        else
        {
            Debug.LogWarning("No legacy recipeInstance, or activeRecipe on building " + data.type + " " + data.targetID);
            return false;
        }
    }

    /// <summary>
    /// True when the position lies below the terrain's minimum height, or, for structures that need
    /// a terrain base, is not exactly on it. For example, with terrainY 4: y 3 is invalid, and y 6
    /// is invalid only if requiresTerrainBase is set.
    /// </summary>
    public static bool IsInvalidPosition(StructureType t, GridPos p) {
        int terrainY = BlockManager.Instance.GetTerrainGlobalMinY(p.x, p.z);
        if (p.y < terrainY)
        {
            return true;
        }
        if (Data.GetStructureDef(t).requiresTerrainBase && p.y != terrainY)
        {
            return true;
        }
        return false;
    }

    public static void PreProcessStructureData(StructureData data)
    {
        // The five per-element filter types collapse into Filter, with "itemFilter" set to the
        // matching purified item.
        if (data.structureType == StructureType.FireFilter)
        {
            data.structureType = StructureType.Filter;
            data.AddItem("itemFilter", ItemType.PurifiedFire);
        } else if (data.structureType == StructureType.WaterFilter)
        {
            data.structureType = StructureType.Filter;
            data.AddItem("itemFilter", ItemType.PurifiedWater);
        } else if (data.structureType == StructureType.AirFilter)
        {
            data.structureType = StructureType.Filter;
            data.AddItem("itemFilter", ItemType.PurifiedAir);
        } else if (data.structureType == StructureType.EarthFilter)
        {
            data.structureType = StructureType.Filter;
            data.AddItem("itemFilter", ItemType.PurifiedEarth);
        } else if (data.structureType == StructureType.NeutralManaFilter)
        {
            data.structureType = StructureType.Filter;
            data.AddItem("itemFilter", ItemType.PurifiedMana);
        } else if (data.structureType == StructureType.ManaProducer)
        {
            data.structureType = StructureType.ManaConsumer;
        } else if (data.structureType == StructureType.ManaDiffuser)
        {
            data.structureType = StructureType.ManaConsumer;
        } else if (data.structureType == StructureType.FireConsumer ||
                   data.structureType == StructureType.WaterConsumer ||
                   data.structureType == StructureType.AirConsumer ||
                   data.structureType == StructureType.EarthConsumer)
        {
            data.structureType = StructureType.ManaConsumer;
        }
    }

    public static void InitPurchasedResearchFromInventory() {
        GameManager g = GameManager.Instance;
        // Any research item held with a positive count counts as purchased; the Contains check
        // prevents duplicate entries.
        foreach (KeyValuePair<ItemType, int> pair in g.researchInventory.items) {
            if (pair.Value > 0 && ! g.researchPurchased.Contains(pair.Key))
            {
                g.researchPurchased.Add(pair.Key);
            }
        }
    }

    /// <summary>
    /// Visits every building of every type. The version gates are independent, and the School
    /// capacity step runs on each call.
    /// </summary>
    public static void UpdateFixedItemSlots(float lastSavedVersion)
    {
        foreach (KeyValuePair<BuildingType, HashSet<Building>> pair in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in pair.Value)
            {
                if (lastSavedVersion < .052f)
                {
                    if (b.type == BuildingType.Farm || b.type == BuildingType.Forester || b.type == BuildingType.Mine)
                    {
                        // Farms, foresters and mines are reconfigured only when their type has no
                        // dynamic inventory.
                        if (!Building.HasDynamicInventory(b.type))
                        {
                            b.ReconfigureFixedItemSlots();
                        }
                    }
                }
                if (lastSavedVersion < .055f)
                {
                    if (Building.IsMarket(b.type))
                    {
                        ReconfigureMarketSlots(b);
                    }
                }
                if (lastSavedVersion < .111f)
                {
                    if (b.type == BuildingType.WaterShrine || b.type == BuildingType.FireShrine) {
                        b.ReconfigureSlotsFromCurrentRecipes();
                    }
                }
                if (b.type == BuildingType.School) {
                    foreach (ItemSlot slot in b.inventory.itemSlotList.itemSlots)
                    {
                        // Update the research filter to be compatible with 2x limit from early beta save
                        if (slot.designatedItemType == ItemType.FilterSchoolKnowledge) {
                            // Both the raw and the effective capacity are set, so the filter slot
                            // ends up at 200 either way.
                            slot.rawCapacity = 200;
                            slot.itemCapacity = 200;
                        }
                    }
                }
            }
        }
    }

    public static void ReconfigureMarketSlots(Building b) {
        // The contents are copied to a list before the clear, otherwise the items would be lost;
        // they are then re-added into the fresh reserved slots.
        ItemList lst = b.inventory.ToItemList();
        b.inventory.Clear();
        b.inventory.itemSlotList.itemSlots.Clear();
        b.AddReservedSlots();
        b.inventory.TryAddList(lst);
    }

    public static void InitCompletedResearchFromInventory()
    {
        GameManager g = GameManager.Instance;
        foreach (ItemCount ic in g.researchInventory.ItemCountList())
        {
            // Reaching a Star ends the whole scan, so any later items are not processed.
            if (ic.itemType == ItemType.Star) {
                return;
            }
            if (ic.itemType == ItemType.KnowledgeLogicIntermediate ||
            ic.itemType == ItemType.KnowledgeMedicine ||
            ic.itemType == ItemType.KnowledgeMetalwork) {
                // These three research types are completed at 50 instead of at their current
                // maximum.
                SetRetroCompletedIfAboveThreshold(ic, 50);
            }
            else if (ic.count >= Research.MaxCountForResearchType(ic.itemType))
            {
                Research.SetCompleted(ic.itemType);
            }
            else if (ic.count >= 100)
            {
                // A count of at least 100 that is below the current maximum is set to maximum
                // minus one; for example, with a maximum of 150, a count of 120 becomes 149.
                int newCount = Research.MaxCountForResearchType(ic.itemType) - 1;
                g.researchInventory.RemoveAll(ic.itemType);
                g.researchInventory.AddItem(ic.itemType, newCount);
            }
        }
    }

    public static void SetRetroCompletedIfAboveThreshold(ItemCount current, int oldResearchMax)
    {
        // Adds the research once, only when the count reaches the threshold and it is not already
        // completed.
        if (current.count >= oldResearchMax && !GameManager.Instance.researchCompleted.Contains(current.itemType))
        {
            GameManager.Instance.researchCompleted.AddItem(current.itemType, 1);
        }
    }

    public static void InitTerrainContainersFromHeightmap(List<TerrainSaveData> terrainColumns)
    {
        TerrainManager tm = TerrainManager.Instance;
        BlockManager bm = BlockManager.Instance;
        for(int i=0;i<terrainColumns.Count;i++)
        {
            TerrainSaveData tsd = terrainColumns[i];
            GridPos p;
            // A position that fails to parse is logged and skipped, and the loop goes on.
            if (! PositionData.ReadPosition(tsd.positionString, out p))
            {
                Debug.LogError("Could not deserialize terrain at " + tsd.positionString);
                continue;
            }
            // A chunk is created only when both x and z are off a chunk boundary; for example,
            // with a size of 16, (17, 5) qualifies but (32, 5) does not.
            if ((p.x % TerrainManager.terrainSize) != 0 &&
                (p.z % TerrainManager.terrainSize) != 0)
            {
                Coord coord = TerrainManager.ChunkCoordForPos(p.x, p.z);
                if (tm.TerrainForCoord(coord) == null)
                {
                    TerrainManager.Instance.Create(coord, false);
                }
            }
        }
    }
}
