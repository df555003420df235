/*
 * Lets Lua hook the Start, OnEnable, OnDisable, Update and OnDestroy messages of any GameObject.
 * Each static Reg*Event adds a LuaMono to the object if it lacks one, then stores one LuaCallback
 * for that message. The matching Unity message invokes the stored callback with no arguments. A
 * new registration replaces the previous one, and a null function clears it. SetScreenFlip
 * forwards to the static D3EventLauncher.flipScreen, so it affects every launcher.
 */
using SLua;
using UnityEngine;

/// <summary>
/// LuaMono
/// </summary>
[CustomLuaClass]
public class LuaMono : MonoBehaviour
{
    public static void SetScreenFlip(bool flip)
    {
        D3EventLauncher.flipScreen = flip;
    }

    public static void RegStartEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaMono mono = go.GetComponent<LuaMono>();
        if (mono == null)
        {
            // Start runs before the next frame's updates, so a Start callback registered right
            // after adding the component still fires.
            mono = go.AddComponent<LuaMono>();
        }
        mono.RegStartEvent(func, tb);
    }

    public static void RegEnableEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaMono mono = go.GetComponent<LuaMono>();
        if (mono == null)
        {
            // On an active object, AddComponent runs OnEnable before the callback below is stored,
            // so that first enable is not reported.
            mono = go.AddComponent<LuaMono>();
        }
        mono.RegEnableEvent(func, tb);
    }

    public static void RegDisableEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaMono mono = go.GetComponent<LuaMono>();
        if (mono == null)
        {
            mono = go.AddComponent<LuaMono>();
        }
        mono.RegDisableEvent(func, tb);
    }

    public static void RegUpdateEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaMono mono = go.GetComponent<LuaMono>();
        if (mono == null)
        {
            mono = go.AddComponent<LuaMono>();
        }
        mono.RegUpdateEvent(func, tb);
    }

    public static void RegDestroyEvent(GameObject go, LuaFunction func, LuaTable tb)
    {
        if (go == null)
        {
            return;
        }

        LuaMono mono = go.GetComponent<LuaMono>();
        if (mono == null)
        {
            mono = go.AddComponent<LuaMono>();
        }
        mono.RegDestroyEvent(func, tb);
    }

    /// <summary>
    /// tb may be null, in which case the function is called without a table.
    /// </summary>
    private void RegStartEvent(LuaFunction func, LuaTable tb)
    {
        if (func != null)
        {
            onStart = new LuaCallback(func, tb);
        }
        else
        {
            onStart = null;
        }
    }

    private void RegEnableEvent(LuaFunction func, LuaTable tb)
    {
        if (func != null)
        {
            onEnable = new LuaCallback(func, tb);
        }
        else
        {
            onEnable = null;
        }
    }

    private void RegDisableEvent(LuaFunction func, LuaTable tb)
    {
        if (func != null)
        {
            onDisable = new LuaCallback(func, tb);
        }
        else
        {
            onDisable = null;
        }
    }

    private void RegUpdateEvent(LuaFunction func, LuaTable tb)
    {
        if (func != null)
        {
            onUpdate = new LuaCallback(func, tb);
        }
        else
        {
            onUpdate = null;
        }
    }

    private void RegDestroyEvent(LuaFunction func, LuaTable tb)
    {
        if (func != null)
        {
            onDestroy = new LuaCallback(func, tb);
        }
        else
        {
            onDestroy = null;
        }
    }

    /// <summary>
    /// Start happens once per component, so registering after it has run never fires.
    /// </summary>
    private void Start()
    {
        if (onStart != null)
        {
            onStart.Call();
        }
    }

    private void OnEnable()
    {
        if (onEnable != null)
        {
            onEnable.Call();
        }
    }

    private void OnDisable()
    {
        if (onDisable != null)
        {
            onDisable.Call();
        }
    }

    private void OnDestroy()
    {
        if (onDestroy != null)
        {
            onDestroy.Call();
        }
    }

    /// <summary>
    /// Runs every frame only while the component and its object are enabled.
    /// </summary>
    private void Update()
    {
        if (onUpdate != null)
        {
            onUpdate.Call();
        }
    }

    /// <summary>
    /// At most one callback per message; each Reg call overwrites its field.
    /// </summary>
    LuaCallback onStart;
    LuaCallback onEnable;
    LuaCallback onDisable;
    LuaCallback onUpdate;
    LuaCallback onDestroy;
}
