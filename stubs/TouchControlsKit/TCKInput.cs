// Stand-in for TouchControlsKit's TCKInput: the static entry point that reads the axes of the enabled on-screen joysticks.
using System.Collections.Generic;
using UnityEngine;

namespace TouchControlsKit
{
    public static class TCKInput
    {
        private static bool active = true;
        // Joysticks in the scene (from Awake to OnDestroy).
        internal static readonly List<TCKJoystick> joysticks = new List<TCKJoystick>();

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
    }
}
