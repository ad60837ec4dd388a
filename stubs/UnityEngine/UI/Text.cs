// Stand-in for Unity's UI Text: keeps text and style; preferred size is a plain estimate from the characters and fontSize.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        string m_Text = "";

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }

        // Widest line: full-width (CJK) characters count fontSize, others half of it.
        public float preferredWidth
        {
            get
            {
                float max = 0f;
                foreach (string line in m_Text.Split('\n'))
                {
                    float w = 0f;
                    foreach (char ch in line) w += ch >= '\u2E80' ? fontSize : fontSize * 0.5f;
                    if (w > max) max = w;
                }
                return max;
            }
        }

        // Lines times a line height of 1.15 x fontSize.
        public float preferredHeight => m_Text.Split('\n').Length * fontSize * 1.15f;
    }
}
