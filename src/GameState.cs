/// <summary>
/// Which part of the program is running: nothing yet, the launch menus, the map editor or a game.
/// </summary>
public enum GameState
{
	None,
	LaunchMenus,
	MapEditor,
	InGame
}
