/*
 * Saved form of one grid block and everything on it: water, main structure, overlay, path
 * structure, building and item source, plus its position as text. The constructor stores only the
 * parts the block actually has. Loading takes two passes that share the parsed position.
 * RestoreBlock creates the empty block. RestoreBlockObjects later recreates the building, item
 * source, structures and water, but does nothing unless the first pass parsed the position.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class BlockData
{
    public WaterData water;
    public StructureData structure;
    public StructureData overlay;
    public StructureData pathStructure;
    public BuildingData building;
    public ItemSourceData itemSource;
    [XmlAttribute("p")]
    public string positionString;

    /// <summary>
    /// Position parsed by RestoreBlock and reused by RestoreBlockObjects, with a flag recording
    /// whether the parse succeeded; both are private, so XmlSerializer does not write them.
    /// </summary>
    private GridPos cachedLoadPos;
    private bool didLoadPosCorrectly = false;

    public BlockData()
    {

    }

    public BlockData(Block b)
    {
        if (null != b.waterColumn)
        {
            water = new WaterData(b.waterColumn);
        }
        if (null != b.overlayStructure)
        {
            overlay = new StructureData();
            b.overlayStructure.GetData(overlay);
        }
        if (null != b.pathStructure)
        {
            pathStructure = new StructureData();
            b.pathStructure.GetData(pathStructure);
        }
        if (null != b.building)
        {
            building = b.building.GetData();
        }
        if (null != b.structure)
        {
            structure = new StructureData();
            b.structure.GetData(structure);
        }
        if (null != b.itemSource)
        {
            itemSource = b.itemSource.GetData();
        }
        // The position is stored as a string by PositionData.Write and read back by
        // PositionData.ReadPosition during loading.
        positionString = PositionData.Write(b.Position);
    }

    public void RestoreBlock()
    {
        // Old data is adjusted for compatibility before the position is read.
        BackwardsCompatibility.PreprocessBlock(this);
        if (!PositionData.ReadPosition(positionString, out cachedLoadPos))
        {
            Debug.LogError("Could not readPosition for blockData at positionString:" + positionString);
            return;
        }
        didLoadPosCorrectly = true;
        Block b = BlockManager.Instance.CreateEmptyBlock(cachedLoadPos);
    }

    public void RestoreBlockObjects()
    {
        if (!didLoadPosCorrectly)
        {
            return;
        }
        BlockManager bm = BlockManager.Instance;
        if (null != building)
        {
            // A construction site is created as the Construction building type and then given the
            // saved type as the building it is constructing.
            if (building.isConstruction == "1")
            {
                Construction c = (Construction)bm.CreateBuilding(BuildingType.Construction, cachedLoadPos, building.facingDir, building.targetID);
                c.AssignConstructionType(building.type);
                c.PerformLoadFromData(building);
            }
            else
            {
                // For saves older than this version, the facing of silos and recharger buildings
                // is inverted before the building is created.
                if (GameManager.Instance.lastSavedVersion < 0.037f)
                {
                    if (building.type == BuildingType.Silo || building.type == BuildingType.Recharger)
                    {
                        building.facingDir = GridData.Inverse(building.facingDir);
                    }
                }
                Building b = bm.CreateBuilding(building.type, cachedLoadPos, building.facingDir, building.targetID);
                b.PerformLoadFromData(building);
                // The restored Base building becomes the one GameManager displays.
                if (b.type == BuildingType.Base)
                {
                    GameManager.Instance.SetDisplayBase(b);
                }
            }
        }
        if (null != itemSource)
        {
            // A source saved without growProgress is restored at 1, which also keeps it out of the
            // growing list below.
            float growAmount = 1f;
            if (itemSource.HasProperty("growProgress"))
            {
                growAmount = itemSource.FloatProperty("growProgress");
            }
            ItemSource newSource = bm.CreateItemSource(itemSource.item, cachedLoadPos, itemSource.targetID, growAmount);
            if (null == newSource)
            {
                Debug.LogWarning("Could not restore item source: " + itemSource.item);
            }
            else
            {
                newSource.PerformLoadFromData(itemSource);
                // Inventory slots, inventory metadata and the random render are rebuilt after the
                // generic property load.
                newSource.inventory.InitializeFromSlots(itemSource.inventory);
                newSource.CalcInventoryMetadata();
                newSource.CreateRandomRender();
                // Only sources still below 1 growth and not harvestable when empty are added to
                // BuildingManager's growingItemSources.
                if (newSource.growProgress < 1f && !newSource.isHarvestableWhenEmpty)
                {
                    BuildingManager.Instance.growingItemSources.Add(newSource);
                }
            }
        }
        // Restored in this order: structure, path, overlay, then water, so a column in a duct finds
        // its duct.
        TryRestoreStructure(structure, cachedLoadPos);
        TryRestoreStructure(pathStructure, cachedLoadPos);
        TryRestoreStructure(overlay, cachedLoadPos);
        // Water is created last, after the structures. Its flags are stored as the string "y", and
        // any other value reads as false.
        if (null != water)
        {
            WaterColumn w = WaterManager.Instance.CreateWaterColumn(cachedLoadPos, water.fill);
            w.isActive = water.activeFlag == "y";
            w.isSource = water.sourceFlag == "y";
        }
    }

    /// <summary>
    /// Skips absent data, applies compatibility preprocessing, and logs a warning instead of
    /// creating a structure whose type is invalid at this position.
    /// </summary>
    private void TryRestoreStructure(StructureData structureData, GridPos loadPos)
    {
        if (null == structureData) return;
        BackwardsCompatibility.PreProcessStructureData(structureData);
        if (BackwardsCompatibility.IsInvalidPosition(structureData.structureType, loadPos))
        {
            Debug.LogWarning("Invalid position " + loadPos + " for loading structure " + structureData.structureType);
            return;
        }
        BlockManager.Instance.CreateStructure(structureData.structureType, loadPos, structureData.facingDir, false)
            .PerformLoadFromData(structureData);
    }
}
