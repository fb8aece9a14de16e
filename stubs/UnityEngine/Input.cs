// Stand-in for Unity's Input: the host sets axes, buttons and the mouse; down/up edges last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        private static readonly Dictionary<string, bool> s_buttons = new Dictionary<string, bool>();
        private static readonly Dictionary<string, int> s_buttonEdge = new Dictionary<string, int>();
        private static bool s_mouse;
        private static int s_mouseEdgeFrame = -1;
        private static Vector3 s_mousePosition;

        public static Vector3 mousePosition { get { return s_mousePosition; } }
        /// <summary>
        /// An axis the host never set reads as 0 here, and GetButton reads an unset button as
        /// false. Unity throws an ArgumentException for an axis or button that is not set up in the
        /// input manager.
        /// </summary>
        public static float GetAxis(string axisName) { return s_axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static bool GetButton(string buttonName) { return s_buttons.TryGetValue(buttonName, out bool v) && v; }
        public static bool GetButtonDown(string buttonName) { return GetButton(buttonName) && IsEdge(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !GetButton(buttonName) && IsEdge(buttonName); }
        /// <summary>
        /// Only button 0 is modelled. Buttons 1 and 2 are always false here, unlike Unity, where
        /// they report the right and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouse && MouseEdge(); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !s_mouse && MouseEdge(); }

        // An edge set between frames is seen during the next frame; one set inside a frame, during that frame.
        private static int EdgeFrame { get { return EngineLoop.s_inFrame ? Time.frameCount : Time.frameCount + 1; } }
        private static bool IsEdge(string name) { return s_buttonEdge.TryGetValue(name, out int f) && f == Time.frameCount; }
        private static bool MouseEdge() { return s_mouseEdgeFrame == Time.frameCount; }

        // Host-facing setters.
        public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
        public static void SetButton(string buttonName, bool down)
        {
            if (GetButton(buttonName) != down) { s_buttonEdge[buttonName] = EdgeFrame; }
            s_buttons[buttonName] = down;
        }
        public static void SetMouse(Vector3 position, bool down)
        {
            s_mousePosition = position;
            if (s_mouse != down) { s_mouseEdgeFrame = EdgeFrame; }
            s_mouse = down;
        }

        internal static void Reset()
        {
            s_axes.Clear(); s_buttons.Clear(); s_buttonEdge.Clear();
            s_mouse = false; s_mouseEdgeFrame = -1; s_mousePosition = new Vector3(0, 0, 0);
        }
    }
}
