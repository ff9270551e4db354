using UnityEngine;

/// <summary>
/// Something built into one block: a path, a support, a decoration, a pipe or a logic piece. A block
/// holds at most one main structure, one path structure and one overlay structure. What a type does
/// on the grid is read from its ScriptableStructureDef.
/// </summary>
[SelectionBase]
public class Structure : WorldEntity
{
	public StructureType type;
	public Block block;
	public int facingDir;
	public NavData cachedNavNode;
	public PowerConduit powerConduit;
	public PowerProducer powerProducer;
	public Light attachedLight;

	public MoveDir facingMoveDir { get { return GridPos.MoveDirForGlobalDir(facingDir); } }

	public float worldHeight { get { return block.Position.y * GridPos.blockHeight; } }

	// a structure that fills its cell (a closed dam) lets no water through
	public WaterPermeability waterPermeability { get { return FillState() == GroundFillState.Full ? WaterPermeability.Solid : Data.GetStructureDef(type).waterPermeability; } }

	protected override void Awake()
	{
		base.Awake();
		if (null == attachedLight)
			attachedLight = GetComponentInChildren<Light>(true);
		if (null != attachedLight)
			attachedLight.enabled = Preferences.IsShowingObjectLights;
	}

	#region Create, save and load

	// Call on (1) initial creation from the cursor, or (2) creation from save
	public void PerformCreateFromCursor(StructureType createdType)
	{
		OnCreatedFromCursor(createdType);
	}

	protected virtual void OnCreatedFromCursor(StructureType createdType)
	{
		type = createdType;
		if (null == powerConduit && (type == StructureType.SteamConnector || type == StructureType.DriveShaft))
			powerConduit = PowerConduit.Create(this);
		if (null == powerProducer && type == StructureType.WaterWheel)
			powerProducer = new PowerProducer(this);
		transform.rotation = GridData.RotationForDir(IsDirectionAgnostic(type) ? GridData.dirN : facingDir);
		BuildingManager.Instance.AddStructure(this);
		CreateRender();
	}

	public virtual void GetData(StructureData data)
	{
		data.structureType = type;
		data.facingDir = facingDir;
	}

	// Call on creation from file only, after PerformCreateFromCursor
	public void PerformLoadFromData(StructureData data)
	{
		LoadFromData(data);
	}

	protected virtual void LoadFromData(StructureData data)
	{
	}

	/// <summary>
	/// The block's slot is cleared and the structure unregistered before the object goes.
	/// </summary>
	public override void RemoveFromGame(bool updateMetadata)
	{
		if (null != powerConduit)
			powerConduit.Remove();
		if (null != powerProducer)
			PowerNetworkManager.isStale = true;
		if (null != BuildingManager.Instance)
			BuildingManager.Instance.RemoveStructure(this);
		if (null != block)
		{
			if (block.structure == this)
				block.structure = null;
			if (block.pathStructure == this)
				block.pathStructure = null;
			if (block.overlayStructure == this)
				block.overlayStructure = null;
			if (updateMetadata)
				block.OnComponentRemoved();
		}
		base.RemoveFromGame(updateMetadata);
	}

	#endregion

	#region Cursor

	public override string Title()
	{
		return TextDisplay.LabelForStructureType(type);
	}

	public override Vector3 ArrowTargetPosition()
	{
		return transform.position + new Vector3(0f, GridPos.blockHeight, 0f);
	}

	public override bool IsPrimaryHighlightObject()
	{
		return !IsPath(type) || type == StructureType.RailStop;
	}

	public override bool IsDeletable()
	{
		return true;
	}

	/// <summary>
	/// The placement cost goes back to the player outside creative mode.
	/// </summary>
	public override void DeleteFromCursor()
	{
		if (!GameManager.Instance.creativeMode)
			GameManager.Instance.AddToShared(Crafting.GetCachedStructureCost(type));
		SoundManager.QueueRemoveSound(type);
		RemoveFromGame(true);
		base.DeleteFromCursor();
	}

	public override bool IsRotatable()
	{
		return !IsDirectionAgnostic(type);
	}

	public override void Rotate(bool reverse)
	{
		facingDir = GridData.Rotate(facingDir, reverse ? -1 : 1);
		transform.rotation = GridData.RotationForDir(facingDir);
		BlockManager.Instance.UpdateMetadataNear(block);
	}

	/// <summary>
	/// A side or top hit aims at the neighbouring block on that side.
	/// </summary>
	public GridPos ActionPosForCursorHit(int hitDir)
	{
		if (hitDir < 0 || hitDir == GridData.dirSelf)
			return block.Position;
		return block.Position.Offset(hitDir);
	}

