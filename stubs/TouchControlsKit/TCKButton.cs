// Stand-in for TouchControlsKit's TCKButton: an on-screen button that shows its pressed sprite while held and its normal sprite otherwise.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TouchControlsKit
{
    public class TCKButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public string identifier;
        public Sprite normalSprite;
        public Sprite pressedSprite;

        public void OnPointerDown(PointerEventData eventData)
        {
            SetSprite(pressedSprite);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            SetSprite(normalSprite);
        }

        private void SetSprite(Sprite sprite)
        {
            Image image = GetComponent<Image>();
            if (image != null && sprite != null)
            {
                image.sprite = sprite;
            }
        }
    }
}
