// Stand-in for Unity's Screen and Input: the device's screen size and touches, set by the host.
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

        public static int touchCount { get { return s_touches.Length; } }

        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

        /// <summary>Host hook: the fingers now on the screen (none: every finger lifted).</summary>
        public static void SetTouches(params Vector2[] positions)
        {
            s_touches = Array.ConvertAll(positions, p => new Touch { position = p });
        }

        internal static void Reset()
        {
            Screen.width = 1080;
            Screen.height = 1920;
            SetTouches();
            EventSystems.EventSystem.ResetPointer();
        }
    }
}
