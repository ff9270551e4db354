using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of every clickable menu element. The cursor drives hover, press and release; a click fires
/// onSelectedDelegate and is passed on to clickResponder, so a child icon can act for its row.
/// </summary>
public class InteractiveMenuElement : MonoBehaviour
{
    public delegate void InteractiveMenuDelegate(InteractiveMenuElement element);

    public InteractiveMenuDelegate onSelectedDelegate;
    public InteractiveMenuDelegate onHoverDelegate;
    public InteractiveMenuDelegate onHoverOutDelegate;

    // Set from code only: the parent element that also receives this element's clicks.
    [System.NonSerialized]
    public InteractiveMenuElement clickResponder;

    // Shown as a tooltip while hovered, when set.
    public string defaultHoverText;

    public HighlightAnimator highlightAnimator;
    public HighlightAnimator backgroundAnimator;

    [System.NonSerialized] public bool isHighlighted;
    [System.NonSerialized] public bool isSelected;
    [System.NonSerialized] public bool isDisabled;
    [System.NonSerialized] public bool isPressed;

    protected virtual void Awake()
    {
    }

    protected virtual void OnDisable()
    {
        ResetHighlights();
    }

    public void ResetHighlights()
    {
        isHighlighted = false;
        isPressed = false;
        if (null != highlightAnimator)
        {
            highlightAnimator.isHighlighted = false;
        }
    }

    public void OnCursorHover()
    {
        OnHover();
    }

    public void OnCursorHoverOut()
    {
        isPressed = false;
        OnHoverOut();
    }

    public void OnCursorPress()
    {
        isPressed = !isDisabled;
    }

    /// <summary>
    /// A click needs the press and the release on the same enabled element.
    /// </summary>
    public void OnCursorRelease()
    {
        if (isPressed && !isDisabled)
        {
            isPressed = false;
            OnClick();
        }
        isPressed = false;
    }

    public virtual void OnHover()
    {
        isHighlighted = true;
        if (null != highlightAnimator)
        {
            highlightAnimator.isHighlighted = true;
        }
        if (!string.IsNullOrEmpty(defaultHoverText))
        {
            Menu.Instance.ShowTooltip(defaultHoverText);
        }
        onHoverDelegate?.Invoke(this);
    }

    public virtual void OnHoverOut()
    {
        isHighlighted = false;
        if (null != highlightAnimator)
        {
            highlightAnimator.isHighlighted = false;
        }
        if (!string.IsNullOrEmpty(defaultHoverText))
        {
            Menu.Instance.HideTooltip();
        }
        onHoverOutDelegate?.Invoke(this);
    }

    /// <summary>
    /// Hovering a child counts as hovering this element; the cursor hovers it out again through
    /// the child's clickResponder.
    /// </summary>
    public void OnHoveredChildElement(InteractiveMenuElement child)
    {
        if (!isHighlighted)
        {
            OnHover();
        }
    }

    public virtual void OnClick()
    {
        if (isDisabled)
        {
            return;
        }
        onSelectedDelegate?.Invoke(this);
        if (null != clickResponder && clickResponder != this)
        {
            clickResponder.OnClick();
        }
    }

    public virtual void SetSelectionState(bool nextState)
    {
        isSelected = nextState;
        if (null != backgroundAnimator)
        {
            backgroundAnimator.isHighlighted = nextState;
        }
    }

    public virtual void SetDisabledState(bool nextState)
    {
        isDisabled = nextState;
        if (nextState)
        {
            isPressed = false;
        }
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        CustomCursor.Instance.draggedMenuElement = this;
    }
}
