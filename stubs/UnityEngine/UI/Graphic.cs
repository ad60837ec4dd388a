// Stand-in for Unity's UI Graphic base (color, material, raycastTarget, rectTransform) and GraphicRaycaster. Nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class GraphicRaycaster : MonoBehaviour
    {
        public bool ignoreReversedGraphics { get; set; } = true;
    }
}
