/*
 * Base class for what the cursor does when a building, structure, item, tool or farming action is
 * selected. Assign maps the selected value's runtime type to a concrete subclass. The Calc methods
 * fill derived state: preview type, action position, extra structures and total build cost.
 * OnActionDown and OnActionHold pass the action to CustomCursor.PerformCursorAction. Subclasses
 * override the virtual hooks, whose defaults do nothing or return null, None or false.
 * DerivedDataClear resets the derived state, and Clear also drops the mode flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class CursorAction
{
	public bool isSpecifiedPathMode;
	public PreviewType derivedPreviewType;
	public SelectionResult selectionResult;
	public InvalidReason invalidReason;
	public int structurePreviewCount;
	public ItemList totalBuildCost;
	public List<AdditionalStructure> additionalStructures;
	public bool hasActionPos;
	public GridPos actionPos;
	public bool isTargetingAction;
	/// <summary>
	/// Shortcuts that read the singletons on every access.
	/// </summary>
	protected CustomCursor c => CustomCursor.Instance;
	protected BlockManager bm => BlockManager.Instance;
	public CursorAction()
	{
		Init();
	}
	/// <summary>
	/// Allocates the reusable collections; the clear methods empty them rather than replacing them.
	/// </summary>
	protected void Init()
	{
		totalBuildCost = new ItemList();
		additionalStructures = new List<AdditionalStructure>();
	}
    public virtual object Value()
    {
        return null;
    }

    public virtual object SecondaryActionValue()
    {
        return null;
    }
    public void Clear()
	{
		InternalClear();
	}
	/// <summary>
	/// Subclasses that keep extra state extend this, and Clear always routes through it.
	/// </summary>
	protected virtual void InternalClear()
	{
		isSpecifiedPathMode = false;
		isTargetingAction = false;
		DerivedDataClear();
	}
	public void DerivedDataClear()
	{
		selectionResult = SelectionResult.None;
		derivedPreviewType = PreviewType.None;
		additionalStructures.Clear();
		totalBuildCost.Clear();
		structurePreviewCount = 0;
	}
	public virtual void CalcAdditionalStructures()
	{
		additionalStructures.Clear();
	}
	/// <summary>
	/// Only ever sets isValid to false, for positions whose block has a scaffold-blocking entity;
	/// positions with no block are left unchanged.
	/// </summary>
	public void CalcAdditionalStructureValidity()
	{
		foreach (AdditionalStructure additionalStructure in additionalStructures)
		{
			Block block = BlockManager.Instance.GetBlock(additionalStructure.position);
			if ((Object)null != (Object)block && block.HasScaffoldBlockingEntity())
			{
				additionalStructure.isValid = false;
			}
		}
	}
	public virtual void OnAltCursorPressed()
	{
	}
	protected virtual void PerformCalcTotalBuildCost()
	{
	}
	/// <summary>
	/// Starts from zero each time and stays empty until Crafting costs are ready. While a path is
	/// being dragged, only planner items that are valid or replacing are priced, and the subclass
	/// hook is skipped. Otherwise the subclass adds its own cost. Additional structures are added
	/// in both cases. Example: three valid path items plus one additional structure sum four cached
	/// structure costs.
	/// </summary>
	public void CalcTotalBuildCost()
	{
		totalBuildCost.Clear();
		if (!Crafting.AreCostsInitialized)
		{
			return;
		}
		if (c.IsDraggingPathTool())
		{
			foreach (PathPlannerItem pathPlannerItem in CustomCursor.Instance.pathPlannerItems)
			{
				if (pathPlannerItem.layerResult == StructureLayerResult.DefaultValid || pathPlannerItem.layerResult == StructureLayerResult.Replace)
				{
					totalBuildCost.AddList(Crafting.GetCachedStructureCost(pathPlannerItem.type));
				}
			}
		}
		else
		{
			PerformCalcTotalBuildCost();
		}
		for (int j = 0; j < additionalStructures.Count; j++)
		{
			totalBuildCost.AddList(Crafting.GetCachedStructureCost(additionalStructures[j].structureType));
		}
	}
	public virtual string GetHeader()
	{
		return TextDisplay.GetLabel(Value());
	}
    public virtual string AltCursorLabel()
    {
        return null;
    }
    public virtual string Label()
    {
        return TextDisplay.GetLabel(Value());
    }
    public void CalcPreviewType()
	{
		derivedPreviewType = BasePreviewType();
	}
	protected virtual PreviewType BasePreviewType()
	{
		return PreviewType.None;
	}
	/// <summary>
	/// hasActionPos is reset first, so an unassigned target leaves no stale position for
	/// GetActionBlock to use.
	/// </summary>
	public void CalcPrimaryActionPos(CursorTarget target)
	{
		hasActionPos = false;
		if (target.isAssigned)
		{
			hasActionPos = true;
			actionPos = target.actionPosition;
		}
	}
	public void CalcSecondaryActionPos(CursorTarget highlighted)
	{
		hasActionPos = false;
		if (highlighted.isAssigned)
		{
			hasActionPos = true;
			PerformCalcSecondaryActionPos(highlighted);
		}
	}
	/// <summary>
	/// Uses the target's action position when it has an action block, otherwise the raw hit
	/// position.
	/// </summary>
	protected virtual void PerformCalcSecondaryActionPos(CursorTarget highlighted)
	{
		highlighted.GetActionBlock();
		if ((Object)null != (Object)highlighted.GetActionBlock())
		{
			actionPos = highlighted.actionPosition;
		}
		else
		{
			actionPos = highlighted.hitPos;
		}
	}
	public Block GetActionBlock()
	{
		if (!hasActionPos)
		{
			return null;
		}
		return BlockManager.Instance.GetBlock(actionPos);
	}
	/// <summary>
	/// Ignore counts as valid, just like None; every other reason makes the action invalid.
	/// </summary>
	public bool IsInvalid()
	{
		if (invalidReason != InvalidReason.None)
		{
			return invalidReason != InvalidReason.Ignore;
		}
		return false;
	}
	public virtual bool IsAffectedByCursorSize()
	{
		return false;
	}
	/// <summary>
	/// Records where the press started, performs the action, then sets the cursor entity to ignore.
	/// </summary>
	public virtual void OnActionDown()
	{
		c.firstBlockPosition = c.highlightedActionPos;
		c.PerformCursorAction(this);
		c.SetCursorEntityAsIgnore();
	}
	/// <summary>
	/// Repeats the action without resetting firstBlockPosition, so the starting point of the press
	/// is kept.
	/// </summary>
	public virtual void OnActionHold()
	{
		c.PerformCursorAction(this);
		c.SetCursorEntityAsIgnore();
	}
	public virtual void OnActionRelease()
	{
	}
	/// <summary>
	/// Creates every pending additional structure, then empties the list so a second call does not
	/// create them again.
	/// </summary>
	public virtual void Perform()
	{
		foreach (AdditionalStructure additionalStructure in additionalStructures)
		{
			BlockManager.Instance.CreateSecondaryStructure(additionalStructure.structureType, additionalStructure.position, additionalStructure.facingDir);
		}
		additionalStructures.Clear();
	}
	public virtual Sprite IconSprite()
	{
		return IconManager.GetSprite(Value());
	}
	public virtual bool ShowsActionStatusBar()
	{
		return true;
	}
	/// <summary>
	/// Picks the subclass by exact runtime type. Conveyor and agent item types place workers, while
	/// other items place admin resources. Null or unrecognized values give null.
	/// </summary>
	public static CursorAction Assign(object value)
	{
		if (value == null)
		{
			return null;
		}
		if (value.GetType() == typeof(BuildingType))
		{
			return new CursorActionCreateBuilding((BuildingType)value);
		}
		if (value.GetType() == typeof(StructureType))
		{
			return new CursorActionCreateStructure((StructureType)value);
		}
		if (value.GetType() == typeof(ItemType))
		{
			ItemType val = (ItemType)value;
			if (Item.IsConveyor(val) || Item.IsItemAgent(val))
			{
				return new CursorActionPlaceWorker(val);
			}
			return new CursorActionPlaceAdminResources(val);
		}
		if (value.GetType() == typeof(CursorTool))
		{
			return new CursorActionTool((CursorTool)value);
		}
		if (value.GetType() == typeof(FarmingAction))
		{
			return new CursorActionFarming((FarmingAction)value);
		}
		return null;
	}
	/// <summary>
	/// By default only layer 9 allows raycasts; every other layer, listed or not, is refused.
	/// </summary>
	public virtual bool AllowLayerRaycasts(int testLayer)
	{
		switch (testLayer)
		{
		case 9:
			return true;
		case 8:
			return false;
		case 12:
			return false;
		case 10:
			return false;
		default:
			return false;
		}
	}
	public virtual InvalidReason TargetActionResult(CursorTarget target)
	{
		return TileActionResult(actionPos);
	}
	public virtual InvalidReason PreviewTileActionResult(GridPos testPos)
	{
		return TileActionResult(testPos);
	}
	/// <summary>
	/// Default tile validity only checks that the tile's x/z column has been purchased.
	/// </summary>
	public virtual InvalidReason TileActionResult(GridPos testPos)
	{
		if (TerrainManager.HasPurchased(testPos.x, testPos.z))
		{
			return InvalidReason.None;
		}
		return InvalidReason.TerrainNotPurchasedYet;
	}
	public virtual void LoadPreview()
	{
	}
	public virtual void UpdatePreviewDisplay()
	{
		c.cursorPreview.PositionMovePreview();
	}
	public virtual void DrawActionHighlights(TileHighlightManager hm)
	{
	}
	public virtual void CalcPotentialLinks()
	{
	}
	/// <summary>
	/// Checks every foundation tile first and returns the first failure, then requires every
	/// occupied tile to be unoccupied, passing ignoreBuilding to each occupancy test.
	/// </summary>
	protected static InvalidReason BuildingPlacementValidity(BuildingType movedBuildingType, GridPos position, int placeDir, Building ignoreBuilding)
	{
		foreach (GridPos foundationPos in Building.FoundationPositions(movedBuildingType, position, placeDir))
		{
			InvalidReason invalidReason = BuildingFoundationResult(foundationPos, movedBuildingType, ignoreBuilding);
			if (invalidReason != InvalidReason.None)
			{
				return invalidReason;
			}
		}
		foreach (GridPos occupiedPos in Building.OccupyingPositions(movedBuildingType, position, placeDir))
		{
			if (!BlockManager.Instance.IsUnoccupied(occupiedPos, ignoreBuilding))
			{
				return InvalidReason.BuildingBlocked;
			}
		}
		return InvalidReason.None;
	}
	/// <summary>
	/// The order of the checks decides which reason is reported: unpurchased terrain first, then
	/// occupancy, then the terrain test for the building type.
	/// </summary>
	protected static InvalidReason BuildingFoundationResult(GridPos testPos, BuildingType buildingType, Building ignoreBuilding)
	{
		if (!TerrainManager.HasPurchased(testPos.x, testPos.z))
		{
			return InvalidReason.TerrainNotPurchasedYet;
		}
		if (!BlockManager.Instance.IsUnoccupied(testPos, ignoreBuilding))
		{
			return InvalidReason.BuildingBlocked;
		}
		InvalidReason invalidReason = BlockManager.BuildResultTerrainTest(buildingType, testPos);
		if (invalidReason != InvalidReason.None)
		{
			return invalidReason;
		}
		return InvalidReason.None;
	}
	public virtual void CalcStaticAreasOfEffect(TileHighlightManager hm)
	{
	}
}
