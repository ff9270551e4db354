/*
 * A floating purchase prompt for one terrain chunk, placed on screen each frame one unit above the
 * chunk's centre. InitializeTrigger loads a price that depends on how many chunks have already
 * been bought. A click checks that the shared stock can pay. If it can, the click hides the panel,
 * subtracts the cost, raises the purchase count (which raises the price for later chunks) and
 * turns the chunk into a bought one.
 */
using UnityEngine;
using UnityEngine.UI;

public class TerrainPurchasePanel : ListButton {

	public TerrainContainer parentContainer;
	public RectTransform rectTransform;
	public CostGrid costGrid;
	
	protected override void Awake() {
		base.Awake();
		// Clicks on the cost grid are sent to this panel's OnClick.
		costGrid.clickResponder = this;
	}

	public void Update() {
		UpdatePosition();
	}

	private void UpdatePosition() {
		if (parentContainer == null)
			return;

		rectTransform.localPosition = Menu.GetScreenPosition(parentContainer.WorldVectorAtCenter() + Vector3.up);
	}

	public void UpdateAffordability() {
		costGrid.UpdatePlayerAffordability();
	}

	public void InitializeTrigger(TerrainContainer container) {

		// Clears icons left from an earlier chunk before the new cost is loaded.
		costGrid.Clear();
		parentContainer = container;

		ItemList cost = Data.CostForTerrainPurchase(TerrainManager.Instance.chunksPurchased);
		
		costGrid.LoadPlayerCost(cost);
		costGrid.UpdatePlayerAffordability();

		foreach(CostIcon c in costGrid.dynamicIcons) {
			// The cost icons ignore the pointer, so clicks and hovers fall through to the panel.
			c.itemIcon.raycastTarget = false;
		}

		UpdatePosition();
	}

	public override void OnClick() {

		if (!GameManager.CanPlayerAfford(costGrid.displayedCost)) {
			Menu.ShowTimedMessage(TextDisplay.Text("InvalidReasonCanNotAfford"));
			return;
		}

		gameObject.SetActive(false);
		GameManager.Instance.SubtractFromShared(costGrid.displayedCost);
		if (parentContainer != null) {
			// The count is raised only when a chunk is attached, but the cost above is taken
			// either way.
			TerrainManager.Instance.chunksPurchased += 1;
			parentContainer.ConvertToPurchased();
		}
	}

	public override void OnHoverOut() {
		base.OnHoverOut();
		parentContainer.OnHighlightStateChanged(false);
	}
}
