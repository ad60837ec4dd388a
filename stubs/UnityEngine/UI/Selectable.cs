// Stand-in for Unity's UI Selectable family: Button (click -> onClick), Toggle (click flips isOn), Slider (clamped value -> onValueChanged).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        protected bool IsActiveAndInteractable() => isActiveAndEnabled && interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActiveAndInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// A plain property with no onValueChanged event, unlike Unity's Toggle, so neither clicks
        /// nor assignments notify listeners.
        /// </summary>
        public bool isOn { get; set; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActiveAndInteractable()) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        float m_Value;

        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float value
        {
            get => m_Value;
            set
            {
                float v = System.Math.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
