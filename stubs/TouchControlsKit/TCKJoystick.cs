// Stand-in for TouchControlsKit's TCKJoystick: an on-screen stick whose axis (x, y in -1..1) is set by touch input and read through TCKInput.GetAxis.
using UnityEngine;
using UnityEngine.UI;

namespace TouchControlsKit
{
    public class TCKJoystick : MonoBehaviour
    {
        // Name TCKInput.GetAxis looks the stick up by; the object's name when not set.
        public string identifier;
        // Current stick deflection; the input side (a touch, a test) writes it.
        public Vector2 axis;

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
            axis = Vector2.zero;
        }

        private void OnDestroy()
        {
            TCKInput.joysticks.Remove(this);
        }
    }
}
