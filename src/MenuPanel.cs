using UnityEngine;

/// <summary>
/// A panel of the menu canvas. Showing and hiding go through Menu, which keeps the stack of modal
/// panels and pauses the game while a pausing menu is up.
/// </summary>
public class MenuPanel : MonoBehaviour
{
    protected CustomCursor c { get { return CustomCursor.Instance; } }

    public virtual void Show()
    {
        if (null == Menu.Instance)
        {
            gameObject.SetActive(true);
            return;
        }
        // Showing again must not stack the panel twice in the modal stack.
        if (IsVisible() && Menu.Instance.modalMenuStack.Contains(this))
        {
            return;
        }
        Menu.Instance.ShowMenu(this);
    }

    public virtual void Hide()
    {
        if (null == Menu.Instance)
        {
            gameObject.SetActive(false);
            return;
        }
        Menu.Instance.HideMenu(this);
    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// How the panel takes part in the modal stack; plain panels stay out of it.
    /// </summary>
    public virtual MenuClassification IsModal()
    {
        return MenuClassification.None;
    }

    /// <summary>
    /// Called each frame while this panel is the top modal panel.
    /// </summary>
    public virtual void CheckModalHotkeys()
    {
    }
}
