using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message line at the bottom of the screen. Timed messages show one after another for a few
/// seconds each; while none is showing, the current hover message is shown.
/// </summary>
public class PlayerMessagePanel : MonoBehaviour
{
    public static float timedMessageDuration = 3f;

    public Text messageText;

    string hoverMessage;
    string timedMessage;
    float timedMessageRemaining;
    readonly Queue<string> queuedMessages = new Queue<string>();

    /// <summary>
    /// The hover message; null or empty clears it.
    /// </summary>
    public void ShowMessage(string message)
    {
        hoverMessage = message;
        UpdateDisplay();
    }

    public void ShowTimedMessage(string message)
    {
        if (null == timedMessage)
        {
            StartTimedMessage(message);
        }
        else
        {
            queuedMessages.Enqueue(message);
        }
    }

    /// <summary>
    /// Replaces any timed message at once, dropping the queued ones.
    /// </summary>
    public void ShowImmediateMessage(string message)
    {
        queuedMessages.Clear();
        StartTimedMessage(message);
    }

    void StartTimedMessage(string message)
    {
        Debug.Log(message);
        timedMessage = message;
        timedMessageRemaining = timedMessageDuration;
        UpdateDisplay();
    }

    void Update()
    {
        if (null == timedMessage)
        {
            return;
        }
        timedMessageRemaining -= TimeManager.deltaMenuTime;
        if (timedMessageRemaining <= 0f)
        {
            timedMessage = null;
            if (queuedMessages.Count > 0)
            {
                StartTimedMessage(queuedMessages.Dequeue());
            }
            else
            {
                UpdateDisplay();
            }
        }
    }

    void UpdateDisplay()
    {
        string shown = timedMessage ?? hoverMessage;
        messageText.text = shown ?? string.Empty;
        messageText.enabled = !string.IsNullOrEmpty(shown);
    }
}
