// Stand-in for TouchControlsKit's TCKJoystick: an on-screen stick whose axis (x, y in -1..1) is set by touch input and read through TCKInput.GetAxis.
// A touch or drag on it deflects the stick toward the touch point (at most borderSize from its center) and moves the stick image there.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TouchControlsKit
{
    public class TCKJoystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        // Name TCKInput.GetAxis looks the stick up by; the object's name when not set.
        public string identifier;
        // Current stick deflection; the input side (a touch, a test) writes it.
        public Vector2 axis;
        // The stick image, moved inside its background as the stick deflects.
        public RectTransform joystickImage;
        public float borderSize = 80f;

        private bool showTouchZone = true;

        // Shows or hides the touch zone (the Image on the stick object) without taking it out of pointer input.
        public bool ShowTouchZone
        {
            get => showTouchZone;
            set
            {
                showTouchZone = value;
                Image zone = GetComponent<Image>();
                if (zone != null)
                {
                    Color c = zone.color;
                    zone.color = new Color(c.r, c.g, c.b, value ? 1f : 0f);
                }
            }
        }

        private void Awake()
        {
            if (string.IsNullOrEmpty(identifier))
            {
                identifier = name;
            }
            TCKInput.joysticks.Add(this);
        }

        private void OnDisable()
        {
            SetAxis(Vector2.zero);
        }

        public void OnPointerDown(PointerEventData eventData) => OnDrag(eventData);

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 offset = (eventData.position - (Vector2)transform.position) / borderSize;
            SetAxis(offset.magnitude > 1f ? offset.normalized : offset);
        }

        public void OnPointerUp(PointerEventData eventData) => SetAxis(Vector2.zero);

        private void SetAxis(Vector2 value)
        {
            axis = value;
            if (joystickImage != null)
            {
                joystickImage.anchoredPosition = value * borderSize;
            }
        }

        private void OnDestroy()
        {
            TCKInput.joysticks.Remove(this);
        }
    }
}
