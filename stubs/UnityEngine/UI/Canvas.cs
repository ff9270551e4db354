// Stands in for the engine's UI roots: Canvas and CanvasGroup (UnityEngine), CanvasScaler and GraphicRaycaster (UnityEngine.UI); nothing is drawn, the element hit is the
// one the pointer is over (EventSystem.pointerTarget).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float scaleFactor { get; set; } = 1f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (EventSystem.current.IsPointerOverGameObject()) resultAppendList.Add(new RaycastResult { gameObject = EventSystem.pointerTarget });
        }
    }
}
