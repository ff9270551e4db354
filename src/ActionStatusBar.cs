using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bar above the action buttons naming the cursor's current action with its total cost.
/// </summary>
public class ActionStatusBar : MonoBehaviour
{
    public Image iconImage;
    public Text label;
    public CostGrid costGrid;

    public void UpdateForCursor()
    {
        CursorAction action = CustomCursor.Instance.primaryAction;
        if (null == action || !action.ShowsActionStatusBar())
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        label.text = action.Label();
        iconImage.sprite = action.IconSprite();
        costGrid.Clear();
        if (null != action.totalBuildCost)
        {
            costGrid.LoadPlayerCost(action.totalBuildCost);
            costGrid.UpdatePlayerAffordability();
        }
    }
}
