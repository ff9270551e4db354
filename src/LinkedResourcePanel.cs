/*
 * Shows what a building is linked to as icons in costGrid, with a label that summarises the
 * effect. Linked resources fill the grid from an item list. A fishery's label shows the resource
 * count times the per-tile bonus as a percentage; buildings that absorb water show their water
 * multiplier. Building links show one icon per linked building type with a count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LinkedResourcePanel : MenuPanel
{
    public Image buildingIcon;
    public Text label;
    public CostGrid costGrid;

    public void ShowLinkedResources(BuildingType t, ItemList linkedResources) {
        Show();
        buildingIcon.sprite = IconManager.SpriteForBuilding(t);
        costGrid.Clear();
        costGrid.LoadItemList(linkedResources);

        if (t == BuildingType.Fishery) {
            // Clamped to 0..1, so any product above 1 shows as 100%.
            float p = Mathf.Clamp01(linkedResources.Count() * Data.FisheryBonusPerWaterTile);
            label.text = TextDisplay.FormattedKeyValue("FishingBaselineSpeed", TextDisplay.Percent(p));
        } else if (Building.CanAbsorbWater(t)) {
            // Only the linked items of type UtilityNearbyWater feed the multiplier.
            float p = Building.GetAbsorbWaterMultiplier(t, linkedResources.Count(ItemType.UtilityNearbyWater));
            label.text = TextDisplay.FormattedKeyValue("WaterIntakeSpeed", TextDisplay.Percent(p));
        } else {
            label.text = TextDisplay.Text("LinkedTo");
        }

        // Turning off raycasting keeps these icons from catching hover or clicks.
        foreach (CostIcon icon in costGrid.dynamicIcons) {
            icon.itemIcon.raycastTarget = false;
        }
    }

    public void ShowBuildingLinks(BuildingType t, DictionarySet<BuildingType, Building> linkedEntities) {
        Show();
        buildingIcon.sprite = IconManager.SpriteForBuilding(t);
        costGrid.Clear();
        label.text = TextDisplay.Text("LinkedTo");
        costGrid.Clear();
        // One icon per linked building type, labelled with how many buildings of that type are in
        // its set.
        foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in linkedEntities.dictionary)
        {
            CostIcon icon = costGrid.AddIcon();
            icon.itemIcon.sprite = IconManager.SpriteForBuilding(kvp.Key);
            icon.textLabel.text = kvp.Value.Count.ToString();
            icon.itemIcon.raycastTarget = false;
        }
    }
}
