using UnityEngine;

/// <summary>
/// Places a building of one type at the cursor, facing the cursor direction, and charges its cost.
/// </summary>
public class CursorActionCreateBuilding : CursorAction
{
	public BuildingType buildingType;

	public CursorActionCreateBuilding(BuildingType buildingType)
	{
		this.buildingType = buildingType;
	}

	public override object Value()
	{
		return buildingType;
	}

	protected override PreviewType BasePreviewType()
	{
		return PreviewType.Default;
	}

	protected override void PerformCalcTotalBuildCost()
	{
		totalBuildCost.AddList(Crafting.GetCachedBuildingCost(buildingType));
	}

	/// <summary>
	/// Every foundation tile must be bought, free and buildable, the footprint unobstructed, and
	/// the ground even enough to carry the building.
	/// </summary>
	public override InvalidReason TargetActionResult(CursorTarget target)
	{
		InvalidReason result = BuildingPlacementValidity(buildingType, actionPos, c.derivedPlacementDir, null);
		if (result != InvalidReason.None)
		{
			return result;
		}
		if (!bm.IsRepositionTargetFoundationSupported(buildingType, actionPos, c.derivedPlacementDir))
		{
			return InvalidReason.UnevenTerrain;
		}
		return InvalidReason.None;
	}

	public override InvalidReason PreviewTileActionResult(GridPos testPos)
	{
		// Buildings that float may stand on uneven ground at sea level.
		if ((!Building.CanFloatOnWater(buildingType) || testPos.y > BlockManager.seaLevelBlockY) && TileHighlightManager.SkipHighlightDueToUnevenFillState(testPos))
		{
			return InvalidReason.UnevenTerrain;
		}
		return TileActionResult(testPos);
	}

	public override InvalidReason TileActionResult(GridPos testPos)
	{
		return BuildingFoundationResult(testPos, buildingType, null);
	}

	public override void Perform()
	{
		bm.CreateBuildingFromCursor(buildingType, actionPos, c.derivedPlacementDir);
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.SubtractFromShared(totalBuildCost);
		}
		base.Perform();
		c.TestBuildCursorCancel();
	}

	public override void LoadPreview()
	{
		c.cursorPreview.LoadBuildingPreview(buildingType);
	}

	public override void UpdatePreviewDisplay()
	{
		c.cursorPreview.PositionBuildPreview(Building.RenderOffset(buildingType));
	}

	public override void DrawActionHighlights(TileHighlightManager hm)
	{
		hm.DrawHighlightsForPlaceBuilding(buildingType);
	}

	public override void CalcPotentialLinks()
	{
		c.CalcPotentialCursorLinks(buildingType, c.highlightedActionPos);
	}

	public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
	{
		hm.CalcStaticAreasOfEffect(buildingType);
	}
}
