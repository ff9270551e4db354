/*
 * Message record for display, with optional icon, linked object, sub-notifications, tutorial text
 * and pro tip.
 */
using System.Collections.Generic;
using UnityEngine;

public class Notification {
	public string	text;
	public Sprite	sprite;
	public object	linkedObject;
	public List<Notification> subNotifications;
	public string tutorialText;
	public ProTip		linkedProTip;
	public NotificationPresentationMode presentationMode;

	public Notification (string text) {
		this.text = text;
		this.sprite = null;
		this.linkedObject = null;
        this.tutorialText = null;
	}

	public Notification (string text, Sprite sprite, object objectToLink) {
		this.text = text;
		this.sprite = sprite;
		this.linkedObject = objectToLink;
	}

	/// <summary>
	/// Header, icon and tutorial text are all derived from the tip. linkedObject and
	/// presentationMode keep their defaults.
	/// </summary>
	public Notification (ProTip tip) {
		this.text = TextDisplay.HeaderForProTip ( tip );
		this.linkedProTip = tip;
		this.sprite = IconManager.SpriteForProTip ( tip );
		this.tutorialText = TextDisplay.TextForProTip ( tip );
	}


}
