// Stand-in for Unity's Screen and Input: the device's screen size, touches and pointer axes, set by the host.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        static Touch[] s_touches = new Touch[0];
        static Vector2 s_delta;
        static int s_deltaFrame = -1;

        public static int touchCount { get { return s_touches.Length; } }

        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

        /// <summary>"Mouse X" and "Mouse Y": the pointer's last move, zero once a frame has passed without one.</summary>
        public static float GetAxis(string axisName)
        {
            if (Time.frameCount > s_deltaFrame)
                return 0;
            return axisName == "Mouse X" ? s_delta.x : axisName == "Mouse Y" ? s_delta.y : 0;
        }

        /// <summary>Host hook: the fingers now on the screen (none: every finger lifted).</summary>
        public static void SetTouches(params Vector2[] positions)
        {
            s_touches = Array.ConvertAll(positions, p => new Touch { position = p });
        }

        /// <summary>Host hook: the pointer moved by delta; the axes report it now and in the next frame.</summary>
        public static void SetMouseDelta(Vector2 delta)
        {
            s_delta = delta;
            s_deltaFrame = Time.frameCount + 1;
        }

        internal static void Reset()
        {
            Screen.width = 1080;
            Screen.height = 1920;
            SetTouches();
            s_deltaFrame = -1;
            EventSystems.EventSystem.ResetPointer();
        }
    }
}
