// Stand-in for Unity's EventSystems: the host's touch, raycast on the GraphicRaycasters, delivered
// to the pointer and drag handler interfaces up the hierarchy as Unity's input module does.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 pressPosition;
        public Vector2 delta;
        public GameObject pointerPress;
        public GameObject pointerDrag;
        public bool dragging;
        public bool eligibleForClick;

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>Events go out while an enabled EventSystem exists (EventSystem.current); the host
    /// hooks keep Input in step either way: one touch at the pointer while pressed.</summary>
    public class EventSystem : MonoBehaviour
    {
        const float DragThreshold = 10;

        static PointerEventData s_pointer;

        public static EventSystem current { get; set; }

        void OnEnable()
        {
            if (!current)
                current = this;
        }

        void OnDisable()
        {
            if (current == this)
                current = null;
        }

        /// <summary>Host hook: a finger touches the screen at position.</summary>
        public static void Press(Vector2 position)
        {
            if (s_pointer != null)
                Release(s_pointer.position);
            PointerEventData e = new PointerEventData(current) { position = position, pressPosition = position, eligibleForClick = true };
            s_pointer = e;
            Input.SetTouches(position);
            if (!current)
                return;
            GameObject hit = RaycastTop(e);
            e.pointerPress = Handler<IPointerDownHandler>(hit);
            Execute<IPointerDownHandler>(e.pointerPress, h => h.OnPointerDown(e));
            if (e.pointerPress == null)
                e.pointerPress = Handler<IPointerClickHandler>(hit);
            e.pointerDrag = Handler<IDragHandler>(hit);
        }

        /// <summary>Host hook: the pressed finger moves to position. Past a few pixels from the
        /// press the drag begins; the pressed object, if it is not the dragged one, gets its up.</summary>
        public static void Drag(Vector2 position)
        {
            PointerEventData e = s_pointer;
            if (e == null || position == e.position)
                return;
            e.delta = position - e.position;
            e.position = position;
            Input.SetTouches(position);
            if (!current || e.pointerDrag == null)
                return;
            if (!e.dragging && (e.position - e.pressPosition).sqrMagnitude >= DragThreshold * DragThreshold)
            {
                Execute<IBeginDragHandler>(e.pointerDrag, h => h.OnBeginDrag(e));
                e.dragging = true;
            }
            if (!e.dragging)
                return;
            if (e.pointerPress != e.pointerDrag)
            {
                Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
                e.eligibleForClick = false;
                e.pointerPress = null;
            }
            Execute<IDragHandler>(e.pointerDrag, h => h.OnDrag(e));
        }

        /// <summary>Host hook: the finger lifts at position (moving there first). Up goes to the
        /// pressed object, click too if the release is over it, then the drag ends.</summary>
        public static void Release(Vector2 position)
        {
            PointerEventData e = s_pointer;
            if (e == null)
                return;
            Drag(position);
            if (current)
            {
                GameObject hit = RaycastTop(e);
                Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
                if (e.eligibleForClick && e.pointerPress != null && Handler<IPointerClickHandler>(hit) == e.pointerPress)
                    Execute<IPointerClickHandler>(e.pointerPress, h => h.OnPointerClick(e));
                if (e.dragging)
                    Execute<IEndDragHandler>(e.pointerDrag, h => h.OnEndDrag(e));
            }
            s_pointer = null;
            Input.SetTouches();
        }

        internal static void ResetPointer()
        {
            s_pointer = null;
            current = null;
        }

        /// <summary>The topmost graphic under the pointer; later canvases lie over earlier ones.</summary>
        static GameObject RaycastTop(PointerEventData e)
        {
            var results = new List<RaycastResult>();
            List<GraphicRaycaster> raycasters = Physics.Active<GraphicRaycaster>();
            for (int i = raycasters.Count - 1; i >= 0 && results.Count == 0; i--)
                if (raycasters[i].enabled)
                    raycasters[i].Raycast(e, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        static bool Receives(object handler)
        {
            Behaviour b = handler as Behaviour;
            return b == null || b.isActiveAndEnabled;
        }

        /// <summary>The nearest object up the parent chain with a live handler of type T.</summary>
        static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go ? go.transform : null; t != null; t = t.parent)
                foreach (T h in t.gameObject.GetComponents<T>())
                    if (Receives(h))
                        return t.gameObject;
            return null;
        }

        /// <summary>Calls every live handler of type T on the object; an exception is logged.</summary>
        static void Execute<T>(GameObject go, Action<T> call)
        {
            if (!go)
                return;
            foreach (T h in go.GetComponents<T>())
            {
                if (!Receives(h))
                    continue;
                try
                {
                    call(h);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            }
        }
    }
}
