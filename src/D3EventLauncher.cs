/*
 * Routes touch input from a 2D UI accepter object to 3D scene objects. On each press it raycasts
 * from eventCamera at the latest touch position and remembers the D3EventListener it hits. The
 * following up, drag and click events all go to that same listener rather than being picked again.
 * If no accepter is bound before Start, Start binds UICanvas.lowestEventLayer. Without a camera
 * set through SetEventCamera or the field, no listener is ever found and none of the events go
 * anywhere.
 */
using UnityEngine;
using SLua;

[CustomLuaClass]
public class D3EventLauncher : MonoBehaviour 
{
    public Camera eventCamera;

    private UIEventListener m_acceptListener;
    /// <summary>
    /// Listener chosen by the latest press. Up and drag reuse it without clearing it. Click invokes
    /// it and then clears it, so a second click with no new press reaches nothing.
    /// </summary>
    private D3EventListener m_selectListener;

    /// <summary>
    /// When true, OnDown mirrors the touch x position across the screen width before picking the
    /// target.
    /// </summary>
    public static bool flipScreen
    {
        get;
        set;
    }

    public void SetEventCamera(Camera c)
    {
        eventCamera = c;
    }

    public void SetEventAccepter(GameObject go)
    {
        // Detach from the previous accepter first, so rebinding never leaves handlers on the old
        // object or attached twice on the same one.
        if (m_acceptListener != null)
        {
            m_acceptListener.onClick -= OnClick;
            m_acceptListener.onDown -= OnDown;
            m_acceptListener.onUp -= OnUp;
            m_acceptListener.onDrag -= OnDrag;
            m_acceptListener = null;
        }

        m_acceptListener = UIEventListener.Get(go);
        if (m_acceptListener != null)
        {
            m_acceptListener.onClick += OnClick;
            m_acceptListener.onDown += OnDown;
            m_acceptListener.onUp += OnUp;
            m_acceptListener.onDrag += OnDrag;
            m_acceptListener.ignoreClickIfDrag = true;
            m_acceptListener.ignoreClickDistance = 100.0f;
        }
        
    }

    void Start()
    {
        // Binds the default layer only when nothing was bound earlier, so a SetEventAccepter call
        // made before Start takes precedence.
        if (m_acceptListener == null)
        {
            SetEventAccepter(UICanvas.lowestEventLayer);
        }
    }

    void OnDestroy()
    {
        if (m_acceptListener != null)
        {
            m_acceptListener.onClick -= OnClick;
            m_acceptListener.onDown -= OnDown;
            m_acceptListener.onUp -= OnUp;
            m_acceptListener.onDrag -= OnDrag;
            m_acceptListener = null;
        }
    }

    private void OnClick(GameObject go)
    {
        Vector3 pos = GetCurrentPosition();
        if(flipScreen)
        {
            pos.x = Screen.width - pos.x;
        }

        // The click goes to the listener picked on press, not to whatever lies under the finger
        // now.
        if (m_selectListener != null && m_selectListener.onClick != null)
        {
            m_selectListener.onClick(m_selectListener.gameObject);
        }
        m_selectListener = null;
    }

    private void OnDown(GameObject go)
    {
        Vector3 pos = GetCurrentPosition();
        if(flipScreen)
        {
            // Mirrors x across the screen; e.g. with a width of 1080, a touch at x=100 is raycast
            // at x=980.
            pos.x = Screen.width - pos.x;
        }

        m_selectListener = RaycastFindListener(pos);
        if(m_selectListener != null)
        {
            // Hands the launcher's camera to the listener before its onDown runs, so the handler
            // can use it.
            m_selectListener.eventCamera = eventCamera;
            if (m_selectListener.onDown != null)
            {
                m_selectListener.onDown(m_selectListener.gameObject);
            }
        }
    }

    private void OnUp(GameObject go)
    {
        if (m_selectListener != null && m_selectListener.onUp != null)
        {
            m_selectListener.onUp(m_selectListener.gameObject);
        }
    }

    private void OnDrag(GameObject go)
    {
        if (m_selectListener != null && m_selectListener.onDrag != null)
        {
            m_selectListener.onDrag(m_selectListener.gameObject);
        }
    }

    private D3EventListener RaycastFindListener(Vector3 screenPos)
    {
        if (eventCamera == null)
        {
            return null;
        }

        RaycastHit hit;
        Ray ray = eventCamera.ScreenPointToRay(screenPos);
        // Only the nearest collider hit is considered. Its own GameObject must carry the listener,
        // since parents are not searched; D3EventListener.Get places the listener on that
        // collider's object.
        if (Physics.Raycast(ray, out hit) == false)
            return null;

        if (hit.transform == null)
            return null;

        D3EventListener listener = hit.transform.gameObject.GetComponent<D3EventListener>();
        return listener;
    }

    private Vector3 GetCurrentPosition()
    {
        if (Input.touchCount > 0)
        {
            // Uses the last entry in the touch array. With no touches it returns zero, the
            // bottom-left corner, so mouse-only input raycasts from there.
            Touch touch = Input.touches[Input.touchCount - 1];
            return touch.position;
        }

        return Vector3.zero;
    }
}
