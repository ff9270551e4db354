/*
 * Shows a title label for one world entity. Show resolves a cursor target to an entity, and
 * ShowObject stores it, activates the panel and sets the text and position. LateUpdate then keeps
 * repositioning the label after the frame's movement. Hide clears the target, so Refresh and
 * CalcScreenPosition do nothing until the next Show.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating label over a world entity (highlighted, selected or targeted), kept at the entity's
/// screen position each frame.
/// </summary>
public class EntityHighlightPanel : MonoBehaviour
{
    public RectTransform rectTransform;
    public Text titleText;
    public Vector3 highlightOffset = Vector3.up;

    [System.NonSerialized]
    public WorldEntity target;

    public void Show(CursorTarget t)
    {
        ShowObject(EntityFor(t));
    }

    public void ShowObject(WorldEntity entity)
    {
        if (null == entity)
        {
            Hide();
            return;
        }
        target = entity;
        gameObject.SetActive(true);
        Refresh();
        CalcScreenPosition();
    }

    public void Hide()
    {
        target = null;
        gameObject.SetActive(false);
    }

    public bool IsShowingTarget(WorldEntity entity)
    {
        // Checks activeSelf as well, so a target left on a deactivated panel does not count as
        // shown.
        return gameObject.activeSelf && null != target && target == entity;
    }

    public bool IsShowingTarget(CursorTarget t)
    {
        return IsShowingTarget(EntityFor(t));
    }

    static WorldEntity EntityFor(CursorTarget t)
    {
        // The behavior target comes first, then the overlay structure, then the structure; a null
        // or unassigned target resolves to null, which makes ShowObject hide the panel.
        if (null == t || !t.isAssigned) { return null; }
        if (null != t.behaviorTarget) { return t.behaviorTarget; }
        if (null != t.overlayStructure) { return t.overlayStructure; }
        return t.structure;
    }

    public void Refresh()
    {
        if (null != target)
        {
            titleText.text = target.Title();
        }
    }

    public void CalcScreenPosition()
    {
        if (null == target)
        {
            return;
        }
        Vector3 screenPos = Menu.GetScreenPosition(target.ArrowTargetPosition() + highlightOffset);
        rectTransform.anchoredPosition = new Vector2(screenPos.x, screenPos.y);
    }

    void LateUpdate()
    {
        CalcScreenPosition();
    }
}
