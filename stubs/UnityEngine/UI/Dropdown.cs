// Stand-in for Unity's UI Dropdown: options, value (-> captionText and onValueChanged), ClearOptions, AddOptions.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        Text m_CaptionText;
        int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        // The caption: when not assigned, the child "Label"'s Text (Unity's default layout), else the first Text below.
        public Text captionText
        {
            get
            {
                // Unity does no such lookup: its captionText stays null until assigned.
                if (m_CaptionText == null)
                {
                    Transform label = transform.Find("Label");
                    m_CaptionText = label != null ? label.GetComponent<Text>() : null;
                    if (m_CaptionText == null) m_CaptionText = GetComponentInChildren<Text>(true);
                }
                return m_CaptionText;
            }
            set => m_CaptionText = value;
        }

        // Setting a new value clamps it to the options, shows it and raises onValueChanged; ignored while there are no options.
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = System.Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            Text caption = captionText;
            if (caption == null) return;
            caption.text = options.Count > 0 ? options[System.Math.Clamp(m_Value, 0, options.Count - 1)].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
