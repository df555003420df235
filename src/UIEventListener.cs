/*
 * Turns pointer-down, pointer-up and click events on one UI GameObject into optional callbacks
 * that receive that GameObject, and polls touches each frame to report drags and to make up for a
 * release the event system missed. Get attaches or reuses the component and records the singleton
 * canvas. A down event starts tracking, Update reports movement while tracking, and a release or
 * the end of all touches stops it; the stored down and up positions decide whether a click after a
 * drag is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using SLua;

[CustomLuaClass]
public class UIEventListener : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public System.Action<GameObject> onClick;
    public System.Action<GameObject> onDown;
    public System.Action<GameObject> onUp;
    public System.Action<GameObject> onDrag;
    public object param;

    private bool m_bDown = false;
    private Vector3 m_downPos = Vector2.zero;
    private Vector3 m_upPos = Vector2.zero;
    private Vector3 m_movePos = Vector2.zero;
    /// <summary>
    /// Compared with the squared distance between the down and up positions, so 144 lets the
    /// pointer move up to 12 pixels before a click is dropped.
    /// </summary>
    private float m_ignoreClickDistance = 144;
    private bool m_bIgnoreClickIfDrag = false;
    private Canvas m_canvas;

    public bool ignoreClickIfDrag // 拖拽后，消失抬起位置与按下位置的距离超出一定范围，则忽略click事件（注意还是有onDown、onUp事件）
    {
        get { return m_bIgnoreClickIfDrag; }
        set { m_bIgnoreClickIfDrag = value; }
    }

    public float ignoreClickDistance
    {
        get { return m_ignoreClickDistance; }
        set { m_ignoreClickDistance = value; }
    }

    public bool compatibleScrollParent {get; set;}

    public Canvas canvas
    {
        get { return m_canvas; }
    }

    public void ResetDrag()
    {
        m_bDown = false;
    }

    //--------------------------
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        { listener = go.AddComponent<UIEventListener>(); }
        listener.m_canvas = UICanvas.canvas;
        return listener;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (m_bIgnoreClickIfDrag)
        {
            Vector3 delta = m_upPos - m_downPos;
            delta.z = 0;
            if(delta.sqrMagnitude > m_ignoreClickDistance)
            {
                return;
            }
        }
        if(onClick != null)
        {
            onClick(this.gameObject);
        }
    }


    public virtual void OnPointerDown(PointerEventData eventData)
    {
        m_bDown = true;
        m_downPos = GetCurrentPosition();
        m_movePos = m_downPos;

        if (onDown != null)
        {
            onDown(this.gameObject);
        }
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        m_upPos = GetCurrentPosition();
        // With compatibleScrollParent set, the release leaves tracking on, and onUp waits until
        // Update sees that no touch remains.
        if(compatibleScrollParent)
        {
            return;
        }
        m_bDown = false;
        if (onUp != null)
        {
            onUp(this.gameObject);
        }
    }

    void Update()
    {
        if(m_bDown)
        {
            // 当鼠标按住ui后把鼠标拖出程序窗口，会丢失抬起事件，要处理该情况
            if(!IsTouchScreen())
            {
                m_bDown = false;
                if(compatibleScrollParent)
                {
                    if (onUp != null)
                    {
                        onUp(this.gameObject);
                    }
                }
                return;
            }

            if (onDrag != null)
            {
                Vector3 pos = GetCurrentPosition();
                // onDrag fires only when the touch position changed since the last report, not on
                // every frame while held.
                if((pos - m_movePos).sqrMagnitude > 0)
                {
                    m_movePos = pos;
                    onDrag(this.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Reads touch input only, taking the last touch in the list; with no touch it returns zero, so
    /// mouse-only input records every position as the origin.
    /// </summary>
    static Vector3 GetCurrentPosition()
    {
        if (Input.touchCount > 0)
        {
            return new Vector3(Input.touches[Input.touchCount - 1].position.x, Input.touches[Input.touchCount - 1].position.y, 0f);
        }
        else
        {
            return Vector3.zero;
        }
    }

    static bool IsTouchScreen()
    {
        return Input.touchCount > 0;
    }
}
