/*
 * Keeps one UICanvas component on the scene's UI canvas as a lazily created static singleton and
 * offers static helpers around it: screen and design sizes from the CanvasScaler, conversions
 * between anchored, screen and world space, child attachment and lookup, and UI raycasts. The
 * first access to the instance finds the GameObject named UICanvas and adds the component, whose
 * Awake records itself as the singleton and caches the Canvas, CanvasScaler and GraphicRaycaster
 * that later calls read. SwitchCanvas moves the singleton to another canvas, and OnDestroy clears
 * the static reference only for the current singleton.
 */
using System.Collections.Generic;
using UnityEngine;
using SLua;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[CustomLuaClass]
public class UICanvas : MonoBehaviour
{
    //以控件中点为起点，右边和上边为正方向
    //将锚点相对控件坐标转换为控件中点相对控件坐标，范围为[(-w/2, -h/2), (w/2, h/2)]
    //屏幕坐标范围为[(0, 0), (screen.w, screen.h)]
    //世界坐标范围与相机视野有关

    // 静态部分
    static UICanvas m_instance = null;
    /// <summary>
    /// With no GameObject named UICanvas this returns null, which the guarded members turn into a
    /// zero, null or false result. Adding the component to an active GameObject runs its Awake at
    /// once, so the cached parts are ready before the getter returns.
    /// </summary>
    static UICanvas instance
    {
        get
        {
            if(m_instance != null)
            {
                return m_instance;
            }
            GameObject go = GameObject.Find("UICanvas");
            if(go == null)
            {
                return null;
            }
            m_instance = go.AddComponent<UICanvas>();
            return m_instance;
        }
    }

    // CanvasScaler中计算screen size的方法
    public static Vector2 size
    {
        get
        {
            if(instance == null)
            {
                return Vector2.zero;
            }
            // The result follows the CanvasScaler screen size only when the match is exactly 0
            // (width) or exactly 1 (height); any value in between falls back to raw screen pixels.
            // For example, with reference 1080x1920 on a 720x1600 screen matching width, the scale is 1.5
            // and the result is 1080x2400.
            if(instance.m_canvasScaler.matchWidthOrHeight == 0.0f)
            {
                int h = Mathf.CeilToInt(Screen.height * instance.m_canvasScaler.referenceResolution.x / Screen.width);
                return new Vector2(instance.m_canvasScaler.referenceResolution.x, h);
            }
            else if(instance.m_canvasScaler.matchWidthOrHeight == 1.0f)
            {
                int w = Mathf.CeilToInt(Screen.width * instance.m_canvasScaler.referenceResolution.y / Screen.height);
                return new Vector2(w, instance.m_canvasScaler.referenceResolution.y);
            }
            else
            {
                return new Vector2(Screen.width, Screen.height);
            }
        }
    }

    public static Vector2 designSize
    {
        get
        {
            if(instance == null)
            {
                return Vector2.zero;
            }
            return instance.m_canvasScaler.referenceResolution;
        }
    }

    public static Canvas canvas
    {
        get
        {
            if(instance == null)
            {
                return null;
            }
            return instance.m_canvas;
        }
    }

    public static Camera worldCamera
    {
        get
        {
            if(instance == null)
            {
                return null;
            }
            return instance.m_canvas.worldCamera;
        }
    }

    public static GameObject lowestEventLayer
    {
        get
        {
            if (instance == null)
            {
                return null;
            }
            return instance.m_lowestEventLayer;
        }
    }

    public static UICanvas SwitchCanvas (GameObject go)
    {
        if(instance != null)
        {
            // Destroy removes only this component, and only at frame end; clearing m_instance now
            // means the old component's OnDestroy will not clear the new singleton set below.
            Destroy(instance);
            m_instance = null;
        }
        // Takes any one active Canvas in the loaded scenes; with none, no singleton remains and
        // null is returned.
        Canvas c = FindObjectOfType<Canvas>();
        if(c == null)
        {
            return null;
        }
        m_instance = c.gameObject.AddComponent<UICanvas>();
        return m_instance;
    }

    // 将控件的锚点相对坐标转换为屏幕坐标
    public static Vector2 AnchoredToScreenPos(RectTransform rectTrans, Vector3 anchoredPos)
    {
        Vector3 worldPos = rectTrans.TransformPoint(anchoredPos);
        // A null camera makes RectTransformUtility treat the canvas as screen-space overlay; other
        // render modes need the canvas's world camera for the projection.
        Camera camera = instance.m_canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : instance.m_canvas.worldCamera;
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(camera, worldPos);
        return screenPos;
    }

    // 将世界空间坐标转换为屏幕空间坐标
    public static Vector2 WorldToScreenPos(Camera worldCamera, Vector3 worldPos)
    {
        Vector3 screenPos = worldCamera.WorldToScreenPoint(worldPos);
        return screenPos;
    }

