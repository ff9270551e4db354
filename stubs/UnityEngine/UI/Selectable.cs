// Stands in for UnityEngine.UI: the controls (Selectable, Button, Toggle, Slider, InputField); they keep their values and raise their events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only interactable is checked here; Unity's Button also refuses the click when an
            // enclosing CanvasGroup is not interactable.
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool on;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float min, max = 1f, current;
        bool whole;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => min; set { min = value; Set(current); } }
        public float maxValue { get => max; set { max = value; Set(current); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current); } }
        public float value { get => current; set => Set(value); }

        // Clamps to the range (and rounds for whole numbers) as Unity does; a change raises onValueChanged.
        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        string value = "";
        [SerializeField] Text m_TextComponent;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get => value;
            set
            {
                string v = value ?? "";
                if (v == this.value) return;
                this.value = v;
                textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        // The Text that shows the typed text; a child one is made when none was wired.
        public Text textComponent
        {
            get
            {
                // Unity's getter only returns the wired Text, which is null when none was set, and
                // never makes one.
                if (!m_TextComponent)
                {
                    m_TextComponent = new GameObject("Text").AddComponent<Text>();
                    m_TextComponent.transform.SetParent(transform, false);
                }
                return m_TextComponent;
            }
            set => m_TextComponent = value;
        }

        // A click selects the field for editing.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable) Select();
        }
    }
}
