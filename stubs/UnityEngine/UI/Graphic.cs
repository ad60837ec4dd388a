// Stand-in for Unity's UI Graphic base (color, material, raycastTarget, rectTransform, canvas, depth) and GraphicRaycaster. Nothing is drawn.
using System.Linq;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        // draw order under its canvas: the hierarchy order of the active nodes, -1 when it is not drawn
        public int depth => canvas == null ? -1 : canvas.gameObject.DepthFirst(false).ToList().IndexOf(gameObject);
    }

    public class GraphicRaycaster : MonoBehaviour
    {
        public bool ignoreReversedGraphics { get; set; } = true;
    }
}
