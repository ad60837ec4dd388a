// Stand-in for Unity's UI ScrollRect: the content rect and the onValueChanged event.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        RectTransform m_Content;

        // When not assigned, the child "Viewport/Content" (Unity's default Scroll View layout).
        public RectTransform content
        {
            get
            {
                // Unity does no such lookup.
                if (m_Content == null) m_Content = transform.Find("Viewport/Content") as RectTransform;
                return m_Content;
            }
            set => m_Content = value;
        }

        public UnityEvent<Vector2> onValueChanged { get; set; } = new UnityEvent<Vector2>();

    }
}
