// MenuFunction
using UnityEngine;

/// <summary>
/// Each member's value is its position, from None at 0 to ShowOutputLogLocation at 21, so
/// reordering changes the number of every later member.
/// </summary>
public enum MenuFunction
{
	None,
	Welcome,
	NewGame,
	ReturnToGame,
	ResumeLastGame,
	Save,
	Load,
	Options,
	QuitToMain,
	Exit,
	GameMenu,
	Help,
	Audio,
	Video,
	Interface,
	Controls,
	Gameplay,
	Root,
	SavePrompt,
	QuitWithoutSaving,
	ExitWithoutSaving,
	ShowOutputLogLocation
}
