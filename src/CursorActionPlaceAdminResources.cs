/*
 * Places resources of one item type across the cursor's radius. The cost and the placing both go
 * through the shared placeResourceTool with the same item, action position and radius, while each
 * tile's validity comes from PlaceResourceTool.PlaceResourceResult.
 */
using UnityEngine;

/// <summary>
/// Places fully grown natural resources, such as trees, ore or fish, over the tool's radius.
/// </summary>
public class CursorActionPlaceAdminResources : CursorAction
{
	public ItemType itemType;

	public CursorActionPlaceAdminResources(ItemType itemType)
	{
		this.itemType = itemType;
	}

	public override object Value()
	{
		return itemType;
	}

	protected override PreviewType BasePreviewType()
	{
		return PreviewType.Default;
	}

	public override bool IsAffectedByCursorSize()
	{
		return true;
	}

	public override bool AllowLayerRaycasts(int testLayer)
	{
		// Fish are placed on the water surface.
		if (itemType == ItemType.Fish && testLayer == 12)
		{
			return true;
		}
		return base.AllowLayerRaycasts(testLayer);
	}

	protected override void PerformCalcTotalBuildCost()
	{
		// The tool's currentCost is read only after LoadState has set the tool up for this item,
		// position and radius.
		c.placeResourceTool.LoadState(itemType, actionPos, c.cursorToolRadius);
		totalBuildCost.AddList(c.placeResourceTool.currentCost);
	}

	public override InvalidReason TileActionResult(GridPos testPos)
	{
		return PlaceResourceTool.PlaceResourceResult(itemType, testPos);
	}

	public override void Perform()
	{
		c.placeResourceTool.PerformAction(itemType, actionPos, c.cursorToolRadius);
		base.Perform();
	}

	public override void DrawActionHighlights(TileHighlightManager hm)
	{
		hm.DrawPlaceResourceHighlightsForCursor();
	}
}
