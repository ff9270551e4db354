/*
 * Serializable records for buildings. HiddenBuildingData holds a building type, an x/z position
 * and a property list. BuildingData holds a placed building's ID, type, facing, recipes,
 * production progress, upgrade level and list, and inventory, using short XML attribute and
 * element names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class HiddenBuildingData : PropertyList
{
	[XmlAttribute("t")]
	public BuildingType type;
	[XmlAttribute("x")]
	public int x;
	[XmlAttribute("z")]
	public int z;

	public HiddenBuildingData() { }
}

// This class is used for serialization - buildings are not saved directly
[System.Serializable]
public class BuildingData : PropertyList
{
	[XmlAttribute("id")]
	public uint targetID;
	[XmlAttribute("t")]
	public BuildingType type;
	[XmlAttribute("f")]
	public int facingDir;
	/// <summary>
	/// Fields named as legacy; the current recipe set is kept in currentlyAssignedRecipes.
	/// </summary>
	[XmlAttribute("ar")]
	public string legacyActiveRecipe;
	[XmlArray("ActiveRecipes"), XmlArrayItem("RecipeInstance")]
	public List<RecipeInstanceData> currentlyAssignedRecipes;
	public RecipeInstanceData recipeInstance;
	[XmlAttribute("ps")]
	public string legacyProductionState;
	[XmlAttribute("lv")]
	public int upgradeLevel;
	[XmlAttribute("p")]
	public float productionProgress;
	[XmlArray("i"), XmlArrayItem("s")]
	public List<ItemSlot> inventory;
	/// <summary>
	/// Set to "1" for a construction site; BlockData.RestoreBlockObjects compares against exactly
	/// that string.
	/// </summary>
	[XmlAttribute("c")]
	public string isConstruction;
	[XmlArray("upgrades"), XmlArrayItem("upgrade")]
	public List<RecipeCount> upgradeList;

public BuildingData() { }
}
