// PlayerActionMode
using UnityEngine;

/// <summary>
/// Select is 0 and therefore the default; GoodsSupply, the last of 18 members, is 17.
/// </summary>
public enum PlayerActionMode
{
	Select,
	Build,
	Research,
	Menu,
	Remove,
	Economy,
	Production,
	Workers,
	Inventory,
	Pause,
	Unpause,
	ToggleGridView,
	ViewDefault,
	ViewSteam,
	ViewMana,
	ViewOmni,
	Move,
	GoodsSupply
}
