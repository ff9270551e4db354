/*
 * Each tool use goes through the cursor's shared farmingActionTool. The cost step loads the tool
 * with the action, position and radius, then copies its currentCost. Perform asks the same tool to
 * act over that radius before the base step runs.
 */
using UnityEngine;

/// <summary>
/// Plants, waters or fertilises the tiles under the cursor, over the tool's radius, charging per
/// tile acted on.
/// </summary>
public class CursorActionFarming : CursorAction
{
	public FarmingAction farmingAction;

	public CursorActionFarming(FarmingAction farmingAction)
	{
		this.farmingAction = farmingAction;
	}

	public override object Value()
	{
		return farmingAction;
	}

	protected override PreviewType BasePreviewType()
	{
		return PreviewType.Default;
	}

	public override bool IsAffectedByCursorSize()
	{
		return true;
	}

	protected override void PerformCalcTotalBuildCost()
	{
		c.farmingActionTool.LoadState(farmingAction, actionPos, c.cursorToolRadius);
		totalBuildCost.AddList(c.farmingActionTool.currentCost);
	}

	public override InvalidReason TileActionResult(GridPos testPos)
	{
		return FarmingActionTool.FarmingResult(farmingAction, testPos);
	}

	public override void Perform()
	{
		c.farmingActionTool.PerformAction(farmingAction, actionPos, c.cursorToolRadius);
		base.Perform();
	}

	public override void DrawActionHighlights(TileHighlightManager hm)
	{
		// Only watering shows the Hydrated highlight; the other actions draw default flat tiles
		// over the same radius.
		HighlightType highlight = farmingAction == FarmingAction.ApplyWater ? HighlightType.Hydrated : HighlightType.Default;
		hm.DrawFlatPreviewTiles(c.highlightedActionPos, c.cursorToolRadius, highlight);
	}

	public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
	{
		hm.StaticFlagPlantingTargets(Item.PlantedItemFromFarmingAction(farmingAction));
	}
}
