using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marker floating over a building that wants attention, such as an affordable upgrade.
/// </summary>
public class EntityAlert : WorldspaceAlert
{
	public Image iconImage;
	public Building target;
	public EntityAlertType alertType;

	public void LoadAlert(Building building, EntityAlertType type)
	{
		target = building;
		alertType = type;
		followTransform = building.transform;
		followOffset = new Vector3(0f, 2f, 0f);
		UpdateDisplay();
	}

	public override void UpdateDisplay()
	{
		base.UpdateDisplay();
		// Alerts only show over the terrain view, not over the pipe and logic layers.
		if (Menu.Instance.OverlayState() != StructureOverlayLayer.None && Menu.Instance.OverlayState() != StructureOverlayLayer.Terrain)
			canvasGroup.alpha = 0f;
	}

	public string GetAlertTooltip()
	{
		return TextDisplay.GetLabel(alertType);
	}
}
