/*
 * Base building whose upgrade level decides which of its meshes are shown, whether it raises an
 * upgrade-ready alert and the max-base-level stat it reports. Spawns go two tiles out from the
 * base in a direction chosen from the camera rotation, and fall back to the Building default when
 * that tile is rejected. The omni temple output counter is created in Awake, capped at 1000, and
 * is saved only when positive. Load and upgrade paths both call UpdateDisplayForLevel so the
 * meshes match the stored level.
 */
using UnityEngine;
using System.Collections.Generic;

public class Base : Building
{
	// meshes
	public GameObject renderBase;
	public GameObject renderColumns;
	public GameObject renderUpperStory;
	public GameObject renderTowerFront;
	public GameObject renderTowerBack;
	public GameObject renderTowerSide1;
	public GameObject renderTowerSide2;
	public GameObject renderTowerCenter;

	// omni temple info
	public ProgressValueCounter omniTempleOutputCounter;

	protected override void Awake()
	{
		base.Awake();
		omniTempleOutputCounter = new ProgressValueCounter();
		omniTempleOutputCounter.maxValue = 1000;
	}

	public override NavData AvailableSpawnPos(ItemType agentType)
	{
		// Rounds the camera rotation to the nearest quarter turn, e.g. 100 gives floor(145/90)=1,
		// so 1 % 4 = 1; the result then goes through GridData.Inverse.
		int dir = Mathf.FloorToInt( (CameraManager.Instance.playerRotation + 45f ) / 90f) % 4;
		dir = GridData.Inverse(dir);

		// attempt to spawn on a navigatable path two spaces out from the front (direction the base faces)
		GridPos curPos = block.Position;

		GridPos offsetPos = curPos.Offset(dir);
		GridPos checkPos = offsetPos.Offset(dir);
		NavData navData = NavManager.Instance.GetData(checkPos);
		if (IsSpawnNodeValid(navData, agentType))
		{
			Debug.Log("  valid! " + navData);
			return navData;
		}

		// failed, defer to defaults
		return base.AvailableSpawnPos(agentType);
	}

    protected override EntityAlertType GetCurrentEntityAlertState()
    {
		List<ItemList> upgrades;
	    if (Data.Instance.upgradeLevels.TryGetValue(RecipeType.UpgradeBase, out upgrades))
	    {
		    int curLevel = LevelOfUpgrade(RecipeType.UpgradeBase);
		    // The level doubles as the index of the next upgrade's cost, so a base at the last
		    // level never raises this alert.
		    if(curLevel < upgrades.Count && GameManager.CanPlayerAfford(upgrades[curLevel]))
			    return EntityAlertType.UpgradeReady;
	    }
	    
		return base.GetCurrentEntityAlertState();
	}

	public override void OnUpgraded()
	{
		base.OnUpgraded();
		UpdateDisplayForLevel();
		
		// Adding one turns the zero-based upgrade count into the reported level, the same scale as
		// the 1 set on creation.
		int newBaseLevel = LevelOfUpgrade(RecipeType.UpgradeBase)+1;
		Platform.Instance.SetStat(StatType.MaxBaseLevel, newBaseLevel);
	}
	
	protected override void OnCreatedFromCursor(BuildingType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		UpdateDisplayForLevel();
		
		// tutorial island lol
		Platform.Instance.SetStat(StatType.MaxBaseLevel, 1);
	}
	
	public override BuildingData GetData()
	{
		BuildingData bData = base.GetData();
		if (omniTempleOutputCounter.currentValue > 0)
			bData.AddInt("omniOutput", Mathf.RoundToInt(omniTempleOutputCounter.currentValue));
		return bData;
	}

	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		UpdateDisplayForLevel();
		omniTempleOutputCounter.currentValue = data.IntProperty("omniOutput");
	}

	public static int NumSlotsForLevel(int level)
	{
		// Levels beyond the table reuse its last entry, e.g. a length-4 table and level 6 read
		// index 3.
		if (level >= Data.Instance.numSlotsPerBaseLevel.Length)
			level = Data.Instance.numSlotsPerBaseLevel.Length - 1;
		return Data.Instance.numSlotsPerBaseLevel[level];
	}

	public static int SlotCapacityForLevel(int level)
	{
		if (level >= Data.Instance.slotCapacityPerBaseLevel.Length)
			level = Data.Instance.slotCapacityPerBaseLevel.Length - 1;
		return Data.Instance.slotCapacityPerBaseLevel[level];
	}

	public void UpdateDisplayForLevel()
	{
		int level = LevelOfUpgrade(RecipeType.UpgradeBase);

		// Meshes appear cumulatively as the level passes 1, 3, 5, 7 (both side towers) and 9.
		renderColumns.SetActive(level >= 1);
		renderTowerFront.SetActive(level >= 3);
		renderTowerBack.SetActive(level >= 5);
		renderTowerSide1.SetActive(level >= 7);
		renderTowerSide2.SetActive(level >= 7);
		renderTowerCenter.SetActive(level >= 9);
	}
}
