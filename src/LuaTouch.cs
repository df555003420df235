/*
 * Routes pointer, input-field and scroll events from a GameObject to Lua functions. Each static
 * Reg method finds or adds a LuaTouch component and forwards to the matching instance method. That
 * method hooks one of this component's handlers into UIEventListener for objects with a
 * RectTransform, or into D3EventListener for other objects, and stores the Lua function and table
 * as a LuaCallback. Each handler then passes the GameObject, the new text or the scroll position
 * to its stored callback, if any. Registering again replaces the earlier callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using SLua;

[CustomLuaClass]
public class LuaTouch : MonoBehaviour
{
    /// <summary>
    /// One callback per event kind; null means the event stays hooked but is ignored.
    /// </summary>
    LuaCallback onClick;
    LuaCallback onDown;
    LuaCallback onUp;
    LuaCallback onDrag;
    LuaCallback onInputChanged;
    LuaCallback onScrollChanged;

    /// <summary>
    /// -1 until first checked, then 1 for objects with a RectTransform and 0 otherwise. The value
    /// is cached, so a RectTransform added later does not switch listeners.
    /// </summary>
    int nodeType = -1;

    public static void RegClickEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }
        
        // Reuses the existing component so all Reg calls on one object share the same callbacks.
        LuaTouch lt = go.GetComponent<LuaTouch>();
        if (null == lt)
        {
            lt = go.AddComponent<LuaTouch>();
        }
        lt.RegClickEvent(func, tb);
    }

    public static void RegDownEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaTouch lt = go.GetComponent<LuaTouch>();
        if (null == lt)
        {
            lt = go.AddComponent<LuaTouch>();
        }
        lt.RegDownEvent(func, tb);
    }

    public static void RegUpEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaTouch lt = go.GetComponent<LuaTouch>();
        if (null == lt)
        {
            lt = go.AddComponent<LuaTouch>();
        }
        lt.RegUpEvent(func, tb);
    }

    public static void RegDragEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaTouch lt = go.GetComponent<LuaTouch>();
        if (null == lt)
        {
            lt = go.AddComponent<LuaTouch>();
        }
        lt.RegDragEvent(func, tb);
    }

    public static void RegInputChangedEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaTouch lt = go.GetComponent<LuaTouch>();
        if (null == lt)
        {
            lt = go.AddComponent<LuaTouch>();
        }
        lt.RegInputChangedEvent(func, tb);
    }

    public static void RegScrollChangeEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaTouch lt = go.GetComponent<LuaTouch>();
        if (null == lt)
        {
            lt = go.AddComponent<LuaTouch>();
        }
        lt.RegScrollChangeEvent(func, tb);
    }

    void RegClickEvent(LuaFunction func, LuaTable tb)
    {
        if (nodeType == -1)
        {
            nodeType = IsUINode() ? 1 : 0;
        }
        if (nodeType == 1)
        {
            // Assignment replaces any handler already set on the listener for this event instead
            // of adding another.
            UIEventListener.Get(gameObject).onClick = OnClick;
        }
        else
        {
            D3EventListener.Get(gameObject).onClick = OnClick;
        }
        // A null function clears the callback. The listener stays attached, and OnClick then does
        // nothing.
        if (func != null)
        {
            onClick = new LuaCallback(func, tb);
        }
        else
        {
            onClick = null;
        }
    }

    void RegDownEvent(LuaFunction func, LuaTable tb)
    {
        if (nodeType == -1)
        {
            nodeType = IsUINode() ? 1 : 0;
        }
        if (nodeType == 1)
        {
            UIEventListener.Get(gameObject).onDown = OnDown;
        }
        else
        {
            D3EventListener.Get(gameObject).onDown = OnDown;
        }

        if (func != null)
        {
            onDown = new LuaCallback(func, tb);
        }
        else
        {
            onDown = null;
        }
    }

    void RegUpEvent(LuaFunction func, LuaTable tb)
    {
        if (nodeType == -1)
        {
            nodeType = IsUINode() ? 1 : 0;
        }
        if (nodeType == 1)
        {
            UIEventListener.Get(gameObject).onUp = OnUp;
        }
        else
        {
            D3EventListener.Get(gameObject).onUp = OnUp;
        }

        if (func != null)
        {
            onUp = new LuaCallback(func, tb);
        }
        else
        {
            onUp = null;
        }
    }

    void RegDragEvent(LuaFunction func, LuaTable tb)
    {
        if (nodeType == -1)
        {
            nodeType = IsUINode() ? 1 : 0;
        }
        if (nodeType == 1)
        {
            UIEventListener.Get(gameObject).onDrag = OnDrag;
        }
        else
        {
            D3EventListener.Get(gameObject).onDrag = OnDrag;
        }
        if (func != null)
        {
            onDrag = new LuaCallback(func, tb);
        }
        else
        {
            onDrag = null;
        }
    }

    void RegInputChangedEvent(LuaFunction func, LuaTable tb)
    {
        // Objects without an InputField are skipped silently and keep no callback.
        InputField input = gameObject.GetComponent<InputField>();
        if (input == null)
        {
            return;
        }

        // The listener is added only while no callback is stored, so registering again does not
        // make OnInputChanged run twice per change.
        if (onInputChanged == null)
        {
            input.onValueChanged.AddListener(OnInputChanged);
        }
        onInputChanged = null;
        onInputChanged = new LuaCallback(func, tb);
    }

    void RegScrollChangeEvent(LuaFunction func, LuaTable tb)
    {
        ScrollRect scrollRect = gameObject.GetComponent<ScrollRect>();
        if (scrollRect == null)
        {
            return;
        }

        // Same single-subscription rule as for input changes; the handler receives the
        // ScrollRect's normalized position as a Vector2.
        if (onScrollChanged == null)
        {
            scrollRect.onValueChanged.AddListener(OnScrollChanged);
        }
        onScrollChanged = null;
        onScrollChanged = new LuaCallback(func, tb);
    }

    /// <summary>
    /// RectTransform marks UI elements, so only objects that have one go to UIEventListener.
    /// </summary>
    bool IsUINode()
    {
        RectTransform rectObj = gameObject.GetComponent<RectTransform>();
        return (rectObj != null);
    }

    void OnClick(GameObject go)
    {
        if (onClick != null)
        {
            onClick.Call(go);
        }
    }

    void OnDown(GameObject go)
    {
        if (onDown != null)
        {
            onDown.Call(go);
        }
    }

    void OnUp(GameObject go)
    {
        if (onUp != null)
        {
            onUp.Call(go);
        }
    }

    void OnDrag(GameObject go)
    {
        if (onDrag != null)
        {
            onDrag.Call(go);
        }
    }

    /// <summary>
    /// Receives the InputField's current text after each change.
    /// </summary>
    void OnInputChanged(string strValue)
    {
        if (onInputChanged != null)
        {
            onInputChanged.Call(strValue);
        }
    }

    void OnScrollChanged(Vector2 pos)
    {
        if (onScrollChanged != null)
        {
            onScrollChanged.Call(pos);
        }
    }
}
