/*
 * Turns right mouse button presses and releases into two events that can be assigned in the
 * inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[AddComponentMenu("Event/RightButtonEvent")]
public class RightButtonEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RightButton onRightDown, onRightUp;

    /// <summary>
    /// A named, serializable UnityEvent subclass lets both fields appear in the inspector.
    /// </summary>
    [Serializable]
    public class RightButton : UnityEvent { }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Button 1 is the right mouse button. The check runs every frame wherever the pointer is,
        // because the pointer enter and exit handlers do nothing.
        if (Input.GetMouseButtonDown(1))
            onRightDown.Invoke();
        if (Input.GetMouseButtonUp(1))
            onRightUp.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
