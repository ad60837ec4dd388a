using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>The close button inside a panel: a press hides the panel it sits in.</summary>
    public class ClosePanel : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            if (transform.parent != null) transform.parent.gameObject.SetActive(false);
        }
    }
}
