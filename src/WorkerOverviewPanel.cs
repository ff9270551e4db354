/*
 * Modal overlay that lists one WorkerOverviewItem per agent. The list is rebuilt from AgentManager
 * on every Show, and pressing the worker-menu key again closes it.
 */
using UnityEngine;

public class WorkerOverviewPanel : MenuListPanel {
	public override void Show() {
		// Clearing first keeps rows from an earlier Show from piling up.
		if (null != listItems) {
			ClearListItems();
		}
		
		base.Show();

		foreach (ItemAgent a in AgentManager.Instance.agents) {
			ListButton listButton = GetListItem();
			WorkerOverviewItem wItem = listButton.GetComponent<WorkerOverviewItem>();
			wItem.LoadAgent(a);
		}
	}

	public override void CheckModalHotkeys() {
		if (CustomCursor.Instance.userInput.gameActionSet.WorkerMenu.WasPressed) {
			Hide();
		}

	}

	public override MenuClassification IsModal() {
		return MenuClassification.ModalOverlay;
	}
}
