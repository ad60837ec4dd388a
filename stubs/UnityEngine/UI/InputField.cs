// Stand-in for Unity's UI InputField: text (-> onValueChanged), focus by ActivateInputField, onEndEdit when focus leaves it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IDeselectHandler
    {
        string m_Text = "";

        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        // Focuses the field: it becomes the EventSystem's selected object.
        public void ActivateInputField()
        {
            if (!IsActiveAndInteractable()) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
            isFocused = true;
        }

        // Selecting another object (or none) ends the edit.
        public virtual void OnDeselect(BaseEventData eventData)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
    }
}
