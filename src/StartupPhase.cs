// StartupPhase
using UnityEngine;

/// <summary>
/// Phases are numbered in declaration order, LoadManagers 1 to Complete 6, so numeric comparison
/// follows that order.
/// </summary>
public enum StartupPhase
{
	None,
	LoadManagers,
	LoadPlatform,
	LoadCamera,
	LoadPreferencesAndLanguage,
	LoadBiomes,
	Complete
}
