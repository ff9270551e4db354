using UnityEngine;

/// <summary>
/// Places structures of one type: a single one on click, or a whole planned path when paths,
/// belts and pipes are dragged. Supports the plan needs are built too, and the cost is charged.
/// </summary>
public class CursorActionCreateStructure : CursorAction
{
	public StructureType structureType;
	public StructureCursorType structureCursorType;

	public CursorActionCreateStructure(StructureType structureType)
	{
		this.structureType = structureType;
		if (Structure.UsesPipeCursor(structureType))
		{
			structureCursorType = StructureCursorType.Pipe;
		}
		else if (Structure.UsesBlockCursor(structureType))
		{
			structureCursorType = StructureCursorType.Block;
		}
		else
		{
			structureCursorType = StructureCursorType.Default;
		}
	}

	public override object Value()
	{
		return structureType;
	}

	private bool IsDragPlaced()
	{
		return Structure.IsPath(structureType) || Structure.UsesPipeCursor(structureType) || Structure.UsesSpecifiedPathDirCursor(structureType);
	}

	protected override PreviewType BasePreviewType()
	{
		return IsDragPlaced() ? PreviewType.BuildPath : PreviewType.Default;
	}

	public override bool AllowLayerRaycasts(int testLayer)
	{
		// Paths are laid onto existing paths and rails as well.
		if (IsDragPlaced() && testLayer == 8)
		{
			return true;
		}
		return base.AllowLayerRaycasts(testLayer);
	}

	protected override void PerformCalcTotalBuildCost()
	{
		totalBuildCost.AddList(Crafting.GetCachedStructureCost(structureType));
	}

	/// <summary>
	/// For a single placement; a dragged plan is judged piece by piece by the cursor.
	/// </summary>
	public override InvalidReason TargetActionResult(CursorTarget target)
	{
		InvalidReason result = TileActionResult(actionPos);
		if (result != InvalidReason.None)
		{
			return result;
		}
		Block block = bm.GetBlock(actionPos);
		if (null != block)
		{
			StructureLayerResult layerResult = block.LayerResultForPotentialStructure(structureType);
			if (layerResult == StructureLayerResult.Block)
			{
				return InvalidReason.BuildingBlocked;
			}
			if (layerResult == StructureLayerResult.Ignore)
			{
				return InvalidReason.Ignore;
			}
		}
		if (!Structure.CanBePlacedMidair(structureType) && Structure.CalcFoundationStateForStructure(structureType, bm.FoundationDataForPos(actionPos).fillState) != PathValidity.Valid)
		{
			return InvalidReason.SteepTerrain;
		}
		return CustomCursor.BuildOnOccupiedNodeResult(structureType, actionPos);
	}

	/// <summary>
	/// Dragged structures start a plan on press and are built on release; others are built at
	/// once.
	/// </summary>
	public override void OnActionDown()
	{
		if (derivedPreviewType != PreviewType.BuildPath)
		{
			base.OnActionDown();
			return;
		}
		c.firstBlockPosition = c.highlightedActionPos;
		c.structureDragDirection = StructureDragDirection.Origin;
		if (Structure.UsesPipeCursor(structureType))
		{
			c.AssignPlannerLockedAxis();
		}
	}

	public override void OnActionHold()
	{
		if (derivedPreviewType != PreviewType.BuildPath)
		{
			base.OnActionHold();
		}
	}

	public override void Perform()
	{
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.SubtractFromShared(totalBuildCost);
		}
		// supports first, so the pieces above find their foundation
		base.Perform();
		if (c.IsDraggingPathTool())
		{
			AutoPathType cursorPathType = c.pathType;
			foreach (PathPlannerItem item in c.pathPlannerItems)
			{
				bool append = item.layerResult == StructureLayerResult.Append;
				if (item.invalidReason != InvalidReason.None || (item.layerResult != StructureLayerResult.DefaultValid && item.layerResult != StructureLayerResult.Replace && !append))
				{
					continue;
				}
				int facingDir = item.facingDir;
				if (item.pathDir >= 0)
				{
					// straight and corner pieces take their shape from the planned rotation
					PathEvaluation eval = MultiPath.GetPathEvaluation(item.type, item.position, item.pathDir);
					c.pathType = eval.pathType;
					facingDir = eval.placeDir;
				}
				// pipes open the sides the plan runs through; an appended piece joins the pipe already there
				Structure placed = append ? bm.GetBlock(item.position).pathStructure : bm.CreateStructure(item.type, item.position, facingDir);
				if (null != placed)
				{
					placed.AddPipeDir(item.inletDir, item.outletDir);
					if (append)
					{
						// nothing new beside it may queue it: its opened sides are drawn and joined now
						bm.UpdateMetadataNear(placed.block);
					}
				}
			}
			c.pathType = cursorPathType;
		}
		else
		{
			bm.CreateStructure(structureType, actionPos, c.derivedPlacementDir);
		}
		bm.ProcessMetadataQueue();
	}

	public override void LoadPreview()
	{
		if (c.IsPlacingSingleSpecifiedPathDir())
		{
			c.cursorPreview.LoadManualPathPrefab(structureType, c.pathType, c.pathDir);
			return;
		}
		c.cursorPreview.LoadPrimaryStructurePreview(structureType);
	}

	public override void UpdatePreviewDisplay()
	{
		c.cursorPreview.PositionBuildPreview(Structure.GetNavOffset(structureType));
	}

	public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
	{
		if (structureType == StructureType.FarmTile)
		{
			hm.CalcStaticAreasOfEffect(BuildingType.Farm);
		}
		else if (structureType == StructureType.TreePlanter)
		{
			hm.CalcStaticAreasOfEffect(BuildingType.Forester);
		}
	}
}
