/*
 * Maps a build object to a BuildObjectAvailability by its exact runtime type, sending each kind to
 * its own rule method. Most rules check hiding conditions first (disabled data, the Base tent
 * rules, unbuildable structures). They then check the global overrides from creative mode, the
 * debug unlock flag or ignored research. Last, they walk the research requirement list and return
 * LockedByRequirements at the first unmet entry. Results read shared global state in GameManager,
 * DebugCommands and BuildingManager, so the same object can get a different answer from one call
 * to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*
 * Global helper that uses global Unlock criteria to determine availability and visibility
 * for BuildObjects.
 */
public class UnlockManager {
	
	// Determine availability - meat and potatoes
	public static BuildObjectAvailability GetAvailability(System.Object buildObject) {
		if (null == buildObject) {
			return BuildObjectAvailability.None;
		}
		// The comparison is on the exact type, so a subclass of any listed type falls through to
		// the error log and gets None.
		if (buildObject.GetType() == typeof(BuildingType)) {
			return GetBuildingAvailability((BuildingType)buildObject);
		}
		else if (buildObject.GetType() == typeof(StructureType)) {
			return GetStructureAvailability((StructureType)buildObject);
		}
		else if (buildObject.GetType() == typeof(CursorTool)) {
			return GetCursorToolAvailability((CursorTool)buildObject);
		}
		else if (buildObject.GetType() == typeof(FarmingAction)) {
			return GetFarmingActionAvailability((FarmingAction)buildObject);
		}
		else if (buildObject.GetType() == typeof(ItemType)) {
			return GetItemPlacementAvailability((ItemType)buildObject);
		}
		// Unknown types are logged and treated as None rather than throwing.
		Debug.LogError("No availability specified for " + buildObject);
		return BuildObjectAvailability.None;
	}
	
	public static BuildObjectAvailability GetBuildingAvailability(BuildingType t) {
		if (!Data.IsBuildingEnabled(t)) {
			return BuildObjectAvailability.Hidden;
		}
		// Temp rule to group starting tent with other "starting items"
		if (t == BuildingType.Base) {
			// Once one Base exists it is hidden, so this check offers at most one Base.
			if (1 <= BuildingManager.Instance.NumBuildingsOfType(t)) {
				return BuildObjectAvailability.Hidden;
			}
		}
		else {
			// Outside creative mode, every other building stays hidden until a Base exists.
			if (!GameManager.Instance.creativeMode 
			    && 0 == BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base)) {
				return BuildObjectAvailability.Hidden;
			}
		}
		
		// The overrides come after the hiding checks, so even creative mode cannot reveal a
		// disabled building or a second Base.
		if(GameManager.Instance.creativeMode 
		   || DebugCommands.everythingUnlocked 
		   || GameManager.Instance.ignoreResearchRequirements)
		   {
			return BuildObjectAvailability.Available;
		}
		
		// hate having temple specific logic here.
		if (!GameManager.enableBuildTemples) {
			// With temple building off, each temple type is offered without research until one of
			// that type exists, and is hidden after that.
			if (t == BuildingType.FireTemple || t == BuildingType.WaterTemple || t == BuildingType.EarthTemple || t == BuildingType.AirTemple) {
				if (BuildingManager.Instance.NumBuildingsOfType(t) == 0) {
					return BuildObjectAvailability.Available;
				}
				return BuildObjectAvailability.Hidden;
			}
		}
	
		List<Requirement> r = Research.RequirementsForBuilding(t);
		// An empty requirement list leaves the building Available.
		for (int i = 0; i < r.Count; i++) {
			if (!r[i].IsMet()) {
				return BuildObjectAvailability.LockedByRequirements;
			}
		}
		
		return BuildObjectAvailability.Available;
	}
	
	public static BuildObjectAvailability GetStructureAvailability(StructureType t) {
		if (!Structure.IsEnabled(t)) {
			return BuildObjectAvailability.Hidden;
		}
		if (!Structure.IsBuildable(t)) {
			return BuildObjectAvailability.Hidden;
		}
		if(GameManager.Instance.creativeMode 
		   || DebugCommands.everythingUnlocked 
		   || GameManager.Instance.ignoreResearchRequirements)
		{
			return BuildObjectAvailability.Available;
		}
		
		List<Requirement> r = Research.RequirementsForStructure(t);
		foreach (Requirement req in r) {
			if (!req.IsMet()) {
				return BuildObjectAvailability.LockedByRequirements;
			}
		}
		return BuildObjectAvailability.Available;
	}
	
	public static BuildObjectAvailability GetCursorToolAvailability(CursorTool t) 
	{
		// Cursor tools ignore creative mode and research; only the debug flag reveals
		// PaintTerrain.
		if(DebugCommands.everythingUnlocked) {
			return BuildObjectAvailability.Available;
		} else {
			if (t == CursorTool.PaintTerrain) {
				return BuildObjectAvailability.Hidden;
			} else {
				return BuildObjectAvailability.Available;
			}
		}
	}

	public static BuildObjectAvailability GetFarmingActionAvailability(FarmingAction t) {
		// The debug flag is checked before the enabled check, so it also reveals actions for
		// disabled plants; creative mode and ignoreResearchRequirements are not consulted for
		// farming.
		if (DebugCommands.everythingUnlocked) {
			return BuildObjectAvailability.Available;
		}
		
		ItemType planted = Item.PlantedItemFromFarmingAction(t);
		// Actions that plant ItemType.None skip the enabled check.
		if (planted != ItemType.None && !Item.IsEnabled(planted)) {
			return BuildObjectAvailability.Hidden;
		}
		
		List<Requirement> r = Research.RequirementsForItemFarming(t);
		for (int i = 0; i < r.Count; i++) {
			if (!r[i].IsMet()) {
				return BuildObjectAvailability.LockedByRequirements;
			}
		}
		
		return BuildObjectAvailability.Available;
	}

	public static BuildObjectAvailability GetItemPlacementAvailability(ItemType t) {
		if (!Item.IsEnabled(t)) {
			return BuildObjectAvailability.Hidden;
		}
		
		if(GameManager.Instance.creativeMode 
		   || DebugCommands.everythingUnlocked 
		   || GameManager.Instance.ignoreResearchRequirements) {
			return BuildObjectAvailability.Available;
		}
		
		List<Requirement> r = Research.RequirementsForItemCreation(t);
		for (int i = 0; i < r.Count; i++) {
			if (!r[i].IsMet()) {
				return BuildObjectAvailability.LockedByRequirements;
			}
		}
		
		return BuildObjectAvailability.Available;
	}
	
}
