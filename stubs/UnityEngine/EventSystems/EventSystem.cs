// Stands in for UnityEngine.EventSystems: UIBehaviour, EventSystem (selection, and the UI element the
// pointer is over) and the raycaster base.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem active;

        // The scene's event system; one is made when the scene has none.
        public static EventSystem current
        {
            get
            {
                if (!active) active = new GameObject("EventSystem").AddComponent<EventSystem>();
                return active;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable()
        {
            if (!active) active = this;
        }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        // Nothing is laid out, so the start says which UI element the pointer is over (null: the world).
        public static GameObject pointerTarget;

        public bool IsPointerOverGameObject() => pointerTarget && pointerTarget.activeInHierarchy;
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
