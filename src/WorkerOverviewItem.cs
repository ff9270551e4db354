/*
 * One row in the worker overview list, showing an agent's icon, its label and its task icons.
 * LoadAgent picks which behaviors fill the task grid. Each added task icon sends its hover events
 * back here to show or hide a tooltip. Clicking the row selects the agent and centres the camera
 * on it, and hovering highlights it.
 */
using UnityEngine;

public class WorkerOverviewItem : ListButton {
	public CostGrid taskIconGrid;

	public ItemAgent loadedAgent;

	public GameObject taskIconPrefab;


	public void LoadAgent(ItemAgent agent) {
		loadedAgent = agent;
		// This is a weird one because there are many sprites for an agent.
		iconImage.sprite = IconManager.SpriteForItem(agent.type);
		buttonText.text = TextDisplay.LabelForItem(agent.type);
		// An agent whose moveState is 0 gets only the sleep icon.
		if (agent.moveState == 0) {
			AddTaskIcon(EntityAlertType.AgentHasNoCommand, IconManager.Instance.agentSleep);
		}
		else {
			// A DiscardItem behavior takes priority and ends loading. Otherwise the first pick-up
			// or supply behavior configures the row, then the first drop-off behavior does too, so
			// both can add icons in that order.
			foreach (Behavior b in agent.commandBehaviors) {
				if (b is DiscardItem) {
					b.ConfigureWorkerOverview(this);
					return;
				}
			}

			foreach (Behavior b in agent.commandBehaviors) {
				if (b is PickUpItem || b is SupplyItem) {
					b.ConfigureWorkerOverview(this);
					break;
				}
			}

			foreach (Behavior b in agent.commandBehaviors) {
				if (b is DropOffItem) {
					b.ConfigureWorkerOverview(this);
					return;
				}
			}
		}
	}

	public void OnHoveredIcon(InteractiveMenuElement element) {
		DynamicItemIcon icon = (DynamicItemIcon)element;
		if (icon.loadedObject != null) {
			Menu.Instance.ShowTooltip(TextDisplay.GetLabel(icon.loadedObject));
		}
	}

	public void OnHoveredOutIcon(InteractiveMenuElement element) {
		Menu.Instance.HideTooltip();
	}

	public override void OnClick() {
		base.OnClick();

		CustomCursor.Instance.SetSelection(loadedAgent);
		CameraManager.Instance.CenterOn(loadedAgent.gameObject);
	}

	public override void OnHover() {
		base.OnHover();

		CustomCursor.Instance.SetHighlight(loadedAgent);
	}

	public override void OnHoverOut() {
		base.OnHoverOut();

		CustomCursor.Instance.ClearHighlight();
	}

	public void AddArrowSpacer() {
		GameObject.Instantiate(Menu.Instance.craftArrowPrefab, taskIconGrid.transform);
	}

	public DynamicItemIcon AddTaskIcon(System.Object taskObject, Sprite s) {
		// A null sprite adds nothing and returns null, so callers must handle null.
		if (null == s) {
			return null;
		}

		GameObject newObj = GameObject.Instantiate(taskIconPrefab);
		newObj.transform.SetParent(taskIconGrid.transform);
		newObj.transform.localScale = Vector3.one;

		DynamicItemIcon icon = newObj.GetComponent<DynamicItemIcon>();
		icon.iconImage.sprite = s;
		icon.text.text = string.Empty;

		icon.loadedObject = taskObject;
		// Hover triggers both the inherited child handler and the tooltip handler, and clicks go
		// to this row through clickResponder.
		icon.onHoverDelegate += OnHoveredChildElement;
		icon.onHoverDelegate += OnHoveredIcon;
		icon.onHoverOutDelegate += OnHoveredOutIcon;

		icon.clickResponder = this;

		return icon;
	}
}
