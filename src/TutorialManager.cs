using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tutorial progress and the new-unlock alerts of one game; saved with the game. Game events set
/// flags and ask for the state to be assessed, which shows the next tutorial step.
/// </summary>
[Serializable]
public class TutorialManager
{
	public TutorialState currentState;
	public bool hasCompletedTutorial;
	public bool hasConfirmedCompletionOfCurrentStep;

	public bool hasCreatedBase;
	public bool hasCreatedHouse;
	public bool hasSpawnedAgent;
	public bool hasCompletedResearch;
	public bool hasConnectedMarket;

	// Build objects unlocked since the player last looked at them, as "Type:Value".
	public List<string> alerts = new List<string>();

	// Build objects available when last checked, and the step the panel last showed; not saved.
	[NonSerialized]
	private HashSet<string> availableObjects;
	[NonSerialized]
	private TutorialState displayedState;

	public static TutorialManager Instance {
		get { return GameManager.Instance.tutorialManager; }
	}

	public static bool ShouldDisplay()
	{
		return Preferences.IsTutorialEnabled && Instance != null && !Instance.hasCompletedTutorial
			&& !GameManager.Instance.creativeMode;
	}

	public static TutorialItem CreateTutorialItem(TutorialState state)
	{
		TutorialItem item = new TutorialItem();
		item.state = state;
		item.title = TextDisplay.Text("Tutorial" + state + "Title");
		item.instructions = TextDisplay.Text("Tutorial" + state + "Instructions");
		return item;
	}

	/// <summary>
	/// The tip after the given one, starting again at Welcome after the last.
	/// </summary>
	public static ProTip NextProTip(ProTip tip)
	{
		ProTip next = tip + 1;
		return Enum.IsDefined(typeof(ProTip), next) ? next : ProTip.Welcome;
	}

	public void Reset()
	{
		currentState = TutorialState.None;
		hasCompletedTutorial = false;
		hasConfirmedCompletionOfCurrentStep = false;
		hasCreatedBase = false;
		hasCreatedHouse = false;
		hasSpawnedAgent = false;
		hasCompletedResearch = false;
		hasConnectedMarket = false;
		alerts.Clear();
		availableObjects = null;
		displayedState = TutorialState.None;
	}

	#region State

	/// <summary>
	/// Shows the final step once the basics are done: a base, a house and a worker.
	/// </summary>
	public void AssessState()
	{
		if (hasCompletedTutorial || currentState == TutorialState.Completed) {
			return;
		}
		if (!ShouldDisplay()) {
			displayedState = TutorialState.None;
			Menu.Instance.tutorialPanel.DisableFromPreferences();
			return;
		}
		if (currentState == TutorialState.None && hasCreatedBase && hasCreatedHouse && hasSpawnedAgent) {
			currentState = TutorialState.FinishTutorial;
		}
		if (currentState != TutorialState.None && currentState != displayedState) {
			displayedState = currentState;
			Menu.Instance.tutorialPanel.TryDisplay(currentState);
		}
	}

	public void AssessFlagsFromGameState()
	{
		BuildingManager bm = BuildingManager.Instance;
		hasCreatedBase |= bm.NumBuildingsOfType(BuildingType.Base) > 0;
		hasCreatedHouse |= bm.NumBuildingsOfType(BuildingType.Lodge) > 0;
		hasSpawnedAgent |= AgentManager.Instance.agents != null && AgentManager.Instance.agents.Count > 0;
		hasCompletedResearch |= GameManager.Instance.researchCompleted.Count() > 0;
	}

	public void OnStateAnimatedIn(TutorialState state)
	{
		currentState = state;
		displayedState = state;
		hasConfirmedCompletionOfCurrentStep = false;
	}

	void RequestAssess()
	{
		if (GameManager.Instance.tutorialAssessCountdown <= 0f) {
			GameManager.Instance.tutorialAssessCountdown = 0.5f;
		}
	}

	public void OnCreatedBuilding(BuildingType type)
	{
		hasCreatedBase |= type == BuildingType.Base;
		hasCreatedHouse |= type == BuildingType.Lodge;
		RequestAssess();
	}

	public void OnUpgradedBuilding(BuildingType type)
	{
		RequestAssess();
	}

	public void OnSpawnedAgent(ItemType type)
	{
		hasSpawnedAgent = true;
		RequestAssess();
	}

	public void OnResearchCompleted(ItemType type)
	{
		hasCompletedResearch = true;
		RequestAssess();
	}

	public void OnConnectedMarketToHouse()
	{
		hasConnectedMarket = true;
		RequestAssess();
	}

	public void OnHappinessChanged()
	{
		RequestAssess();
	}

	public void OnSharedInventoryChanged()
	{
		RequestAssess();
	}

	#endregion

	#region Unlock alerts

	static string Key(object o)
	{
		return o.GetType().Name + ":" + o;
	}

	public void AddAlert(object buildObject)
	{
		string key = Key(buildObject);
		if (!alerts.Contains(key)) {
			alerts.Add(key);
		}
	}

	public void RemoveAlert(object buildObject)
	{
		alerts.Remove(Key(buildObject));
		AssessActionButtons();
	}

	public void AssessActionButtons()
	{
		if (alerts.Count == 0) {
			Menu.Instance.buildActionPanel.ClearAlerts();
		}
	}

	static IEnumerable<object> BuildObjects()
	{
		foreach (BuildingType b in Data.Instance.buildingTypes) {
			yield return b;
		}
		foreach (StructureType s in Data.Instance.structureTypes) {
			yield return s;
		}
		foreach (object i in Data.Instance.placeableItems) {
			yield return i;
		}
	}

	HashSet<string> CurrentlyAvailable(List<object> newlyAvailable)
	{
		HashSet<string> available = new HashSet<string>();
		foreach (object o in BuildObjects()) {
			if (UnlockManager.GetAvailability(o) == BuildObjectAvailability.Available) {
				string key = Key(o);
				available.Add(key);
				if (newlyAvailable != null && !availableObjects.Contains(key)) {
					newlyAvailable.Add(o);
				}
			}
		}
		return available;
	}

	/// <summary>
	/// Remembers what can be built now, so later unlocks can be told apart.
	/// </summary>
	public void LoadCurrentLockedState()
	{
		availableObjects = CurrentlyAvailable(null);
	}

	/// <summary>
	/// One notification per build object unlocked since the last check, each also marked as an
	/// alert; null when nothing new is available.
	/// </summary>
	public List<Notification> NewUnlockNotifications()
	{
		if (availableObjects == null || GameManager.isLoading) {
			return null;
		}
		List<object> unlocked = new List<object>();
		availableObjects = CurrentlyAvailable(unlocked);
		if (unlocked.Count == 0) {
			return null;
		}
		List<Notification> notifications = new List<Notification>();
		foreach (object o in unlocked) {
			AddAlert(o);
			notifications.Add(new Notification(TextDisplay.GetLabel(o), IconManager.GetSprite(o), o));
		}
		return notifications;
	}

	#endregion
}
