// NotificationPresentationMode
using UnityEngine;

/// <summary>
/// None is 0 and the default; TipBrowser, the last member, is 4.
/// </summary>
public enum NotificationPresentationMode
{
	None,
	SinglePopup,
	AdditionalLaunchPopup,
	FirstLaunchPopup,
	TipBrowser
}
