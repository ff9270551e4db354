/*
 * Status bar widget with an icon and a fill image. SetFill writes progress straight into the
 * image's fill amount, which Unity clamps to the 0 to 1 range.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusBarItem : GridItem
{
    public Image icon;
    public Image fillSprite;

    void SetFill(float progress)
    {
        fillSprite.fillAmount = progress;
    }

    Color ColorForStatus(StatusType type)
    {
        switch (type)
        {
            case StatusType.Health:
                return Color.red;

            case StatusType.Stamina:
                return Color.yellow;

            case StatusType.Hunger:
                return new Color(1, .3f, 0, 1);

            case StatusType.Thirst:
                return Color.blue;

            // Status types without a case fall back to white.
            default: return Color.white;
        }
    }
}
