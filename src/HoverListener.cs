using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reports the pointer entering (true) and leaving (false) this object.
/// </summary>
public class HoverListener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void HoverDelegate(bool isHovered);

    public HoverDelegate onHoverDelegate;

    public void OnPointerEnter(PointerEventData eventData)
    {
        onHoverDelegate?.Invoke(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onHoverDelegate?.Invoke(false);
    }
}
