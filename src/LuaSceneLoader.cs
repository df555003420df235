/*
 * Downloads and/or loads asset bundle packages, then loads a scene asynchronously, reporting to
 * static callbacks set by Lua. Each Down, Load or DownAndLoad call creates a new persistent loader
 * object and points _instance at it. Flow: HttpDownloader download, then ResMgr.LoadMultiPackage
 * (Load directly, DownAndLoad after a successful download), then a bundle check, then
 * LoadingScene. LoadingScene holds activation until allowSceneActivation is true, then activates
 * the scene and destroys the loader. Destruction resets allowSceneActivation to true and calls
 * ResMgr.DestroyScenes(false).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SLua;
using UnityEngine.SceneManagement;

/// <summary>
/// LuaSceneLoader
/// </summary>
[CustomLuaClass]
public class LuaSceneLoader : MonoBehaviour
{
    public static System.Action<float> onDownProgress;
    public static System.Action<int> onDownFinish;
	
    public static System.Action<float> onLoadProgress;
    public static System.Action<int> onLoadFinish; // 0: success, -2 loadPkgError, -3 loadSceneError

    /// <summary>
    /// Only the latest loader; starting another overwrites this without destroying the previous
    /// object.
    /// </summary>
    static LuaSceneLoader _instance;
    /// <summary>
    /// Set false to hold a loaded scene back; the setter below releases it later.
    /// </summary>
    static bool _allowSceneActivation = true;

    string _sceneName;
    AsyncOperation _asyncOperation;

	List<string> _pkgList = new List<string>();
    bool _isWillLoadSceneWhenDownFinish;
	bool _loadedSceneFinish;

    public static bool allowSceneActivation
    {
        get
        {
            return _allowSceneActivation;
        }
        set
        {
            bool old = _allowSceneActivation;
            _allowSceneActivation = value;
            
            if (_instance == null)
                return;

            // Only a false-to-true change after the scene is ready releases it here. If loading is
            // not ready yet, LoadingScene reads the flag when it gets there. E.g. set false, load
            // reaches 0.9, onLoadFinish(0) fires and nothing activates; setting true then
            // activates and destroys the loader.
            if (old == false && value == true && _instance._asyncOperation != null && _instance._loadedSceneFinish)
            {
                _instance._asyncOperation.allowSceneActivation = true;
                GameObject.Destroy(_instance.gameObject);
            }
        }
    }

    /// <summary>
    /// Download only: finishing just reports the error code and never loads a scene.
    /// </summary>
    public static void Down(HttpFileInfo[] dependPkgs)
    {
        GameObject go = new GameObject("LuaSceneLoader");
        GameObject.DontDestroyOnLoad(go);
        _instance = go.AddComponent<LuaSceneLoader>();
        _instance.InitDown(dependPkgs);
    }

    public static void Load(HttpFileInfo[] dependPkgs, string sceneName, bool checkDownload)
    {
        GameObject go = new GameObject("LuaSceneLoader");
        GameObject.DontDestroyOnLoad(go);
        // Only saveFile names are used. A null array throws here, unlike the string[] overload,
        // which accepts null.
        string[] names = new string[dependPkgs.Length];
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = dependPkgs[i].saveFile;
        }
        _instance = go.AddComponent<LuaSceneLoader>();
        _instance.InitLoad(names, sceneName, checkDownload);
    }

    public static void Load(string[] dependPkgs, string sceneName, bool checkDownload)
    {
        GameObject go = new GameObject("LuaSceneLoader");
        GameObject.DontDestroyOnLoad(go);
        _instance = go.AddComponent<LuaSceneLoader>();
        _instance.InitLoad(dependPkgs, sceneName, checkDownload);
    }

    public static void DownAndLoad(HttpFileInfo[] dependPkgs, string sceneName)
    {
        GameObject go = new GameObject("LuaSceneLoader");
        GameObject.DontDestroyOnLoad(go);
        _instance = go.AddComponent<LuaSceneLoader>();
        _instance.InitDownAndLoad(dependPkgs, sceneName);
    }

    void OnDestroy()
    {
        // Resets activation so the next load is not held by a stale false.
        _allowSceneActivation = true;
        _instance = null;
        ResMgr.Instance().DestroyScenes(false);
    }
    
    void InitDown(HttpFileInfo[] dependPkgs)
    {
        _loadedSceneFinish = false;
        _isWillLoadSceneWhenDownFinish = false;
        _sceneName = string.Empty;

        _pkgList.Clear();
        HttpDownloader.Instance().DownloadArray(dependPkgs, _OnDownProgress, _OnDownFinish);        
    }

    void InitLoad(string[] dependPkgs, string sceneName, bool checkDownload)
    {
        _loadedSceneFinish = false;
        _isWillLoadSceneWhenDownFinish = false;
        _sceneName = sceneName;

		_pkgList.Clear();
		if (dependPkgs != null && dependPkgs.Length > 0)
		{
            _pkgList.AddRange(dependPkgs);
		}

		ResMgr.DestroyAll(true);
		ResMgr.Instance().LoadMultiPackage(_pkgList.ToArray(), checkDownload, _OnLoadProgress, _OnLoadFinish);
    }

    /// <summary>
    /// Names are collected now so _OnDownFinish can load them later. A null array yields an empty
    /// list but is still passed to DownloadArray.
    /// </summary>
    void InitDownAndLoad(HttpFileInfo[] dependPkgs, string sceneName)
    {
        _loadedSceneFinish = false;
        _isWillLoadSceneWhenDownFinish = true;
        _sceneName = sceneName;

        _pkgList.Clear();
        if (dependPkgs != null)
        {
            for (int i = 0; i < dependPkgs.Length; i++)
            {
                _pkgList.Add(dependPkgs[i].saveFile);
            }
        }

        HttpDownloader.Instance().DownloadArray(dependPkgs, _OnDownProgress, _OnDownFinish);
    }

    void _OnDownProgress(float p)
    {
        if (onDownProgress != null)
        {
            onDownProgress(p);
        }
    }

    void _OnDownFinish(int error)
    {
        if(onDownFinish != null)
        {
            onDownFinish(error);
        }

        // A nonzero error is reported only through onDownFinish. onLoadFinish is not called and
        // the loader object stays alive.
        if(error == 0 && _isWillLoadSceneWhenDownFinish)
        {
            ResMgr.DestroyAll(true);
            ResMgr.Instance().LoadMultiPackage(_pkgList.ToArray(), true, _OnLoadProgress, _OnLoadFinish);
        }            
    }

    void _OnLoadProgress(float p)
    {
        if(onLoadProgress != null)
        {
            onLoadProgress(p);
        }
    }

    void _OnLoadFinish(AssetBundle[] pkgs)
    {
        // A null array or any null bundle reports -2 and leaves the loader alive. An empty array
        // passes the check and loads the scene.
        if (pkgs == null)
        {
            if (onLoadFinish != null)
            {
                onLoadFinish(-2);
            }
            return;
        }
        for (int i = 0; i < pkgs.Length; i++)
        {
            if (pkgs[i] == null)
            {
                if (onLoadFinish != null)
                {
                    onLoadFinish(-2);
                }
                return;
            }
        }

        this.StartCoroutine(LoadingScene(_sceneName));
    }

    IEnumerator LoadingScene(string sceneName)
    {
        // A null operation, e.g. for an unknown scene name, ends in -3.
        _asyncOperation = SceneManager.LoadSceneAsync(sceneName);
        if (_asyncOperation != null)
        {
            _asyncOperation.allowSceneActivation = false;
            // With activation held, Unity stops progress at 0.9 and isDone stays false, so 0.9 is
            // the ready point. The loop polls every 0.04 s, e.g. continuing at 0.5 and exiting at
            // 0.9.
            while (!_asyncOperation.isDone && _asyncOperation.progress < 0.9f)
            {
                yield return new WaitForSeconds(0.04f);
            }
            _loadedSceneFinish = true;
            if (onLoadFinish != null)
            {
                onLoadFinish(0);
            }
            // If activation is already allowed, activate now; otherwise wait for the setter.
            if (_allowSceneActivation)
            {
                _asyncOperation.allowSceneActivation = true;
                // The loader survives the scene change through DontDestroyOnLoad until this call,
                // whose OnDestroy resets the flag and calls DestroyScenes.
                GameObject.Destroy(this.gameObject);
            }
        }
        else if (onLoadFinish != null)
        {
            onLoadFinish(-3); // loadSceneError
        }
    }
}