	#endregion

	#region Display

	public virtual void SetVisibility(bool shouldShow)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			r.enabled = shouldShow;
	}

	/// <summary>
	/// Renders are plain children of the prefab; only the outlines built on them are renewed.
	/// </summary>
	public virtual void CreateRender()
	{
		ClearOutlines();
		CalcOutlineDisplay();
	}

	public virtual void UpdateDisplay()
	{
	}

	public virtual void UpdatePathRenders()
	{
	}

	#endregion

	#region Navigation and neighbours

	public virtual void CalcNeighborPathConnections()
	{
	}

	public virtual void CalcNeighborMetadata()
	{
	}

	public virtual void RemoveNeighborPathsFacingThis()
	{
	}

	public virtual void AddPipeDir(MoveDir inletDir, MoveDir outletDir)
	{
	}

	public virtual void ClearPipeDir(MoveDir dir)
	{
	}

	public virtual MoveDir DefaultMoveDir(NavData originNode)
	{
		return MoveDir.None;
	}

	public virtual GroundFillState FillState()
	{
		return Data.GetStructureDef(type).fillState;
	}

	/// <summary>
	/// Height of the walkable surface above the block floor, for the sides (0-3) and corners (4-7).
	/// Ramps rise toward the facing direction.
	/// </summary>
	public float NavEdgeHeightForWorldDir(int worldDir)
	{
		return NavEdgeHeight(FillState(), facingDir, worldDir);
	}

	/// <summary>
	/// The same for a fill state and facing, also of a structure not yet built.
	/// </summary>
	public static float NavEdgeHeight(GroundFillState state, int facingDir, int worldDir)
	{
		if (state == GroundFillState.Full || state == GroundFillState.CliffBase || state == GroundFillState.CliffSide)
			return GridPos.blockHeight;
		if (state != GroundFillState.PartialRamp && state != GroundFillState.SteepRamp)
			return 0f;

		int localDir = GridData.LocalDirFromGlobalFacing(worldDir, facingDir);
		float top = state == GroundFillState.SteepRamp ? GridPos.blockHeight : GridPos.blockHeight * 0.5f;
		switch (localDir)
		{
			case GridData.dirN:
			case GridData.dirNE:
			case GridData.dirNW:
				return top;
			case GridData.dirE:
			case GridData.dirW:
				return top * 0.5f;
		}
		return 0f;
	}

	/// <summary>
	/// The item a worker brings to or takes from this structure; None for any item.
	/// </summary>
	public virtual ItemType PathFilter()
	{
		switch (type)
		{
			case StructureType.TreePlanter:
				return ItemType.FilterTreeSeeds;
			case StructureType.FarmTile:
				return ItemType.FilterFarmSeeds;
			case StructureType.Chute:
				return ItemType.FilterRollable;
		}
		return ItemType.None;
	}

	/// <summary>
	/// The item mover resting on this belt or chute, if any.
	/// </summary>
	public PhysicalItemMover PhysicalItemToCollect()
	{
		NavData node = null != cachedNavNode ? cachedNavNode : NavManager.Instance.GetData(block.Position);
		if (null == node)
			return null;
		return node.occupyingAgent as PhysicalItemMover;
	}

	#endregion

	#region Type rules

	public static ScriptableStructureDef Def(StructureType t)
	{
		return Data.GetStructureDef(t);
	}

	public static bool IsEnabled(StructureType t)
	{
		return t != StructureType.None && Def(t).enabled;
	}

	/// <summary>
	/// Every structure is placed from the build menu, farm tiles next to a farm included.
	/// </summary>
	public static bool IsBuildable(StructureType t)
	{
		return t != StructureType.None;
	}

	public static bool IsPath(StructureType t)
	{
		return Def(t).category == StructureCategory.Path;
	}

	public static bool IsOverlay(StructureType t)
	{
		return Def(t).category == StructureCategory.Overlay;
	}

	public static bool IsDefaultStructure(StructureType t)
	{
		return Def(t).category == StructureCategory.None;
	}

	public static StructureOverlayLayer OverlayLayerForStructure(StructureType t)
	{
		return Def(t).overlayLayer;
	}

	public static NavPathType PathTypeForStructure(StructureType t)
	{
		return Def(t).navTypeForCenter;
	}

	public static NavPathType PathTypeForStructureTop(StructureType t)
	{
		return Def(t).navTypeForTop;
	}

	public static bool IsCenterNavigable(StructureType t)
	{
		NavPathType p = PathTypeForStructure(t);
		return p != NavPathType.None && p != NavPathType.Unwalkable;
	}

	/// <summary>
	/// Paths can share a block with a structure whose middle can be walked through.
	/// </summary>
	public static bool CanSupportPathsInSameBlock(StructureType t)
	{
		return IsCenterNavigable(t);
	}

	public static OffsetType GetNavOffset(StructureType t)
	{
		switch (Def(t).fillState)
		{
			case GroundFillState.Full:
				return OffsetType.BlockMax;
			case GroundFillState.PartialRamp:
			case GroundFillState.PartialUneven:
				return OffsetType.BlockHalf;
		}
		return OffsetType.TerrainAverage;
	}

	public static bool IsConveyorBelt(StructureType t)
	{
		return t == StructureType.ConveyorBelt || t == StructureType.ConveyorBeltCloth || t == StructureType.ConveyorBeltMagic;
	}

	/// <summary>
	/// Paths on which items travel by themselves: belts and chutes.
	/// </summary>
	public static bool IsPhysicalItemPathStructure(StructureType t)
	{
		return IsConveyorBelt(t) || t == StructureType.Chute;
	}

	/// <summary>
	/// Worker paths decide which houses a market reaches.
	/// </summary>
	public static bool IsHouseMarketConnector(StructureType t)
	{
		return Def(t).equivalenceLayer == StructureEquivalenceLayer.WorkerPaths;
	}

	/// <summary>
	/// Overlays that decide where items leave a path, whatever the path's own outlets say.
	/// </summary>
	public static bool CanOverrideOutlet(StructureType t)
	{
		switch (t)
		{
			case StructureType.OneWay:
			case StructureType.Splitter:
			case StructureType.Sorter:
			case StructureType.Pusher:
				return true;
		}
		return false;
	}

	public static bool IsDirectionAgnostic(StructureType t)
	{
		return Def(t).isDirectionAgnostic;
	}

	public static bool UsesBlockCursor(StructureType t)
	{
		return t != StructureType.None && Def(t).usesBlockCursor;
	}

	public static bool UseBlockCursorForPreview(StructureType t)
	{
		return UsesBlockCursor(t);
	}

	/// <summary>
	/// Pipes and connectors are placed on the steam, mana or omni grid.
	/// </summary>
	public static bool UsesPipeCursor(StructureType t)
	{
		if (t == StructureType.None)
			return false;
		StructureOverlayLayer layer = OverlayLayerForStructure(t);
		return layer == StructureOverlayLayer.Steam || layer == StructureOverlayLayer.Mana || layer == StructureOverlayLayer.Omni;
	}

	/// <summary>
	/// Paths whose direction follows the drag: belts, chutes and one-way markers.
	/// </summary>
	public static bool UsesSpecifiedPathDirCursor(StructureType t)
	{
		return IsConveyorBelt(t) || t == StructureType.Chute || t == StructureType.OneWay;
	}

	/// <summary>
	/// Block-like pieces and pipes need nothing below them.
	/// </summary>
	public static bool CanBePlacedMidair(StructureType t)
	{
		return UsesBlockCursor(t) || UsesPipeCursor(t);
	}

	/// <summary>
	/// What the hovered structure must be for the current build type to delete it: with no build
	/// type anything, otherwise the same kind of slot.
	/// </summary>
	public static bool IsDeleteCompatible(StructureType cursorType, StructureType t)
	{
		if (cursorType == StructureType.None || cursorType == t)
			return true;
		return Def(cursorType).category == Def(t).category && OverlayLayerForStructure(cursorType) == OverlayLayerForStructure(t);
	}

	/// <summary>
	/// A None filter removes everything; otherwise the type or its equivalents.
	/// </summary>
	public static bool IsBlockRemoveFilterCompatible(StructureType filter, StructureType t)
	{
		if (filter == StructureType.None || filter == t)
			return true;
		StructureEquivalenceLayer layer = Def(filter).equivalenceLayer;
		return layer != StructureEquivalenceLayer.None && layer == Def(t).equivalenceLayer;
	}

	public static StructureType SeedAcceptingStructure(ItemType seed)
	{
		return Item.RequiredPlantStructure(seed);
	}

	/// <summary>
	/// The type's prefab, carrying the component that gives the type its behaviour.
	/// </summary>
	public static GameObject PreviewPrefab(StructureType t)
	{
		ScriptableStructureDef def = Def(t);
		if (null == def.prefab)
		{
			def.prefab = new GameObject(t + " Prefab");
			def.prefab.SetActive(false);
		}
		if (null == def.prefab.GetComponent<Structure>())
		{
			Component s = def.prefab.AddComponent(ComponentTypeForStructure(t));
			// the model's renderers and moving parts (a water wheel's rotation origin, a dam's fill) are parts of the prefab
			foreach (System.Reflection.FieldInfo f in s.GetType().GetFields())
			{
				bool isPart = typeof(Renderer).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract || f.FieldType == typeof(Transform) || f.FieldType == typeof(GameObject);
				if (isPart && null == f.GetValue(s))
				{
					GameObject part = new GameObject(f.Name);
					part.transform.SetParent(def.prefab.transform, false);
					f.SetValue(s, f.FieldType == typeof(GameObject) ? part : f.FieldType == typeof(Transform) ? part.transform : (object)part.AddComponent(f.FieldType));
				}
			}
		}
		return def.prefab;
	}

	static System.Type ComponentTypeForStructure(StructureType t)
	{
		switch (t)
		{
			case StructureType.FootPath:
			case StructureType.Road:
			case StructureType.WoodBridge:
			case StructureType.StoneBridge:
				return typeof(FootPath);
			case StructureType.ConveyorBelt:
			case StructureType.ConveyorBeltCloth:
			case StructureType.ConveyorBeltMagic:
				return typeof(ConveyorBelt);
			case StructureType.Chute: return typeof(Chute);
			case StructureType.Rail:
			case StructureType.RailMagic:
				return typeof(Rail);
			case StructureType.RailStop: return typeof(RailStop);
			case StructureType.SteamPipe: return typeof(SteamPipe);
			case StructureType.ManaPipe:
			case StructureType.OmniPipe:
				return typeof(ManaPipe);
			case StructureType.ManaConsumer: return typeof(ManaConnector);
			case StructureType.OmniConnector: return typeof(OmniConnector);
			case StructureType.LogicGate: return typeof(LogicGate);
			case StructureType.LogicFunctionCounter: return typeof(LogicFunctionCounter);
			case StructureType.LogicFunctionMath: return typeof(LogicFunctionMath);
			case StructureType.LogicFunctionTimer: return typeof(LogicFunctionTimer);
			case StructureType.InventorySensor: return typeof(InventorySensor);
			case StructureType.WaterSensor: return typeof(WaterSensor);
			case StructureType.AgentTrigger: return typeof(AgentTrigger);
			case StructureType.PlayerToggleSensor: return typeof(LogicStructure);
			case StructureType.PathGate: return typeof(PathGate);
			case StructureType.Splitter: return typeof(Splitter);
			case StructureType.Sorter:
			case StructureType.Pusher:
			case StructureType.Blocker:
			case StructureType.Filter:
				return typeof(PathLogicStructure);
			case StructureType.Grabber: return typeof(Grabber);
			case StructureType.OneWay: return typeof(OneWayModifier);
			case StructureType.TreePlanter: return typeof(TreePlanter);
			case StructureType.FarmTile: return typeof(FarmTile);
			case StructureType.WaterWheel: return typeof(WaterWheel);
			case StructureType.Dam: return typeof(Dam);
		}
		return typeof(Structure);
	}

	/// <summary>
	/// Structures needing a terrain base must stand on ground that is level enough to carry them.
	/// </summary>
	public static PathValidity CalcFoundationStateForStructure(StructureType t, GroundFillState fillState)
	{
		if (!Def(t).requiresTerrainBase)
			return PathValidity.Valid;
		switch (fillState)
		{
			case GroundFillState.Empty:
			case GroundFillState.EmptyButSupported:
			case GroundFillState.PartialRamp:
				return PathValidity.Valid;
		}
		return PathValidity.Invalid;
	}

	public static bool HasExternalAnchorInGlobalDir(StructureType t, int globalDir, int facingDir)
	{
		return AnchorPatternHasDir(Def(t).externalAnchorPattern, GridData.LocalDirFromGlobalFacing(globalDir, facingDir));
	}

	public static bool HasInternalAnchorInLocalDir(StructureType t, int localDir)
	{
		return AnchorPatternHasDir(Def(t).anchorPattern, localDir);
	}

	static bool AnchorPatternHasDir(AnchorPattern pattern, int dir)
	{
		return dir >= 0 && (((int)pattern) & (1 << dir)) != 0;
	}

	#endregion
}
