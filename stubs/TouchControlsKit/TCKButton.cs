// Stand-in for TouchControlsKit's TCKButton: an on-screen button that shows its pressed sprite while held and its normal sprite
// otherwise; TCKInput.GetAction reads it by identifier.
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

        // Held now; the frame in which the press reads as Down (the next one, as with Input's keys).
        internal bool pressed;
        internal int downFrame;

        private void Awake()
        {
            TCKInput.buttons.Add(this);
        }

        private void OnDisable()
        {
            pressed = false;
        }

        private void OnDestroy()
        {
            TCKInput.buttons.Remove(this);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            pressed = true;
            downFrame = Time.frameCount + 1;
            SetSprite(pressedSprite);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressed = false;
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
