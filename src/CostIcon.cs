/*
 * Shows one item cost as a sprite with a count label formatted by item type, coloured white or red
 * for affordability, and opens the item tooltip on hover. The source flags and target are set by
 * the code that builds the icon and read by CostGrid when recolouring.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class CostIcon : ItemIcon {
    public Text textLabel;
    public int count;

    /// <summary>
    /// Takes priority over isSourcedFromPlayerInventory in CostGrid.UpdateAffordability, where such
    /// icons always show as affordable.
    /// </summary>
    public bool isSourcedFromPowerMeters;
    public bool isSourcedFromPlayerInventory;
    public BehaviorTarget sourceBehaviorTarget;

    public void LoadCost(ItemCount cost) {
        loadedItem = cost.itemType;
        count = cost.count;
        itemIcon.sprite = IconManager.SpriteForItem(cost.itemType);

        // The order of these checks matters. The listed types show the raw count, so
        // UtilityManaPower 5 reads "5" while an unlisted utility is blanked below. FilterFuel 1
        // reads "1" even though other filters with a count of 1 or less show nothing. Remaining
        // costs, such as 1500, go through CompressedNumber.
        if (cost.itemType == ItemType.UtilityPopulationSize || 
            cost.itemType == ItemType.UtilityHappiness ||
            cost.itemType == ItemType.UtilityManaPower || cost.itemType == ItemType.UtilityBuildProgress ||
            cost.itemType == ItemType.FilterSchoolKnowledge || cost.itemType == ItemType.FilterFuel || 
            cost.itemType == ItemType.UtilityNearbyWater ||
            cost.itemType == ItemType.UtilityNearbyFishingTiles ||
            cost.itemType == ItemType.UtilityElementalFirePower ||
            cost.itemType == ItemType.UtilityElementalWaterPower ||
            cost.itemType == ItemType.UtilityElementalEarthPower ||
            cost.itemType == ItemType.UtilityElementalAirPower
            ) {
            textLabel.text = cost.count.ToString();
        } else if (cost.itemType == ItemType.UtilityProductionTime) {
            textLabel.text = TextDisplay.FormatTimeShort(cost.count);
        } else if (Item.IsUpgrade(cost.itemType) || Item.IsItemAgent(cost.itemType) || Item.IsUtility(cost.itemType) ||
            Item.IsResearch(cost.itemType) || Item.IsConveyor(cost.itemType)) {
            textLabel.text = string.Empty;
        } else if (Item.IsFilter(cost.itemType) && cost.count <= 1) {
            textLabel.text = string.Empty;
        } else {
            textLabel.text = TextDisplay.CompressedNumber(cost.count);
        }
    }

    public void SetAffordableState(bool affordable) {
        if (affordable) {
            textLabel.color = Color.white;
        } else {
            textLabel.color = Color.red;
        }
    }

    public override void OnHover() {
        base.OnHover();
        Menu.Instance.itemTooltipPanel.ShowItem(loadedItem, sourceBehaviorTarget);
    }

    public override void OnHoverOut() {
        base.OnHoverOut();
        Menu.Instance.itemTooltipPanel.Hide();
    }

    public override string ToString() {
        return string.Format("[CostIcon] {0} {1}", loadedItem, textLabel.text);
    }
}
