/*
 * Implements one cursor action per CursorTool value: selection, terrain raise, lower and flatten,
 * water, grass, terrain paint, resource and block removal, moving buildings, cancel and camera
 * look. Each hook (label, preview type, validity, cost, preview, highlights, raycast layers,
 * perform) branches on cursorTool, so the value set in Assign drives all behaviour. A press runs
 * OnActionDown, which checks selectionResult, stores the press position and a hold height in the
 * shared cursor object c, and then asks c to perform the action. While the button is held,
 * OnActionHold repeats Perform for holdable tools. Terrain and removal costs come from c's
 * terrainModificationTool and removeResourceTool, whose state is reloaded on every cost
 * calculation.
 */
using System;
using UnityEngine;

public class CursorActionTool : CursorAction
{
	public CursorActionTool(CursorTool t)
	{
		// Init runs before Assign so that InternalClear and the isHoldable update in Assign act on
		// an initialised base action.
		this.Init();
		this.Assign(t);
	}

	/// <summary>
	/// Switches the tool in place. InternalClear sets cursorTool to None first, and the new tool
	/// replaces it. isHoldable is cached here so OnActionHold does not test the tool list every
	/// frame.
	/// </summary>
	public void Assign(CursorTool type)
	{
		this.InternalClear();
		this.cursorTool = type;
		this.isHoldable = CursorActionTool.ShouldPerformActionOnHold(this.cursorTool);
	}

	public override object Value()
	{
		return this.cursorTool;
	}

	/// <summary>
	/// In targeting mode the text follows c.displayedPreviewType: sensor offset, add or remove
	/// logic link, and any other targeting preview shows the generic command text. Without
	/// targeting it shows the tool's short label.
	/// </summary>
	public override string Label()
	{
		if (this.isTargetingAction)
		{
			if (this.c.displayedPreviewType == PreviewType.SelectSensorOffset)
			{
				return TextDisplay.Text("Offset");
			}
			if (this.c.displayedPreviewType == PreviewType.AddLogicLink)
			{
				return TextDisplay.Text("HighlightMessageAddLogicLink");
			}
			if (this.c.displayedPreviewType == PreviewType.RemoveLogicLink)
			{
				return TextDisplay.Text("HighlightMessageRemoveLogicLink");
			}
			return TextDisplay.Text("IssueCommand");
		}
		else
		{
			return TextDisplay.ShortLabelForTool(this.cursorTool);
		}
	}

	public override bool IsAffectedByCursorSize()
	{
		// These nine area tools scale with c.cursorToolRadius. Tools not listed here act on a
		// single target.
		return this.cursorTool == CursorTool.BlockDown || this.cursorTool == CursorTool.BlockUp || this.cursorTool == CursorTool.CutGrass || this.cursorTool == CursorTool.GrowGrass || this.cursorTool == CursorTool.FlattenDown || this.cursorTool == CursorTool.FlattenUp || this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter || this.cursorTool == CursorTool.RemoveResource;
	}

	/// <summary>
	/// Chooses actionPos for this tool from the highlight. If there is no action block, hitPos is
	/// used. The removal tools use actionPosition only when the block carries a path or overlay
	/// structure and fall back to hitPos otherwise. Every other tool uses actionPosition whenever
	/// an action block exists.
	/// </summary>
	protected override void PerformCalcSecondaryActionPos(CursorTarget highlighted)
	{
		Block actionBlock = highlighted.GetActionBlock();
		if (null != actionBlock)
		{
			if (this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter)
			{
				if (null != actionBlock.pathStructure)
				{
					this.actionPos = highlighted.actionPosition;
				}
				else if (null != actionBlock.overlayStructure)
				{
					this.actionPos = highlighted.actionPosition;
				}
				else
				{
					this.actionPos = highlighted.hitPos;
				}
			}
			else
			{
				this.actionPos = highlighted.actionPosition;
			}
		}
		else
		{
			this.actionPos = highlighted.hitPos;
		}
	}

	protected override PreviewType BasePreviewType()
	{
		// Only Select derives its own preview. Targeting asks c for the matching targeting
		// preview, purchasable terrain gives RevealTerrain, and anything else is Default. Other
		// tools use the base preview.
		if (this.cursorTool == CursorTool.Select)
		{
			if (this.isTargetingAction)
			{
				return this.c.TargetingActionFromHighlight();
			}
			if (this.c.highlightedTarget.terrainContainer != null && this.c.highlightedTarget.terrainContainer.isPurchaseable)
			{
				return PreviewType.RevealTerrain;
			}
			return PreviewType.Default;
		}
		else
		{
			return base.BasePreviewType();
		}
	}

	/// <summary>
	/// Returns null when the tool has no alternate. Only RemoveBlock and RemoveBlockFilter have
	/// one.
	/// </summary>
	public override string AltCursorLabel()
	{
		CursorTool cursorTool = this.AltToolType(this.cursorTool);
		if (CursorTool.None != cursorTool)
		{
			return TextDisplay.ShortLabelForTool(cursorTool);
		}
		return null;
	}

	protected override void InternalClear()
	{
		base.InternalClear();
		this.cursorTool = CursorTool.None;
	}

