using UnityEngine.UI;

/// <summary>
/// Developer overlay describing what the cursor points at, toggled by a debug command.
/// </summary>
public class DebugPanel : MenuPanel
{
    public Text debugText;

    public void Toggle()
    {
        if (IsVisible())
        {
            Hide();
        }
        else
        {
            Show();
            Refresh();
        }
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        CursorTarget t = c.highlightedTarget;
        debugText.text = string.Format("{0}\ntool {1}\npos {2}", t.Title(), c.cursorTool, t.actionPosition);
    }
}
