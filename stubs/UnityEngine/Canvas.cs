// Stand-in for Unity's Canvas, CanvasRenderer, Font and RectTransformUtility: a root screen-space
// canvas spans the screen, one unit a pixel, so UI under it has real screen rectangles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour, IRectComponent
    {
        const float PlaneDistance = 100;

        public RenderMode renderMode;
        public Camera worldCamera;

        /// <summary>The camera that maps this canvas to the screen; null for an overlay (1:1).</summary>
        internal Camera eventCamera { get { return renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera; } }

        internal static Camera CameraFor(Component c)
        {
            Canvas canvas = c.GetComponentInParent<Canvas>();
            return canvas == null ? null : canvas.eventCamera;
        }

        void OnEnable()
        {
            Fit();
        }

        void Update()
        {
            Fit();
        }

        /// <summary>Drives a root screen-space canvas to the screen: Screen.width x Screen.height
        /// centred at (W/2, H/2) for an overlay, or facing its camera at the plane distance, as Unity does.</summary>
        internal void Fit()
        {
            if (renderMode == RenderMode.WorldSpace || (transform.parent != null && transform.parent.GetComponentInParent<Canvas>() != null))
                return;
            RectTransform rt = (RectTransform)transform;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            Camera cam = eventCamera;
            if (cam == null)
            {
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                rt.localScale = Vector3.one;
                return;
            }
            float s = 2 * PlaneDistance * (float)Math.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2) / Screen.height;
            rt.rotation = cam.transform.rotation;
            rt.position = cam.transform.position + cam.transform.rotation * new Vector3(0, 0, PlaneDistance);
            rt.localScale = new Vector3(s, s, s);
        }
    }

    /// <summary>Added with every Graphic; holds the alpha that tweens fade.</summary>
    public sealed class CanvasRenderer : Component
    {
        float m_alpha = 1;

        public float GetAlpha() { return m_alpha; }

        public void SetAlpha(float alpha) { m_alpha = alpha; }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public struct CharacterInfo
    {
        public int index;
        public int advance;
    }

    /// <summary>Metrics: an advance of half the size for ASCII, the full size otherwise, for the
    /// characters requested at that size.</summary>
    public sealed class Font : Object
    {
        readonly HashSet<long> m_requested = new HashSet<long>();

        public Font(string name)
        {
            this.name = name;
        }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
            foreach (char c in characters)
                m_requested.Add(((long)size << 16) | c);
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = default(CharacterInfo);
            if (!m_requested.Contains(((long)size << 16) | ch))
                return false;
            info.index = ch;
            info.advance = ch < 128 ? size / 2 : size;
            return true;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With a null camera (overlay) world space is screen space.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>Where the screen point's ray meets the rectangle's plane, in its local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100), new Vector3(0, 0, 1)) : cam.ScreenPointToRay(screenPoint);
            Vector3 normal = rect.rotation * new Vector3(0, 0, 1);
            float dn = Vector3.Dot(ray.direction, normal);
            if (Math.Abs(dn) < 1e-6f)
                return false;
            float t = Vector3.Dot(rect.position - ray.origin, normal) / dn;
            if (t < 0)
                return false;
            localPoint = rect.InverseTransformPoint(ray.origin + ray.direction * t);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_calls.ToArray())
            {
                try
                {
                    call(arg0);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
