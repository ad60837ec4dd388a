using UnityEngine;
using UnityEngine.EventSystems;

namespace PeltaRen
{
    /// <summary>A close button that destroys needClosePanel when pressed.</summary>
    public class CloseBtn : MonoBehaviour, IPointerDownHandler
    {
        public GameObject needClosePanel;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (needClosePanel != null) Destroy(needClosePanel);
        }
    }
}
