// Stand-in for Control Freak 2 CF2Input: its touch controls are not rebuilt, so each call reads the
// same axis or button from UnityEngine.Input.
using UnityEngine;

namespace ControlFreak2
{
    public static class CF2Input
    {
        public static float GetAxis(string axisName)
        {
            return Input.GetAxis(axisName);
        }

        public static bool GetButton(string buttonName)
        {
            return Input.GetButton(buttonName);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return Input.GetButtonDown(buttonName);
        }
    }
}
