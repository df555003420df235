// Stand-in for Unity's UI components (UnityEngine.UI): graphics, the canvas scaler and raycaster,
// the scroll rect and the input field. Each gives its GameObject a RectTransform.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour, IRectComponent
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        void Awake()
        {
            if (GetComponent<CanvasRenderer>() == null)
                gameObject.AddComponent<CanvasRenderer>();
        }
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public Font font = new Font("Arial");
        public int fontSize = 14;
        public FontStyle fontStyle;
    }

    public class CanvasScaler : MonoBehaviour, IRectComponent
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : MonoBehaviour, IRectComponent
    {
        /// <summary>Appends the raycast-target graphics of this object's canvas whose screen
        /// rectangle holds the point, topmost first (later siblings and children draw on top).</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.enabled)
                return;
            canvas.Fit();
            Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                if (g.enabled && g.raycastTarget && g.GetComponentInParent<Canvas>() == canvas && ScreenRect(g.rectTransform, canvas.eventCamera).Contains(eventData.position))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }

        static Rect ScreenRect(RectTransform rt, Camera cam)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (Vector3 w in corners)
            {
                Vector2 p = RectTransformUtility.WorldToScreenPoint(cam, w);
                x0 = Math.Min(x0, p.x);
                y0 = Math.Min(y0, p.y);
                x1 = Math.Max(x1, p.x);
                y1 = Math.Max(y1, p.y);
            }
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }
    }

    /// <summary>Drags move content on the enabled axes; Clamped keeps the content over the view
    /// (this object's rectangle), the other movement types move freely. No inertia.</summary>
    public class ScrollRect : MonoBehaviour, IRectComponent, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();

        bool m_dragging;

        internal override void OnCloned()
        {
            base.OnCloned();
            onValueChanged = new UnityEvent<Vector2>();
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
            m_dragging = false;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            m_dragging = isActiveAndEnabled && content != null;
        }

        /// <summary>Moves content by the pointer's move (eventData.delta), measured in this rectangle's space.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 from, to;
            RectTransform view = (RectTransform)transform;
            Camera cam = Canvas.CameraFor(this);
            if (!m_dragging || !isActiveAndEnabled || content == null
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(view, eventData.position - eventData.delta, cam, out from)
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(view, eventData.position, cam, out to))
                return;
            Vector2 position = content.anchoredPosition + to - from;
            if (movementType == MovementType.Clamped)
                position += ClampOffset(position - content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_dragging = false;
        }

        /// <summary>Nothing keeps moving after a drag in the stand-in, so there is nothing to stop.</summary>
        public virtual void StopMovement()
        {
        }

        /// <summary>Moves the content on the enabled axes and raises onValueChanged with the
        /// normalized position when it moved.</summary>
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal)
                position.x = content.anchoredPosition.x;
            if (!vertical)
                position.y = content.anchoredPosition.y;
            if (position == content.anchoredPosition)
                return;
            content.anchoredPosition = position;
            Vector2 min, max;
            Rect view = Bounds(Vector2.zero, out min, out max);
            onValueChanged.Invoke(new Vector2(Normalized(view.xMin, view.width, min.x, max.x), Normalized(view.yMin, view.height, min.y, max.y)));
        }

        /// <summary>The view rectangle, and the content's corners moved by delta, in the view's space.</summary>
        Rect Bounds(Vector2 delta, out Vector2 min, out Vector2 max)
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            min = (Vector2)transform.InverseTransformPoint(corners[0]) + delta;
            max = (Vector2)transform.InverseTransformPoint(corners[2]) + delta;
            return ((RectTransform)transform).rect;
        }

        Vector2 ClampOffset(Vector2 delta)
        {
            Vector2 min, max;
            Rect view = Bounds(delta, out min, out max);
            return new Vector2(Clamp(view.xMin, view.xMax, min.x, max.x, content.pivot.x), Clamp(view.yMin, view.yMax, min.y, max.y, content.pivot.y));
        }

        /// <summary>Content smaller than the view is kept where its pivot puts it; larger content
        /// may not leave a gap at either edge.</summary>
        static float Clamp(float viewMin, float viewMax, float min, float max, float pivot)
        {
            float grow = (viewMax - viewMin) - (max - min);
            if (grow > 0)
            {
                min -= grow * pivot;
                max += grow * (1 - pivot);
            }
            if (min > viewMin)
                return viewMin - min;
            if (max < viewMax)
                return viewMax - max;
            return 0;
        }

        static float Normalized(float viewMin, float viewSize, float min, float max)
        {
            float range = (max - min) - viewSize;
            if (range <= 1e-4f)
                return viewMin > min ? 1 : 0;
            return (viewMin - min) / range;
        }
    }

    /// <summary>Setting text to a new value raises onValueChanged, as typing does.</summary>
    public class InputField : MonoBehaviour, IRectComponent
    {
        string m_text = string.Empty;

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get { return m_text; }
            set
            {
                value = value ?? string.Empty;
                if (value == m_text)
                    return;
                m_text = value;
                onValueChanged.Invoke(value);
            }
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            onValueChanged = new UnityEvent<string>();
        }
    }
}
