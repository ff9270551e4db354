/*
 * Shows a building's assigned worker count and changes it by one per add or remove press,
 * redrawing after each change. parentBuilding must be set before any call.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkerAssignmentButton : MonoBehaviour {

    public Text workerLabel;
    public Button addButton;
    public Button removeButton;

    public Building parentBuilding;

    public void UpdateDisplay() {
        workerLabel.text = TextDisplay.FormattedKeyValue("WorkerCount", TextDisplay.LocalizedNumber(parentBuilding.workersAssigned));
        // Add is enabled only below the type's worker cap and remove only above zero, so the
        // buttons keep the count in range.
        addButton.interactable = (parentBuilding.workersAssigned < Building.WorkerCapMax(parentBuilding.type));
        removeButton.interactable = (parentBuilding.workersAssigned > 0);
    }

    public void OnAddButtonPressed() {
        parentBuilding.ModifyAssignedWorkers(1);
        UpdateDisplay();
    }

    public void OnRemoveButtonPressed() {
        parentBuilding.ModifyAssignedWorkers(-1);
        UpdateDisplay();
    }
}