	/// <summary>
	/// Maps RemoveBlock and RemoveBlockFilter to each other and every other tool to None.
	/// </summary>
	public CursorTool AltToolType(CursorTool testType)
	{
		if (testType == CursorTool.RemoveBlock)
		{
			return CursorTool.RemoveBlockFilter;
		}
		if (testType != CursorTool.RemoveBlockFilter)
		{
			return CursorTool.None;
		}
		return CursorTool.RemoveBlock;
	}

	public override void OnActionDown()
	{
		// Invalid presses do nothing: no press position or hold height is stored and the action is
		// not performed.
		if (this.selectionResult != SelectionResult.Valid)
		{
			return;
		}
		// The press position is recorded before the action runs so later steps can refer to where
		// the press started.
		this.c.firstBlockPosition = this.c.highlightedActionPos;
		// The hold height is fixed at press time so that repeated Perform calls while held work
		// toward one level. BlockUp uses the create height, BlockDown the remove height, FlattenUp
		// the terrain's globalMax and FlattenDown its globalMin at the pressed position.
		if (this.cursorTool == CursorTool.BlockUp)
		{
			this.c.holdHeightRestriction = this.c.targetCreateTerrainHeight;
		}
		else if (this.cursorTool == CursorTool.BlockDown)
		{
			this.c.holdHeightRestriction = this.c.targetRemoveTerrainHeight;
		}
		else if (this.cursorTool == CursorTool.FlattenUp)
		{
			this.c.holdHeightRestriction = this.bm.GetTerrain(this.c.highlightedActionPos).globalMax;
		}
		else if (this.cursorTool == CursorTool.FlattenDown)
		{
			this.c.holdHeightRestriction = this.bm.GetTerrain(this.c.highlightedActionPos).globalMin;
		}
		else if (this.cursorTool == CursorTool.RemoveBlockFilter)
		{
			// The filtered removal forwards the press to removeResourceTool before the action is
			// performed.
			this.c.removeResourceTool.OnActionDown();
		}
		this.c.PerformCursorAction(this);
	}

	/// <summary>
	/// Builds totalBuildCost for this frame's preview. The action counts as held only when it is
	/// c's primary action with the primary button pressed, or c's secondary action with the
	/// secondary button pressed.
	/// </summary>
	protected override void PerformCalcTotalBuildCost()
	{
		bool isHeld = false;
		if (this == this.c.primaryAction && this.c.userInput.gameActionSet.PrimaryAction.IsPressed)
		{
			isHeld = true;
		}
		else if (this == this.c.secondaryAction && this.c.userInput.gameActionSet.SecondaryAction.IsPressed)
		{
			isHeld = true;
		}
		if (this.cursorTool == CursorTool.RemoveResource || this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter)
		{
			// removeBlocksOnly is true only when the button is not held. The cost preview is
			// reloaded with that flag at actionPos and the current radius.
			bool removeBlocksOnly = !isHeld;
			this.c.removeResourceTool.LoadState(this.actionPos, this.c.cursorToolRadius, this.cursorTool, removeBlocksOnly);
			this.totalBuildCost.AddList(this.c.removeResourceTool.currentCost);
			return;
		}
		// BlockUp passes direction 8 with the hold height while held, or the current create height
		// otherwise, so the cost follows the live target until the press fixes it.
		if (this.cursorTool == CursorTool.BlockUp)
		{
			if (isHeld)
			{
				this.c.terrainModificationTool.LoadState(this.actionPos, this.c.holdHeightRestriction, 8, this.c.cursorToolRadius);
			}
			else
			{
				this.c.terrainModificationTool.LoadState(this.actionPos, this.c.targetCreateTerrainHeight, 8, this.c.cursorToolRadius);
			}
			this.totalBuildCost.AddList(this.c.terrainModificationTool.currentCost);
			return;
		}
		// BlockDown loads at the highlight's hitPos rather than actionPos, with direction 9 and
		// either the hold height or the current remove height.
		if (this.cursorTool == CursorTool.BlockDown)
		{
			if (isHeld)
			{
				this.c.terrainModificationTool.LoadState(this.c.highlightedTarget.hitPos, this.c.holdHeightRestriction, 9, this.c.cursorToolRadius);
			}
			else
			{
				this.c.terrainModificationTool.LoadState(this.c.highlightedTarget.hitPos, this.c.targetRemoveTerrainHeight, 9, this.c.cursorToolRadius);
			}
			this.totalBuildCost.AddList(this.c.terrainModificationTool.currentCost);
			return;
		}
		// When FlattenUp is not held, the target is the terrain's globalMax at the highlighted
		// position and the direction is -1, the same value Perform passes for both flatten tools.
		// When held, the stored hold height is used.
		if (this.cursorTool == CursorTool.FlattenUp)
		{
			if (isHeld)
			{
				this.c.terrainModificationTool.LoadState(this.actionPos, this.c.holdHeightRestriction, 9, this.c.cursorToolRadius);
			}
			else
			{
				float targetHeight = BlockManager.Instance.GetTerrain(this.c.highlightedActionPos).globalMax;
				this.c.terrainModificationTool.LoadState(this.actionPos, targetHeight, -1, this.c.cursorToolRadius);
			}
			this.totalBuildCost.AddList(this.c.terrainModificationTool.currentCost);
			return;
		}
		if (this.cursorTool == CursorTool.FlattenDown)
		{
			if (isHeld)
			{
				// Both FlattenDown branches add terrainModificationTool.currentCost to
				// totalBuildCost.
				this.c.terrainModificationTool.LoadState(this.c.highlightedTarget.hitPos, this.c.holdHeightRestriction, 9, this.c.cursorToolRadius);
				this.totalBuildCost.AddList(this.c.terrainModificationTool.currentCost);
				return;
			}
			float targetHeight = BlockManager.Instance.GetTerrain(this.c.highlightedActionPos).globalMin;
			this.c.terrainModificationTool.LoadState(this.c.highlightedTarget.hitPos, targetHeight, -1, this.c.cursorToolRadius);
			this.totalBuildCost.AddList(this.c.terrainModificationTool.currentCost);
			return;
		}
		else
		{
			// Every tool without a dynamic cost takes its cached cost from Crafting.
			this.totalBuildCost.AddList(Crafting.GetCachedCursorToolCost(this.cursorTool));
		}
	}

