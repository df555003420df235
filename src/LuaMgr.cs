/*
 * Singleton owning the SLua server and a list of LuaServe objects, which both supply script bytes
 * and are initialized. Init or DoString creates the server on first use and installs LoadScript as
 * its loader. In Start the serves are sorted by RunIndex and initialized; a serve added after
 * Start is initialized at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LuaMgr : MonoBehaviour
{
    static LuaMgr _instance = null;
    SLua.LuaSvr _luaSvr;
    List<LuaServe> _serves = new List<LuaServe>();
    bool _inited;

    public static LuaMgr Instance()
    {
        if (_instance == null)
        {
            _instance = new GameObject("LuaMgr").AddComponent<LuaMgr>();
            DontDestroyOnLoad(_instance.gameObject);
        }
        return _instance;
    }

    /// <summary>
    /// Unlike Instance(), returns null until something has created the manager.
    /// </summary>
    public static LuaMgr instance
    {
        get { return _instance; }
    }

    public void AddServe(LuaServe serve)
    {
        if (serve == null)
        {
            Debug.LogError("can not add null serve");
            return;
        }

        // No duplicate check; a serve added twice is initialized twice and queried twice.
        _serves.Add(serve);
        if (_inited)
        {
            serve.InitFromCSharep();
        }
    }

    public void RemoveServe(LuaServe serve)
    {
        if (serve != null)
        {
            _serves.Remove(serve);
        }
    }

    public void DoString(string code)
    {
        if (_luaSvr == null)
        {
            _luaSvr = new SLua.LuaSvr();
            SLua.LuaSvr.mainState.loaderDelegate = LoadScript;
            // The first call runs the code only once init completes; later calls run it at once.
            _luaSvr.init(null, () =>
            {
                SLua.LuaSvr.mainState.doString(code);
            }, SLua.LuaSvrFlag.LSF_DEBUG);
        }
        else
        {
            SLua.LuaSvr.mainState.doString(code);
        }
    }

    public void Init(Action<int> onProgress, Action onComplete)
    {
        // When the server already exists, Init does nothing and neither callback ever fires.
        if (_luaSvr == null)
        {
            _luaSvr = new SLua.LuaSvr();
            SLua.LuaSvr.mainState.loaderDelegate = LoadScript;
            _luaSvr.init(onProgress, () =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }, SLua.LuaSvrFlag.LSF_DEBUG);
        }
    }

    void Start()
    {
        if (_serves.Count > 0)
        {
            // List.Sort is not stable, so serves with equal RunIndex may initialize in either
            // order.
            _serves.Sort(delegate(LuaServe a, LuaServe b)
            {
                if (a.RunIndex < b.RunIndex)
                {
                    return -1;
                }
                else if (a.RunIndex == b.RunIndex)
                {
                    return 0;
                }
                return 1;
            });
            for (int i = 0; i < _serves.Count; i++)
            {
                _serves[i].InitFromCSharep();
            }
        }
        _inited = true;
    }

	void OnDestroy()
	{
        _luaSvr = null;
		GameObject g = GameObject.Find("LuaSvrProxy");
		if (g != null)
		{
			Destroy(g);
			g = null;
		}
		
		// Clearing the static lets the next Instance() call build a fresh manager.
		_instance = null;
	}

    byte[] LoadScript(string luaFile, ref string absoluteFn)
    {
        // The first serve returning non-null bytes wins, in list order, which is RunIndex order
        // after Start. absoluteFn is left unchanged.
        for (int i = 0; i < _serves.Count; i++)
        {
            var bytes = _serves[i].LoadScript(luaFile);
            if (bytes != null)
            {
                return bytes;
            }
        }
        return null;
    }
}