    // 将屏幕坐标转换为控件中点相对控件坐标
    public static Vector2 ScreenToAnchoredPos(RectTransform rectTrans, Vector2 screenPos)
    {
        if(instance == null)
        {
            return Vector2.zero;
        }
        RectTransform parent = rectTrans.parent as RectTransform;
        Camera camera = instance.m_canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : instance.m_canvas.worldCamera;
        Vector2 middlePos = Vector2.zero;
        // Maps the screen point into the parent's local space, measured from the parent's pivot;
        // when the mapping fails, the offset below is skipped.
        if(RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, camera, out middlePos))
        {
            Vector2 parentSize = parent.rect.size;
            // Adds parentSize * (0.5 - anchorMin) per axis: a 200x100 parent with anchorMin (0, 0)
            // shifts the point by (100, 50), and anchorMin (0.5, 0.5) shifts it by zero.
            Vector2 delta = new Vector2(parentSize.x * (0.5f - rectTrans.anchorMin.x), parentSize.y * (0.5f - rectTrans.anchorMin.y));
            middlePos = middlePos + delta;
        }
        
        return middlePos;
    }

    // 将屏幕空间坐标转换为世界空间坐标
    public static Vector3 ScreenToWorldPos(Camera worldCamera, Vector2 screenPos)
    {
        if (instance == null)
        {
            return Vector2.zero;
        }
        Vector3 worldPos = worldCamera.ScreenToWorldPoint(screenPos);
        return worldPos;
    }

    // 获取控件在屏幕空间中的矩形
    public static Rect GetRectInScreen(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        Camera camera = instance.m_canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : instance.m_canvas.worldCamera;
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        // give the rect's origin and, by difference, its size.
        Vector3 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
        Vector3 max = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
        return new Rect(min, max - min);
    }

    //--------------------------------

    public static void AddChild(GameObject child)
    {
        if(instance == null)
        {
            return;
        }
        if(child == null)
        {
            Debug.LogError("can't add nil child to parent !");
            return;
        }
        Transform t = child.transform;
        // Resets the local transform so the child sits at the canvas origin at unit scale; only
        // the child's own layer is set, not its descendants'.
        t.SetParent(instance.transform);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        child.layer = instance.gameObject.layer;
    }

    public static GameObject Find(string path)
    {
        if(instance == null)
        {
            return null;
        }
        Transform t = instance.transform.Find(path);
        return t == null ? null : t.gameObject;
    }

    public static object FindComp(string path, System.Type t)
    {
        if(instance == null)
        {
            return null;
        }
        Transform target = instance.transform.Find(path);
        if (target == null)
        {
            return null;
        }
        return target.gameObject.GetComponent(t);
    }

    // 检查屏幕坐标点被哪些ui控件占据
    public static bool CheckGuiRaycastObjects(Vector3 screenPos, out List<RaycastResult> result)
    {
        if(instance == null)
        {
            result = null;
            return false;
        }
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.pressPosition = new Vector2(screenPos.x, screenPos.y);
        eventData.position = new Vector2(screenPos.x, screenPos.y);
        result = new List<RaycastResult>();
        // Raycasts only against this canvas's GraphicRaycaster, so graphics on other canvases are
        // not reported; when nothing is hit the list is empty, not null.
        instance.m_graphicRaycaster.Raycast(eventData, result);
        return result.Count != 0;
    }

    // 所有最底层的渲染都应该挂在LowestEventLayer下
    private UnityEngine.Canvas m_canvas;
    private UnityEngine.UI.CanvasScaler m_canvasScaler;
    private UnityEngine.UI.GraphicRaycaster m_graphicRaycaster;
    private UnityEngine.GameObject m_lowestEventLayer;
    
    void Awake()
    {
        // A second UICanvas leaves the existing singleton untouched and caches nothing, so its own
        // fields stay null.
        if(m_instance != null && m_instance != this)
        {
            return;
        }
        m_instance = this;
        m_canvas = this.gameObject.GetComponent<Canvas>();
        m_canvasScaler = this.gameObject.GetComponent<CanvasScaler>();
        m_graphicRaycaster = this.gameObject.GetComponent<GraphicRaycaster>();
        m_lowestEventLayer = this.gameObject;

        // A transparent Image on the canvas root, sized to the reference resolution, gives
        // raycasts a target behind every other control; this root is what lowestEventLayer
        // returns.
        UnityEngine.UI.Image image = m_lowestEventLayer.AddComponent<Image>();
        image.rectTransform.sizeDelta = m_canvasScaler.referenceResolution;
        image.color = Color.clear;
    }

    void OnDestroy()
    {
        if(m_instance == this)
        {
            m_instance = null;
        }
    }
}
