/*
 * A notification plays at once when the panel is hidden and is queued when it is visible. Play
 * fills the header, the body (tutorial text, then each sub-notification's text on its own line),
 * the icon and the next-tip button, then shows the panel. OnClosePressed moves straight to the
 * next queued notification without hiding, and hides only when the queue is empty.
 * currentNotification is set by Play and cleared by Hide, and OnNextTipPressed reads it to pick
 * the tip after the current one.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pop-up for notifications and pro tips. One shows at a time; the others wait in a queue and
/// follow as each is closed.
/// </summary>
public class NotificationPanel : MenuPanel
{
    public Text headerText;
    public Text bodyText;
    public Image iconImage;
    public GameObject nextTipButton;

    /// <summary>
    /// Kept out of Unity's serialization; it holds null whenever the panel has been hidden.
    /// </summary>
    [System.NonSerialized]
    public Notification currentNotification;

    readonly Queue<Notification> queuedNotifications = new Queue<Notification>();

    public void PlayOrQueueNotification(Notification notification)
    {
        if (IsVisible())
        {
            queuedNotifications.Enqueue(notification);
        }
        else
        {
            Play(notification);
        }
    }

    public void PlayOrQueueNotification(ProTip tip, NotificationPresentationMode mode)
    {
        Notification notification = new Notification(tip);
        notification.presentationMode = mode;
        PlayOrQueueNotification(notification);
    }

    void Play(Notification notification)
    {
        currentNotification = notification;
        // Launch tips remember where they are, so the next launch shows the following tip.
        if (notification.linkedProTip != ProTip.None && notification.presentationMode != NotificationPresentationMode.None)
        {
            PlayerPrefs.SetInt(Preferences.LastProTipIndex, (int)notification.linkedProTip);
        }

        headerText.text = notification.text;
        StringBuilder body = new StringBuilder();
        if (null != notification.tutorialText)
        {
            body.AppendLine(notification.tutorialText);
        }
        if (null != notification.subNotifications)
        {
            foreach (Notification sub in notification.subNotifications)
            {
                body.AppendLine(sub.text);
            }
        }
        // AppendLine leaves a trailing line break, which TrimEnd removes: tutorial text "A" with
        // one sub-notification "B" gives "A", break, "B", break, then "A", break, "B".
        bodyText.text = body.ToString().TrimEnd();
        iconImage.sprite = notification.sprite;
        // A UI Image with no sprite would draw a plain rectangle, so it is turned off instead.
        iconImage.enabled = (null != notification.sprite);
        nextTipButton.SetActive(notification.linkedProTip != ProTip.None);
        Debug.Log("Notification: " + notification.text);
        Show();
    }

    public void OnClosePressed()
    {
        if (queuedNotifications.Count > 0)
        {
            // The panel stays up; Show in MenuPanel returns early for a visible panel already in
            // the modal stack, so it is not stacked twice.
            Play(queuedNotifications.Dequeue());
        }
        else
        {
            Hide();
        }
    }

    public void OnNextTipPressed()
    {
        // After Hide this is null, so the tip browser starts from ProTip.None.
        ProTip current = null == currentNotification ? ProTip.None : currentNotification.linkedProTip;
        Notification notification = new Notification(TutorialManager.NextProTip(current));
        notification.presentationMode = NotificationPresentationMode.TipBrowser;
        // The tip is played directly, passing over the queue; queued notifications still follow on
        // close.
        Play(notification);
    }

    public override void Hide()
    {
        currentNotification = null;
        base.Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
