// SoundEffectType
using UnityEngine;

/// <summary>
/// None is 0 and the default; the 31 effects are numbered 1 to 31 by declaration position.
/// </summary>
public enum SoundEffectType
{
	None,
	ButtonPressDown,
	ButtonPressUp,
	CloseMenu,
	OpenMenu,
	ObjectHover,
	RotateCursor,
	ActivateSwitch,
	BarrierGateDown,
	BarrierGateUp,
	BuildBlock,
	BuildBuilding,
	DestroyBlock,
	DestroyBuilding,
	DestroyWoodBlock,
	PlaceFootPath,
	PlaceRoad,
	PlaceWoodStructure,
	PlaceBuildingError,
	RemoveWorker,
	SpawnWorker,
	SellGoods,
	TerrainDig,
	UpgradeBuilding,
	Crusher,
	House,
	Market,
	ConnectLogic,
	DisconnectLogic,
	BeginPlacePath,
	ConfirmCommand,
	/// <summary>
	/// CompleteTutorialStep is 31; members appended below it keep every earlier number unchanged.
	/// </summary>
	CompleteTutorialStep
}
