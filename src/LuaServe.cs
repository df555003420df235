/*
 * Connects a GameObject to a Lua script. Start registers it with LuaMgr, InitFromCSharep loads its
 * asset bundle through ResMgr, and StartLua then requires the entry script and calls its on_init.
 * The Lua side hands over its table through InitFromLua, which receives this object, its transform
 * and the bound objects. On destroy the table's on_release runs and the bundle is unloaded.
 * LoadScript and the LoadAsset methods read either from the bundle or, in debug mode, from loose
 * files under Application.dataPath, and debug lookups share a cached file listing for each root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System;
using System.IO;

using SLua;

[CustomLuaClass]
public class LuaServe : MonoBehaviour
{
    public int      RunIndex = 0;
    public GameObject[]    BindObjects = null;

    /// <summary>
    /// Folder, relative to Application.dataPath, that debug-mode asset lookups scan; it must not be
    /// empty because DebugSearchFile reads its first character.
    /// </summary>
    public string   DebugBuildFolder = string.Empty;
    public bool     UsedDebugMode = true;
    /// <summary>
    /// Bundle name handed to ResMgr: it is loaded in InitFromCSharep and destroyed in OnDestroy.
    /// </summary>
    public string   AssetPKGPath = string.Empty;
    public string   EntryScriptName = "main";

    /// <summary>
    /// Lua-side table, set only by InitFromLua; StartLua and OnDestroy call its on_init and
    /// on_release through it.
    /// </summary>
    LuaTable        _table = null;
    /// <summary>
    /// Stays null until the ResMgr LoadPackage callback runs, and also when that load fails.
    /// </summary>
    AssetBundle     _assetPkg = null;

    /// <summary>
    /// Script roots for debug mode, searched in insertion order by LoadScript.
    /// </summary>
    List<string> _luaRootPath           = new List<string>();
    /// <summary>
    /// File listings keyed by absolute root folder. Each root is scanned once, so files added later
    /// are not found.
    /// </summary>
    Dictionary<string, List<string>> _debugFilesMap = new Dictionary<string, List<string>>();

	public void GC()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

    public void InitFromLua(LuaTable table)
    {
        // gameObject and transform are written first, so a bound object with either name is
        // reported as a clash instead of replacing them.
        _table = table;

        _table["gameObject"] = gameObject;
        _table["transform"] = transform;

        if (BindObjects != null && BindObjects.Length > 0)
        {
            for (int i = 0; i < BindObjects.Length; ++i)
            {
                if (BindObjects[i] == null)
                    continue;
                    
                string keyName = BindObjects[i].name;
                // An existing key wins: any later bound object with the same name is logged and
                // skipped.
                if (_table[keyName] != null)
                {
                    Debug.LogError(string.Format(
                        "The name clash from (c#.LuaServe) and (lua.serve) '{0}'", keyName));
                }
                else
                {
                    _table[keyName] = BindObjects[i];
                }
            }
        }
    }

    /// <summary>
    /// In package mode assets come from the loaded bundle; otherwise the file is found by its
    /// trailing path under DebugBuildFolder and loaded through the editor loader. Both paths return
    /// null after logging when nothing is found.
    /// </summary>
    public object LoadAsset(string assetName, Type t)
    {
        if (!UsedDebugMode)
        {
            if (_assetPkg == null)
            {
                Debug.LogError("asset pkg is null");
                return null;
            }

            UnityEngine.Object res = _assetPkg.LoadAsset(assetName);
            if (res == null)
            {
                Debug.LogError("can't load asset {" + assetName + ")");
            }

            return res;
        }
        else
        {
            UnityEngine.Object res = null;
            string fileName = DebugSearchFile(DebugBuildFolder, assetName);
            if (!string.IsNullOrEmpty(fileName))
            {
                res = UnityUtil.LoadEditorRes(fileName, t);
            }
            if (res == null)
            {
                Debug.LogError("can't load asset {" + assetName + ")");
            }
            return res;
        }
    }

    public void LoadAssetAsync(string assetName, Type t, LuaFunction func, LuaTable tb)
    {
        LuaCallback callback = new LuaCallback(func, tb);
        // With no bundle in package mode the callback fires at once with null, before this method
        // returns; otherwise a coroutine delivers the result.
        if (!UsedDebugMode && _assetPkg == null)
        {
            Debug.LogError("can't load asset {" + assetName + ")");
            callback.Call(null);
            return;
        }

        StartCoroutine(LoadAssetAsync(assetName, t, callback));
    }

    void Start()
    {
		LuaMgr.Instance().AddServe(this);
    }

    void OnDestroy()
    {
        // Skipped outside play mode, so destroying in the editor neither calls Lua nor unloads the
        // bundle.
        if (!UnityEngine.Application.isPlaying)
        {
            return;
        }
        if (_table != null)
        {
            LuaFunction func = (LuaFunction)_table["on_release"];
            if (func != null)
            {
                func.call();
            }
        }

        // Cleared after on_release so no later call reaches the released Lua table.
        _table = null;

        if (LuaMgr.instance != null)
        {
            LuaMgr.instance.RemoveServe(this);
        }

        ResMgr.DestroyPackage(AssetPKGPath, true);
    }

    public void InitFromCSharep()
    {
        UsedDebugMode = false;
        if (UsedDebugMode)
        {
            AddLuaRootPath("/Framework/lua/");
            AddLuaRootPath(DebugBuildFolder);
            StartLua();
        }
        else
        {
            // StartLua runs once the bundle callback fires. It still runs when loading failed,
            // with _assetPkg null, and script and asset loads then return null.
            ResMgr.Instance().LoadPackage(AssetPKGPath, true, null,
                delegate(AssetBundle pkg)
                {
                    if (!UsedDebugMode && pkg == null)
                    {
                        Debug.LogError(string.Format("LuaServe : can not load package '{0}'", AssetPKGPath));
                    }
                    _assetPkg = pkg;

                    StartLua();
                });
        }
    }

    void StartLua()
    {
        // For example, EntryScriptName "main" gives the Lua code require 'main'.
        string code = string.Format("require '{0}'", EntryScriptName);

        LuaMgr.instance.DoString(code);
        // _table is set only by InitFromLua, so on_init runs only if that method was called by
        // this point, for instance by the entry script while it loads.
        if (_table != null)
        {
            LuaFunction func = (LuaFunction)_table["on_init"];
            if (func != null)
            {
                func.call();
            }
        }
    }

    public byte[] LoadScript(string luaFile)
    {
        // Roots are tried in order, and the first root that holds the file decides the result. A
        // failed load there returns null without trying later roots.
        if (UsedDebugMode)
        {
            // find in debug filesystem
            for (int i = 0; i < _luaRootPath.Count; ++i)
            {
                string rootFolder = _luaRootPath[i];
                // "ui/login" becomes "ui/login.txt" and is matched against the trailing path under
                // the root.
                string fileName = luaFile + ".txt";
                string realFile = DebugSearchFile(rootFolder, fileName);
                if (!string.IsNullOrEmpty(realFile))
                {
                    TextAsset ta = (TextAsset)UnityUtil.LoadEditorRes(realFile, typeof(TextAsset));
                    if (ta == null)
                    {
                        return null;
                    }
                    return ta.bytes;
                }
            }
        }
        else
        {
            // find in assetbundle
            string fileName = luaFile + ".txt";
            // GetAsset keeps only the part after the last '/', so "ui/login" loads the bundle
            // asset named "login.txt".
            UnityEngine.Object asset = ResMgr.Instance().GetAsset(_assetPkg, fileName);
            if (asset == null)
            {
                return null;
            }

            TextAsset ta = asset as TextAsset;
            if (ta == null)
            {
                return null;
            }
            return ta.bytes;
        }
        return null;
    }

    void AddLuaRootPath(string rootPath)
    {
        // Null and empty roots are dropped so DebugSearchFile never receives them.
        if (string.IsNullOrEmpty(rootPath))
        {
            return;
        }

        _luaRootPath.Add(rootPath);
    }

    IEnumerator LoadAssetAsync(string assetName, Type t, LuaCallback callback)
    {
        if (!UsedDebugMode)
        {
            // The public LoadAssetAsync has already checked that _assetPkg is non-null in this
            // mode.
            AssetBundleRequest req = _assetPkg.LoadAssetAsync(assetName);
            yield return req;
            if (req.asset == null)
            {
                Debug.LogError("can't load asset {" + assetName + ")");
            }

            callback.Call(req.asset);
        }
        else
        {
            // This branch has no yield, so it finishes, callback included, inside the
            // StartCoroutine call.
            UnityEngine.Object res = null;
            string fileName = DebugSearchFile(DebugBuildFolder, assetName);
            if (!string.IsNullOrEmpty(fileName))
            {
                res = UnityUtil.LoadEditorRes(fileName, t);
            }
            if (res == null)
            {
                Debug.LogError("can't load asset {" + assetName + ")");
            }
            callback.Call(res);
        }
    }

    string DebugSearchFile(string rootFolder, string fileName)
    {
        // Turns the root into "/x/" under Application.dataPath: with dataPath "/p/Assets" and root
        // "Lua", the scan covers "/p/Assets/Lua/".
        if (rootFolder[0] != '/')
        {
            rootFolder = "/" + rootFolder;
        }
        if (!rootFolder.EndsWith("/"))
        {
            rootFolder += "/";
        }
        rootFolder = Application.dataPath + rootFolder;

        List<string> list;
        if (!_debugFilesMap.TryGetValue(rootFolder, out list))
        {
            list = new List<string>();
            string[] files = Directory.GetFiles(rootFolder, "*.*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                // .meta and .DS_Store entries are left out of the listing and are never returned
                // as matches.
                if (files[i].EndsWith(".meta") || files[i].EndsWith(".DS_Store"))
                {
                    continue;
                }

                // Entries are stored relative to dataPath with forward slashes, such as
                // "/Lua/ui/main.txt"; this is the form passed on to UnityUtil.LoadEditorRes.
                list.Add(files[i].Substring(Application.dataPath.Length).Replace("\\", "/"));
            }
            _debugFilesMap[rootFolder] = list;
        }

        for (int i = 0; i < list.Count; ++i)
        {
            // Matching is by whole trailing path segments, so "main.txt" does not match
            // "xmain.txt"; the first entry in listing order is returned.
            if (list[i].EndsWith("/" + fileName.TrimStart('/')))
            {
                return list[i];
            }
        }

        return null;
    }
}
