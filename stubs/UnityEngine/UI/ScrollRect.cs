// Stand-in for Unity's UI ScrollRect: the content rect and the scroll position, whose changes raise onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        RectTransform m_Content;
        Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        // When not assigned, the child "Viewport/Content" (Unity's default Scroll View layout).
        public RectTransform content
        {
            get
            {
                if (m_Content == null) m_Content = transform.Find("Viewport/Content") as RectTransform;
                return m_Content;
            }
            set => m_Content = value;
        }

        public UnityEvent<Vector2> onValueChanged { get; set; } = new UnityEvent<Vector2>();

        // 0..1 per axis; (0, 1) = top left, y = 0 = scrolled to the bottom.
        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                if (value == m_NormalizedPosition) return;
                m_NormalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
