/*
 * A list button that loads a building, structure, item or cursor tool into its text and icon. When
 * a costGrid is assigned, it shows the cached player cost and makes this button the grid's click
 * responder. Every loader stores the loaded value in loadedObject; LoadItem also sets loadedItem,
 * tolerates a missing buttonText and hides the icon for None.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItem : ListButton
{
    public CostGrid costGrid;

    //the item this button will build on press
    public ItemType loadedItem;

    protected override void Awake()
    {
        base.Awake();
        // The cost grid is optional, so every use of it checks for null first.
        if (null != costGrid)
        {
            costGrid.clickResponder = this;
        }
    }

    public virtual void LoadBuilding(BuildingType t) {
        buttonText.text = TextDisplay.LabelForBuilding(t);
        iconImage.sprite = IconManager.SpriteForBuilding(t);
        if (null != costGrid)
        {
            costGrid.LoadPlayerCost(Crafting.GetCachedBuildingCost(t));
        }
        loadedObject = t;
    }

    public virtual void LoadStructure(StructureType t)
    {
        buttonText.text = TextDisplay.LabelForStructureType(t);
        iconImage.sprite = Data.Instance.scriptableStructureDefs[t].icon;
        if (null != costGrid)
        {
            costGrid.LoadPlayerCost(Crafting.GetCachedStructureCost(t));
        }
        loadedObject = t;
    }

    public virtual void LoadItem(ItemType t)
    {
        if (null != buttonText)
        {
            buttonText.text = TextDisplay.LabelForItem(t);
        }
        iconImage.sprite = IconManager.SpriteForItem(t);
        loadedItem = t;
        loadedObject = t;
        // Hides the icon when the item is None.
        iconImage.enabled = (t != ItemType.None);
    }

    public virtual void LoadCursorTool(CursorTool t)
    {
        buttonText.text = TextDisplay.GetLabel(t);
        iconImage.sprite = IconManager.SpriteForCursorTool(t);
        if (null != costGrid)
        {
            costGrid.LoadPlayerCost(Crafting.GetCachedCursorToolCost(t));
        }
        loadedObject = t;
    }
}