	public override void OnActionHold()
	{
		// Non-holdable tools and invalid selections do nothing here. The cursor entity is still
		// marked as ignored each hold frame.
		if (this.selectionResult == SelectionResult.Valid && this.isHoldable)
		{
			if (this.cursorTool == CursorTool.Move)
			{
				// While nothing is picked up, holding Move only removes movers under the cursor.
				// Pick-up and drop happen in Perform on press.
				if (null == this.c.SinglePickedUpTarget())
				{
					this.TryRemoveHighlightedMover();
				}
			}
			else
			{
				this.Perform();
			}
		}
		this.c.SetCursorEntityAsIgnore();
	}

	public static bool ShouldPerformActionOnHold(CursorTool tool)
	{
		// These twelve tools repeat while the button is held. Move and CameraLook are included
		// even though neither changes terrain.
		return CursorTool.BlockUp == tool || CursorTool.BlockDown == tool || CursorTool.CutGrass == tool || CursorTool.FlattenDown == tool || CursorTool.FlattenUp == tool || CursorTool.GrowGrass == tool || CursorTool.RemoveResource == tool || CursorTool.RemoveBlock == tool || CursorTool.RemoveBlockFilter == tool || CursorTool.CameraLook == tool || CursorTool.Move == tool || CursorTool.RemoveAndRefund == tool;
	}

	public override void OnActionRelease()
	{
		// Leaving camera look on release undoes the mode set when Perform runs with CameraLook.
		if (this.cursorTool == CursorTool.CameraLook)
		{
			this.c.userInput.isInCameraLookMode = false;
		}
	}

	public override void Perform()
	{
		CursorTool tool = this.cursorTool;
		// Targeting is checked before the tool, so a targeting action uses PerformTargetingAction
		// whatever the tool is.
		if (this.isTargetingAction)
		{
			this.PerformTargetingAction(this);
			return;
		}
		if (tool == CursorTool.Select)
		{
			this.PerformSelection(this);
			return;
		}
		// The four terrain branches differ only in direction: 8 for BlockUp, 9 for BlockDown and
		// -1 for both flatten tools. Each uses the height stored on press in
		// c.holdHeightRestriction.
		if (tool == CursorTool.BlockUp)
		{
			GridPos highlightedActionPos = this.c.highlightedActionPos;
			float holdHeightRestriction = this.c.holdHeightRestriction;
			int moveDirection = 8;
			int cursorToolRadius = this.c.cursorToolRadius;
			this.CursorModifyTerrain(highlightedActionPos, holdHeightRestriction, moveDirection, cursorToolRadius);
			return;
		}
		if (tool == CursorTool.BlockDown)
		{
			GridPos highlightedActionPos2 = this.c.highlightedActionPos;
			float holdHeightRestriction2 = this.c.holdHeightRestriction;
			int moveDirection2 = 9;
			int cursorToolRadius2 = this.c.cursorToolRadius;
			this.CursorModifyTerrain(highlightedActionPos2, holdHeightRestriction2, moveDirection2, cursorToolRadius2);
			return;
		}
		if (tool == CursorTool.FlattenUp)
		{
			GridPos highlightedActionPos3 = this.c.highlightedActionPos;
			float holdHeightRestriction3 = this.c.holdHeightRestriction;
			int moveDirection3 = -1;
			int cursorToolRadius3 = this.c.cursorToolRadius;
			this.CursorModifyTerrain(highlightedActionPos3, holdHeightRestriction3, moveDirection3, cursorToolRadius3);
			return;
		}
		if (tool == CursorTool.FlattenDown)
		{
			GridPos highlightedActionPos4 = this.c.highlightedActionPos;
			float holdHeightRestriction4 = this.c.holdHeightRestriction;
			int moveDirection4 = -1;
			int cursorToolRadius4 = this.c.cursorToolRadius;
			this.CursorModifyTerrain(highlightedActionPos4, holdHeightRestriction4, moveDirection4, cursorToolRadius4);
			return;
		}
		if (tool == CursorTool.Water)
		{
			WaterManager.Instance.AddWater(this.c.highlightedActionPos);
			return;
		}
		if (tool == CursorTool.PaintTerrain)
		{
			TerrainManager.IncrementTerrainTexture(TerrainTextureType.Sand, this.c.highlightedTarget.actionPosition);
			return;
		}
		if (tool == CursorTool.GrowGrass)
		{
			// Grow and cut both set the grass amount around actionPos x and z: 1 fills it and 0
			// clears it over the radius.
			TerrainUtility.SetGrassAmountFromCursor(this.actionPos.x, this.actionPos.z, this.c.cursorToolRadius, 1f);
			return;
		}
		if (tool == CursorTool.CutGrass)
		{
			TerrainUtility.SetGrassAmountFromCursor(this.actionPos.x, this.actionPos.z, this.c.cursorToolRadius, 0f);
			return;
		}
		if (tool == CursorTool.RemoveResource)
		{
			// For water targets that have an item source, removal centres on the source block's
			// position instead of the highlight's action position.
			if (this.c.highlightedTarget.IsWaterTarget() && null != this.c.highlightedTarget.itemSource)
			{
				this.c.removeResourceTool.CursorRemoveItemSource(this.c.highlightedTarget.itemSource.block.Position, this.c.cursorToolRadius);
			}
			else
			{
				this.c.removeResourceTool.CursorRemoveItemSource(this.c.highlightedTarget.actionPosition, this.c.cursorToolRadius);
			}
			// The target is refreshed after removal because the highlighted object may have been
			// removed.
			this.c.forceTargetRefresh = true;
			return;
		}
		if (tool == CursorTool.RemoveBlock || tool == CursorTool.RemoveBlockFilter)
		{
			this.c.removeResourceTool.CursorRemoveItemSource(this.actionPos, this.c.cursorToolRadius);
			this.c.forceTargetRefresh = true;
			this.c.SetCursorEntityAsIgnore();
			return;
		}
		if (tool == CursorTool.Move)
		{
			// Move alternates. With nothing carried, a hovered building or conveyor is picked up.
			// With something carried, it is dropped. With neither, a mover on the tile is removed.
			if (null == this.c.SinglePickedUpTarget())
			{
				if (null != this.c.highlightedTarget.building || null != this.c.highlightedTarget.conveyor)
				{
					this.PickUpTarget();
					return;
				}
			}
			if (null != this.c.SinglePickedUpTarget())
			{
				this.DropPickedUpTarget();
				return;
			}
			this.TryRemoveHighlightedMover();
			return;
		}
		else
		{
			// Tools not handled above, other than Cancel and CameraLook, do nothing when
			// performed.
			if (tool == CursorTool.Cancel)
			{
				this.c.RevertToSelect();
				return;
			}
			if (tool != CursorTool.CameraLook)
			{
				return;
			}
			this.c.userInput.isInCameraLookMode = true;
			this.c.forceTargetRefresh = true;
			// The mouse delta is cleared when camera look starts.
			this.c.userInput.mouseDelta = Vector2.zero;
			return;
		}
	}

