// Stand-in for TouchControlsKit's TCKInput: the static entry point that reads the axes of the enabled on-screen joysticks
// and the state of the on-screen buttons.
using System.Collections.Generic;
using UnityEngine;

namespace TouchControlsKit
{
    public static class TCKInput
    {
        private static bool active = true;
        // Joysticks in the scene (from Awake to OnDestroy).
        internal static readonly List<TCKJoystick> joysticks = new List<TCKJoystick>();
        // Buttons in the scene (from Awake to OnDestroy).
        internal static readonly List<TCKButton> buttons = new List<TCKButton>();

        // A new program (engine reset) starts with touch input on.
        static TCKInput()
        {
            EngineLoop.Resetting += () => active = true;
        }

        // Switches the whole touch input on or off; while off every axis reads zero.
        public static void SetActive(bool value)
        {
            active = value;
        }

        public static Vector2 GetAxis(string joystickName)
        {
            if (!active)
            {
                return Vector2.zero;
            }
            foreach (TCKJoystick joystick in joysticks)
            {
                if (joystick.identifier == joystickName)
                {
                    return joystick.isActiveAndEnabled ? joystick.axis : Vector2.zero;
                }
            }
            Debug.LogError("TCKInput.GetAxis: no joystick named " + joystickName);
            return Vector2.zero;
        }

        // Down: the press began this frame; Press: the button is held. An unknown, hidden or disabled button does nothing.
        public static bool GetAction(string buttonName, EActionEvent actionEvent)
        {
            if (!active)
            {
                return false;
            }
            foreach (TCKButton button in buttons)
            {
                if (button.identifier == buttonName && button.isActiveAndEnabled)
                {
                    return button.pressed && (actionEvent == EActionEvent.Press || button.downFrame == Time.frameCount);
                }
            }
            return false;
        }
    }

    public enum EActionEvent { Down, Press }
}