	public override bool ShowsActionStatusBar()
	{
		return this.cursorTool != CursorTool.Select;
	}

	private void PerformSelection(CursorAction action)
	{
		// A drag-selection test starts on every select press, including RevealTerrain, which then
		// changes no selection.
		this.c.BeginDragSelectionTest();
		if (action.derivedPreviewType != PreviewType.RevealTerrain)
		{
			// Ctrl-click on a logic structure activates it manually and returns without changing
			// the selection.
			if (this.c.userInput.isControlButtonDown)
			{
				LogicStructure logicStructure = this.c.highlightedTarget.GetLogicStructure();
				if (null != logicStructure)
				{
					logicStructure.ManuallyActivate();
					return;
				}
			}
			this.c.mouseDownTarget = this.c.highlightedTarget.agent;
			// Shift toggles the highlight in the selection; without Shift the highlight replaces
			// the selection.
			if (this.c.userInput.isShiftButtonDown)
			{
				this.c.ToggleSelectionFromHighlight();
			}
			else
			{
				this.c.SetSelectionFromHighlight();
			}
		}
	}

	private void PerformTargetingAction(CursorAction action)
	{
		// With an agent selected, single-click previews and drags already targeting something else
		// end at the current target. A fresh target drag starts only when no drag is in progress
		// and invalidReason is None. Any other state does nothing.
		if (this.c.IsAgentSelected())
		{
			if (CustomCursor.IsSingleClickAction(action.derivedPreviewType))
			{
				this.c.EndTargetAtCurrent();
				return;
			}
			if (this.c.targetDragDirection == TargetDragDirection.TargetingOther)
			{
				this.c.EndTargetAtCurrent();
				return;
			}
			if (this.c.targetDragDirection == TargetDragDirection.None && this.invalidReason == InvalidReason.None)
			{
				this.c.BeginTargetAtHighlightedBehavior();
				return;
			}
		}
		else if (action.derivedPreviewType == PreviewType.AddLogicLink)
		{
			// Each selected logic structure is linked to the highlighted one. The sound plays only
			// when both exist, but the selection is cleared in every case.
			LogicStructure anyLogicStructure = this.c.selectedWorldEntities.GetAnyLogicStructure();
			LogicStructure logicStructure = this.c.highlightedTarget.GetLogicStructure();
			if (null != anyLogicStructure && null != logicStructure)
			{
				foreach (WorldEntity worldEntity in this.c.selectedWorldEntities.worldEntities)
				{
					if (worldEntity is LogicStructure)
					{
						((LogicStructure)worldEntity).LinkStructure(logicStructure);
					}
				}
				SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConnectLogic);
			}
			this.c.ClearSelection();
		}
		else if (action.derivedPreviewType == PreviewType.RemoveLogicLink)
		{
			// Same as the add branch but unlinks, and plays the disconnect sound.
			LogicStructure anyLogicStructure = this.c.selectedWorldEntities.GetAnyLogicStructure();
			LogicStructure logicStructure = this.c.highlightedTarget.GetLogicStructure();
			if (null != anyLogicStructure && null != logicStructure)
			{
				foreach (WorldEntity worldEntity in this.c.selectedWorldEntities.worldEntities)
				{
					if (worldEntity is LogicStructure)
					{
						((LogicStructure)worldEntity).UnlinkStructure(logicStructure);
					}
				}
				SoundManager.PlayInterfaceSoundEffect(SoundEffectType.DisconnectLogic);
			}
			this.c.ClearSelection();
		}
		else if (action.derivedPreviewType == PreviewType.SelectSensorOffset)
		{
			LogicStructure anyLogicStructure = this.c.selectedWorldEntities.GetAnyLogicStructure();
			// The structure returned by GetAnyLogicStructure must be a SensorStructure, and only
			// entities that are SensorStructures get the offset.
			if (null != anyLogicStructure && anyLogicStructure is SensorStructure)
			{
				foreach (WorldEntity worldEntity in this.c.selectedWorldEntities.worldEntities)
				{
					if (worldEntity is SensorStructure)
					{
						((SensorStructure)worldEntity).SetOffsetFromWorld(this.c.highlightedTarget.actionPosition);
					}
				}
			}
			// Particles and sound play even when no sensor received an offset. A behaviour target
			// takes priority over the bare action position for the particles.
			if (null != this.c.highlightedTarget.behaviorTarget)
			{
				BlockManager.Instance.PlayTargetingParticles(this.c.highlightedTarget.behaviorTarget);
			}
			else
			{
				BlockManager.Instance.PlayTargetingParticles(this.c.highlightedTarget.actionPosition);
			}
			SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ConnectLogic);
			this.c.ClearSelection();
		}
	}

	/// <summary>
	/// Selects the highlighted entity as the carried one. A highlighted agent's command behaviour
	/// is cleared first.
	/// </summary>
	private void PickUpTarget()
	{
		if (null != this.c.highlightedTarget.agent)
		{
			this.c.highlightedTarget.agent.ClearCommandBehavior();
		}
		this.c.SetSelectionFromHighlight();
		WorldEntity worldEntity = this.c.selectedWorldEntities.SingleSelectedEntity();
		// If selection did not produce exactly one entity, only a warning is logged and nothing is
		// picked up.
		if (null == worldEntity)
		{
			Debug.LogWarning("Did not select single entity with move tool");
			return;
		}
		if (worldEntity is ItemAgent)
		{
			((ItemAgent)worldEntity).SetAsIdle();
		}
		// -1 means the entity has no facing. Otherwise the cursor and placement direction start
		// from its current facing, so an untouched drop keeps it.
		int facingDir = worldEntity.TargetFacingDirection();
		if (-1 != facingDir)
		{
			this.c.cursorDir = facingDir;
			this.c.derivedPlacementDir = facingDir;
		}
	}

	private void DropPickedUpTarget()
	{
		Building building = this.c.selectedWorldEntities.SingleBuilding();
		// The building is moved only if the target position or the placement direction differs
		// from its current state. In every case the selection is cleared, which ends the carry.
		if (null != building && (!building.block.Position.Equals(this.c.highlightedTarget.actionPosition) || this.c.derivedPlacementDir != building.facingDir))
		{
			// The old facing and position are captured before the move because ReassessAllLinks
			// needs them after the building has changed.
			int facingDir = building.facingDir;
			GridPos position = building.block.Position;
			BlockManager.Instance.MoveBuildingToBlock(building, this.c.highlightedTarget.actionPosition, this.c.derivedPlacementDir);
			building.ReassessAllLinks(position, facingDir, this.c.highlightedTarget.actionPosition);
			// The automatic overlay is redone only if the building type has one and the building
			// is the terrain building at its new x and z.
			if (Building.AutomaticOverlay(building.type) != OverlayType.None && BlockManager.TerrainBuilding(building.block.Position.x, building.block.Position.z) == building)
			{
				building.ClearAutoOverlayPosition(this.c.highlightedTarget.actionPosition);
				building.PlaceAutoOverlay();
			}
			// The metadata queue is processed before OnRepositioned.
			BlockManager.Instance.ProcessMetadataQueue();
			building.OnRepositioned();
		}
		this.c.ClearSelection();
	}

	/// <summary>
	/// Writes the height back into c.holdHeightRestriction, applies the clamp or fill over the
	/// radius, and marks the highlight stale so the preview is rebuilt against the changed terrain.
	/// </summary>
	private void CursorModifyTerrain(GridPos sourcePos, float heightRestriction, int moveDirection, int radius)
	{
		this.c.holdHeightRestriction = heightRestriction;
		this.c.terrainModificationTool.ClampOrFillTerrainToWorldHeight(sourcePos, this.c.holdHeightRestriction, moveDirection, radius);
		this.c.SetCursorEntityAsIgnore();
		this.c.cursorPreview.isHighlightStale = true;
	}

	private void TryRemoveHighlightedMover()
	{
		// A hovered path structure clears the automatic movers on its cached nav node, if it has
		// one. Otherwise an agent of type PhysicalItemMover occupying the action tile is removed
		// with a refund.
		if (null != this.c.highlightedTarget.pathStructure)
		{
			if (null != this.c.highlightedTarget.pathStructure.cachedNavNode)
			{
				this.c.highlightedTarget.pathStructure.cachedNavNode.ClearAutoMovers();
			}
		}
		else
		{
			GridPos actionPosition = this.c.highlightedTarget.actionPosition;
			NavData data = NavManager.Instance.GetData(actionPosition);
			if (null != data && data.isOccupied && data.occupyingAgent.type == ItemType.PhysicalItemMover)
			{
				data.occupyingAgent.RemoveAndRefund();
			}
		}
	}

	/// <summary>
	/// Decides which raycast layers the cursor may hit for this tool. Unlisted layers are always
	/// excluded.
	/// </summary>
	public override bool AllowLayerRaycasts(int testLayer)
	{
		switch (testLayer)
		{
		// Move allows this layer unless the selection contains a behaviour agent. Select always
		// allows it, and other tools never do.
		case 8:
			if (this.cursorTool == CursorTool.Move)
			{
				return !this.c.selectedWorldEntities.containsBehaviorAgent;
			}
			return this.cursorTool == CursorTool.Select;
		case 9:
			// Allowed for every tool except Move while carrying a building.
			return this.cursorTool != CursorTool.Move || this.MovedBuildingType() == BuildingType.None;
		case 10:
			return this.cursorTool == CursorTool.Select || this.cursorTool == CursorTool.Move;
		case 12:
			// Select allows this layer unless a behaviour agent is selected. Move and the three
			// removal tools always allow it.
			if (this.cursorTool == CursorTool.Select)
			{
				return !this.c.selectedWorldEntities.containsBehaviorAgent;
			}
			return this.cursorTool == CursorTool.Move || this.cursorTool == CursorTool.RemoveResource || this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter;
		default:
			return false;
		}
	}

	public override InvalidReason PreviewTileActionResult(GridPos testPos)
	{
		// While moving, uneven fill state on the tile rejects it, unless the building can float
		// and the tile is at or below sea level.
		if (this.cursorTool == CursorTool.Move && (!Building.CanFloatOnWater(this.MovedBuildingType()) || testPos.y > BlockManager.seaLevelBlockY) && TileHighlightManager.SkipHighlightDueToUnevenFillState(testPos))
		{
			return InvalidReason.UnevenTerrain;
		}
		return this.TileActionResult(testPos);
	}

	public override InvalidReason TileActionResult(GridPos testPos)
	{
		// Move validates the carried building's foundation at the tile. Move without a building
		// accepts any tile.
		if (this.cursorTool == CursorTool.Move)
		{
			Building building = this.MovedBuilding();
			if (null != building)
			{
				return CursorAction.BuildingFoundationResult(testPos, building.type, building);
			}
			return InvalidReason.None;
		}
		else if (this.cursorTool == CursorTool.RemoveResource || this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter)
		{
			// The removal tools report removeResourceTool's reason first and only then the base
			// check.
			InvalidReason invalidReason = this.c.removeResourceTool.TileActionResult(testPos);
			if (InvalidReason.None != invalidReason)
			{
				return invalidReason;
			}
			return base.TileActionResult(testPos);
		}
		else
		{
			return base.TileActionResult(testPos);
		}
	}

	public override InvalidReason TargetActionResult(CursorTarget target)
	{
		// The first switch covers tools valid without purchased terrain. None and Cancel are
		// ignored, CameraLook is always valid, and Select is valid except for logic-link previews,
		// which need a logic structure under the cursor.
		switch (this.cursorTool)
		{
		case CursorTool.None:
			return InvalidReason.Ignore;
		case CursorTool.Select:
			if (this.derivedPreviewType == PreviewType.Harvest || this.derivedPreviewType == PreviewType.Supply || this.derivedPreviewType == PreviewType.Move || this.derivedPreviewType == PreviewType.ItemDropoff || this.derivedPreviewType == PreviewType.ItemPickup)
			{
				return InvalidReason.None;
			}
			if (this.derivedPreviewType == PreviewType.RevealTerrain)
			{
				return InvalidReason.None;
			}
			if (this.derivedPreviewType == PreviewType.SelectSensorOffset)
			{
				return InvalidReason.None;
			}
			if (this.derivedPreviewType == PreviewType.AddLogicLink || this.derivedPreviewType == PreviewType.RemoveLogicLink)
			{
				if (null != target.GetLogicStructure())
				{
					return InvalidReason.None;
				}
				return InvalidReason.Ignore;
			}
			return InvalidReason.None;
		case CursorTool.CameraLook:
			return InvalidReason.None;
		case CursorTool.Cancel:
			return InvalidReason.Ignore;
		}
		// Every tool that gets past the first switch needs the target column's terrain to be
		// purchased.
		if (!TerrainManager.HasPurchased(target.actionPosition.x, target.actionPosition.z))
		{
			return InvalidReason.TerrainNotPurchasedYet;
		}
		switch (this.cursorTool)
		{
		case CursorTool.BlockUp:
		case CursorTool.BlockDown:
		case CursorTool.FlattenUp:
		case CursorTool.FlattenDown:
			if (null != target.behaviorTarget)
			{
				return InvalidReason.TargetNotCompatibleWithAction;
			}
			// Terrain tools need an action position where terrain modification is allowed.
			// Otherwise the target is ignored rather than reported as invalid.
			if (this.hasActionPos && CustomCursor.IsTerrainModificationAllowed(this.actionPos, true))
			{
				return InvalidReason.None;
			}
			return InvalidReason.Ignore;
		case CursorTool.Water:
			if (null != target.behaviorTarget)
			{
				return InvalidReason.TargetNotCompatibleWithAction;
			}
			return InvalidReason.None;
		case CursorTool.PaintTerrain:
		case CursorTool.GrowGrass:
		case CursorTool.CutGrass:
			// Only terrain targets are valid. An assigned non-terrain target is reported as
			// incompatible, and an empty one is ignored.
			if (target.IsTerrainTarget())
			{
				return InvalidReason.None;
			}
			if (target.isAssigned)
			{
				return InvalidReason.TargetNotCompatibleWithAction;
			}
			return InvalidReason.Ignore;
		case CursorTool.RemoveResource:
		case CursorTool.RemoveBlock:
		case CursorTool.RemoveBlockFilter:
			return this.c.removeResourceTool.TargetActionResult(target);
		case CursorTool.Move:
		{
			if (!target.isAssigned)
			{
				return InvalidReason.Ignore;
			}
			// With nothing picked up, hovering a building that cannot be moved is incompatible.
			if (!this.c.selectedWorldEntities.isAssigned && null != this.c.highlightedTarget.building && !this.c.highlightedTarget.building.IsMovable())
			{
				return InvalidReason.TargetNotCompatibleWithAction;
			}
			// While carrying a building, placement validity is checked first, then whether the new
			// foundation is supported. Unsupported foundations report UnevenTerrain.
			Building building = this.MovedBuilding();
			if (null != building)
			{
				BuildingType type = building.type;
				InvalidReason invalidReason = CursorAction.BuildingPlacementValidity(type, target.actionPosition, this.c.derivedPlacementDir, building);
				if (InvalidReason.None != invalidReason)
				{
					return invalidReason;
				}
				if (!BlockManager.Instance.IsRepositionTargetFoundationSupported(type, target.actionPosition, this.c.derivedPlacementDir))
				{
					return InvalidReason.UnevenTerrain;
				}
			}
			return InvalidReason.None;
		}
		}
		// Tools not handled by either switch, such as RemoveAndRefund, log a warning and are
		// treated as valid.
		Debug.LogWarning("No logic specified for calc tool result " + this.cursorTool);
		return InvalidReason.None;
	}

	/// <summary>
	/// Returns a building only for Move with exactly one selected building. MovedBuildingType
	/// mirrors it, with None in place of null.
	/// </summary>
	private Building MovedBuilding()
	{
		if (this.cursorTool == CursorTool.Move)
		{
			Building building = this.c.selectedWorldEntities.SingleBuilding();
			if (null != building)
			{
				return building;
			}
		}
		return null;
	}

	public BuildingType MovedBuildingType()
	{
		if (this.cursorTool == CursorTool.Move)
		{
			Building building = this.c.selectedWorldEntities.SingleBuilding();
			if (null != building)
			{
				return building.type;
			}
		}
		return BuildingType.None;
	}

	public override void LoadPreview()
	{
		if (this.cursorTool == CursorTool.Move)
		{
			BuildingType buildingType = this.MovedBuildingType();
			if (BuildingType.None != buildingType)
			{
				this.c.cursorPreview.LoadBuildingPreview(buildingType);
				return;
			}
		}
		// The range test depends on the declared order of CursorTool values. Any tool whose value
		// lies between FlattenUp and RemoveBlockFilter gets the cube preview.
		CursorTool tool = this.cursorTool;
		if (tool >= CursorTool.FlattenUp && tool <= CursorTool.RemoveBlockFilter)
		{
			this.c.cursorPreview.LoadPrimaryPreview(this.c.cursorPreview.blockCubePrefab);
			return;
		}
		if (tool == CursorTool.Water || tool == CursorTool.RemoveAndRefund)
		{
			this.c.cursorPreview.LoadPrimaryPreview(this.c.cursorPreview.blockCubePrefab);
		}
	}

	public override void UpdatePreviewDisplay()
	{
		GameObject movePreview = this.c.cursorPreview.movePreview;
		// Select shows the move marker at the terrain-average height, either for a Move preview
		// with an agent selected or for a sensor offset with no behaviour target under the cursor.
		if (this.cursorTool == CursorTool.Select)
		{
			if (this.c.IsAgentSelected())
			{
				if (this.derivedPreviewType == PreviewType.Move)
				{
					movePreview.SetActive(true);
					movePreview.transform.position = BlockManager.CreateVectorForPos(this.c.highlightedActionPos, OffsetType.TerrainAverage);
					return;
				}
			}
			else if (this.c.displayedPreviewType == PreviewType.SelectSensorOffset && null == this.c.highlightedBehaviorTarget)
			{
				movePreview.SetActive(true);
				movePreview.transform.position = BlockManager.CreateVectorForPos(this.c.highlightedActionPos, OffsetType.TerrainAverage);
			}
		}
		else if (this.cursorTool == CursorTool.Move)
		{
			// While carrying a building, the build preview uses that building type's render
			// offset. With nothing carried, the marker appears over a hovered path structure with
			// no offset.
			if (this.c.selectedWorldEntities.isAssigned)
			{
				BuildingType buildingType = this.MovedBuildingType();
				if (BuildingType.None != buildingType)
				{
					CursorPreview cursorPreview = this.c.cursorPreview;
					OffsetType offset = Building.RenderOffset(buildingType);
					cursorPreview.PositionBuildPreview(offset);
				}
			}
			else if (null != this.c.highlightedTarget.pathStructure)
			{
				movePreview.SetActive(true);
				movePreview.transform.position = BlockManager.CreateVectorForPos(this.c.highlightedActionPos, OffsetType.None);
			}
		}
		else
		{
			CursorPreview cursorPreview2 = this.c.cursorPreview;
			cursorPreview2.PositionBuildPreview(OffsetType.None);
		}
	}

	public override void DrawActionHighlights(TileHighlightManager hm)
	{
		if (this.cursorTool == CursorTool.Select)
		{
			// While a behaviour is being targeted, valid drop-off targets are highlighted, and
			// hovering a house also marks every house in its network as an existing link.
			if (this.c.behaviorStartTarget.isAssigned)
			{
				hm.HighlightValidDropoffTargets();
				if (null != this.c.highlightedTarget.building && this.c.highlightedTarget.building is House)
				{
					foreach (House building in ((House)this.c.highlightedTarget.building).parentHouseNetwork)
					{
						hm.ApplySecondaryHighlight(building, SecondaryHighlightType.ExistingLinkIndicator);
					}
				}
			}
			else
			{
				hm.DrawHighlightsForHoveredObject();
			}
		}
		else if (this.cursorTool == CursorTool.BlockUp || this.cursorTool == CursorTool.BlockDown || this.cursorTool == CursorTool.FlattenUp || this.cursorTool == CursorTool.FlattenDown)
		{
			// Terrain tools draw terrain tiles with a fixed 5 and an area sized 1 + 2 × radius at
			// the tool's target height. For example, radius 2 gives 1 + 4 = 5.
			hm.DrawTerrainTiles(5);
			GridPos sourcePos = this.c.highlightedActionPos.WithHeight(this.c.terrainModificationTool.targetY);
			float highlightMax = 1f + (float)(this.c.cursorToolRadius * 2);
			hm.DrawAreaOfEffect(sourcePos, highlightMax, true, false);
			hm.DrawFlatPreviewTiles(sourcePos, this.c.cursorToolRadius, HighlightType.Solid);
		}
		else if (this.cursorTool == CursorTool.Move)
		{
			if (this.c.selectedWorldEntities.isAssigned)
			{
				// Only selected buildings get placement highlights. Other selected entities are
				// skipped.
				foreach (WorldEntity worldEntity in this.c.selectedWorldEntities.worldEntities)
				{
					if (worldEntity is Building)
					{
						hm.DrawHighlightsForPlaceBuilding(((Building)worldEntity).type);
					}
				}
			}
			else
			{
				hm.DrawHighlightsForHoveredObject();
			}
		}
		else if (this.cursorTool == CursorTool.CutGrass || this.cursorTool == CursorTool.GrowGrass)
		{
			hm.DrawTerrainTiles(this.c.cursorToolRadius);
		}
		else if (this.cursorTool == CursorTool.RemoveResource)
		{
			// The removal branches size the area the same way, 1 + 2 × radius, but at the
			// highlighted position's own height.
			GridPos sourcePos2 = this.c.highlightedActionPos;
			float highlightMax2 = 1f + (float)(this.c.cursorToolRadius * 2);
			hm.DrawAreaOfEffect(sourcePos2, highlightMax2, true, false);
			hm.DrawFlatPreviewTiles(sourcePos2, this.c.cursorToolRadius, HighlightType.Solid);
		}
		else if (this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter)
		{
			GridPos sourcePos3 = this.c.highlightedActionPos;
			float highlightMax3 = 1f + (float)(this.c.cursorToolRadius * 2);
			hm.DrawAreaOfEffect(sourcePos3, highlightMax3, true, false);
			hm.DrawFlatPreviewTiles(sourcePos3, this.c.cursorToolRadius, HighlightType.Solid);
		}
	}

	/// <summary>
	/// Potential links are calculated only while a building is carried by Move. The highlighted
	/// action position is used as its would-be location.
	/// </summary>
	public override void CalcPotentialLinks()
	{
		if (this.cursorTool == CursorTool.Move)
		{
			BuildingType buildingType = this.MovedBuildingType();
			if (BuildingType.None != buildingType)
			{
				this.c.CalcPotentialCursorLinks(buildingType, this.c.highlightedActionPos);
			}
		}
	}

	/// <summary>
	/// Static areas of effect are calculated only while Move carries a building, using that
	/// building's type.
	/// </summary>
	public override void CalcStaticAreasOfEffect(TileHighlightManager hm)
	{
		if (this.cursorTool == CursorTool.Move)
		{
			BuildingType buildingType = this.MovedBuildingType();
			if (BuildingType.None != buildingType)
			{
				hm.CalcStaticAreasOfEffect(buildingType);
			}
		}
	}

	/// <summary>
	/// The active tool. Assign sets it and InternalClear resets it to None; every override above
	/// branches on it.
	/// </summary>
	public CursorTool cursorTool;

	/// <summary>
	/// Set only by Assign from ShouldPerformActionOnHold. It gates repeated Perform calls in
	/// OnActionHold.
	/// </summary>
	private bool isHoldable;
}
