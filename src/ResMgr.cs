/*
 * Loads asset bundles through a singleton that is created on first use and survives scene loads,
 * keeping one record per bundle name with a leading '/' added. LoadPackage reuses a finished
 * bundle, joins the callbacks of a load in progress, or starts a coroutine. The coroutine reads
 * the file, decodes the bytes and builds the bundle while reporting progress; when asked it
 * prefers a downloaded copy over StreamingAssets. DestroyPackage, DestroyScenes and DestroyAll
 * unload finished bundles and drop their records, and a record still loading is marked destroy so
 * the coroutine unloads it on arrival.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;

using SLua;

[CustomLuaClass]
public class ResMgr : MonoBehaviour
{
    /// <summary>
    /// loading lasts until the coroutine ends, then finish follows; destroy marks a load whose
    /// bundle must be unloaded as soon as it arrives.
    /// </summary>
    enum BundleStatus
    {
        loading,
        finish,
        destroy
    }
    /// <summary>
    /// Record for one bundle. pkgName keeps its leading '/' and equals the dictionary key, which
    /// the coroutine uses to remove it.
    /// </summary>
    class ResPkg
    {
        public string pkgName;
        public string pkgPath;
        public AssetBundle assetBundle;
        public BundleStatus bundleStatus;
        public List<string> pkgDepends = new List<string>();
        /// <summary>
        /// Multicast delegates that collect every caller waiting on the load; they are cleared once
        /// the load ends.
        /// </summary>
        public Action<float> onProgress = null;
        public Action<AssetBundle> onFinish = null;
    }
    static ResMgr _instance = null;
    /// <summary>
    /// Keyed by bundle name with a leading '/', so "ui.bundle" and "/ui.bundle" share one record.
    /// </summary>
    Dictionary<string, ResPkg> _resPkgDict = new Dictionary<string, ResPkg>();

    public static ResMgr Instance()
    {
        if (_instance == null)
        {
            // Kept across scene loads. OnDestroy resets _instance, so the next call creates a new
            // one.
            _instance = new GameObject("ResMgr").AddComponent<ResMgr>();
            UnityEngine.Object.DontDestroyOnLoad(_instance.gameObject);
        }
        return _instance;
    }

    public static string GetStreamAssetPath(string fileName)
    {
        string fullName = Application.streamingAssetsPath;
        // Expects a non-empty name; "ui.bundle" becomes streamingAssetsPath + "/ui.bundle".
        if (fileName[0] != '/')
        {
            fileName = "/" + fileName;
        }

        fullName += fileName;
        return fullName;
    }

    public UnityEngine.Object FindAsset(string resName)
    {
        UnityEngine.Object res;
        foreach (KeyValuePair<string, ResPkg> kv in _resPkgDict)
        {
            // Scene bundles and bundles still loading are skipped. The first bundle in dictionary
            // order that has the asset wins, and each bundle tried without it logs an error from
            // GetAsset.
            if (kv.Value.assetBundle != null && !kv.Value.assetBundle.isStreamedSceneAssetBundle)
            {
                res = GetAsset(kv.Value.assetBundle, resName);
                if (res != null)
                {
                    return res;
                }
            }
        }
        return null;
    }

    public UnityEngine.Object GetAsset(AssetBundle assetBundle, string resName)
    {
        if (assetBundle == null)
        {
            Debug.LogError(string.Format("can not get '{0}' form nil assetBundle", resName));
            return null;
        }
        // Only the name after the last '/' is looked up: "ui/icons/a.png" loads "a.png", while a
        // trailing '/' leaves the name unchanged.
        int idx = resName.LastIndexOf('/');
        if (idx >= 0 && idx < resName.Length - 1)
        {
            resName = resName.Substring(idx + 1);
        }
        UnityEngine.Object res = assetBundle.LoadAsset(resName);
        if (res == null)
        {
            Debug.LogError(string.Format("can't load res ({0})", resName));
        }

        return res;
    }

    public AssetBundle GetPackage(string pkgName)
    {
        if (string.IsNullOrEmpty(pkgName))
        {
            return null;
        }

        if (pkgName[0] != '/')
        {
            pkgName = "/" + pkgName;
        }
        ResPkg resPkg = null;
        _resPkgDict.TryGetValue(pkgName, out resPkg);
        if (resPkg != null)
        {
            // A bundle that is absent or still loading gives null.
            if (resPkg.bundleStatus == BundleStatus.finish)
            {
                return resPkg.assetBundle;
            }
        }
        return null;
    }

    public void LoadPackage(string pkgName, bool checkDownload, Action<float> onProgress, Action<AssetBundle> onFinish)
    {
        if (string.IsNullOrEmpty(pkgName))
        {
            if (onFinish != null)
            {
                // The caller gets onFinish(null) at once, before the error is logged.
                onFinish(null);
            }
            Debug.LogError("LoadBundle Error :  pkgName is null");
            return;
        }

        if (pkgName[0] != '/')
        {
            pkgName = "/" + pkgName;
        }

        ResPkg resPkg = null;
        if (_resPkgDict.TryGetValue(pkgName, out resPkg))
        {
            // A finished bundle is reported synchronously, progress 1 and then onFinish, before
            // this method returns.
            if (resPkg.bundleStatus == BundleStatus.finish)
            {
                if (onProgress != null)
                {
                    onProgress(1);
                }
                if (onFinish != null)
                {
                    onFinish(resPkg.assetBundle);
                }
                return;
            }
            else if (resPkg.bundleStatus == BundleStatus.loading)
            {
                // A load in progress only gains these callbacks; no second coroutine is started.
                if (onProgress != null)
                {
                    resPkg.onProgress += onProgress;
                }
                if (onFinish != null)
                {
                    resPkg.onFinish += onFinish;
                }
                return;
            }
        }
        
        string filePath = string.Empty;
        // With checkDownload, a copy returned by HttpDownloader.GetDownloadedFile is preferred;
        // otherwise the file comes from StreamingAssets.
        if (checkDownload)
        {
            string downloadFile;
            if (HttpDownloader.GetDownloadedFile(pkgName, out downloadFile))
            {
                filePath = downloadFile;
            }
            else
            {
                filePath = GetStreamAssetPath(pkgName);
            }
        }
        else
        {
            filePath = GetStreamAssetPath(pkgName);
        }

        resPkg = new ResPkg();
        resPkg.pkgName = pkgName;
        resPkg.pkgPath = filePath;
        resPkg.assetBundle = null;
        resPkg.bundleStatus = BundleStatus.loading;
        if (onProgress != null)
        {
            resPkg.onProgress += onProgress;
        }
        if (onFinish != null)
        {
            resPkg.onFinish += onFinish;
        }

        // Recorded before the coroutine starts, so calls for the same name during the load join
        // this record.
        _resPkgDict[pkgName] = resPkg;

        StartCoroutine(LoadAssetBundleFile(resPkg));
    }

    public void LoadMultiPackage(string[] pkgNames, bool checkDownload, Action<float> onProgress, Action<AssetBundle[]> onFinish)
    {
        if(pkgNames == null || pkgNames.Length == 0)
        {
            if(onFinish != null)
            {
                onFinish(null);
            }
            Debug.LogError("LoadBundle Error :  pkgNames is null");
            return;
        }
        AssetBundle[] pkgArray = new AssetBundle[pkgNames.Length];
        int loadedIndex = 0;
        int loadCount = pkgNames.Length;
        // Progress for each bundle; the total is their mean, so 1.0 and 0.5 over two bundles
        // report 0.75.
        var progress = new float[loadCount];
        for(int i = 0; i < loadCount; ++i)
        {
            // Copied so each lambda keeps its own index rather than the shared loop variable.
            int index = i;
            LoadPackage(pkgNames[i], checkDownload, (p) =>
            {
                progress[index] = p;
                float totalProgress = 0.0f;
                for (int j = 0; j < loadCount; ++j)
                {
                    totalProgress += progress[j];
                }
                totalProgress /= loadCount;
                if(onProgress != null)
                {
                    onProgress(totalProgress);
                }
            }, (pkg) => 
            {
                // Bundles are placed in completion order, not in pkgNames order, and a failed load
                // adds null. onFinish fires once, after loadCount completions.
                pkgArray[loadedIndex] = pkg;
                loadedIndex++;
                if(loadedIndex >= loadCount)
                {
                    if(onFinish != null)
                    {
                        onFinish(pkgArray);
                        pkgArray = null;
                    }
                }
            });
        }
    }

    public static void DestroyPackage(string pkgName, bool unload = true)
    {
        if(_instance == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(pkgName))
        {
            return;
        }

        if (pkgName[0] != '/')
        {
            pkgName = "/" + pkgName;
        }

        ResPkg resPkg;
        // A finished bundle is unloaded now, and one still loading is marked destroy for the
        // coroutine to unload. Either way the record is dropped, so a new LoadPackage for this
        // name starts a fresh load.
        if (_instance._resPkgDict.TryGetValue(pkgName, out resPkg))
        {
            if (resPkg.bundleStatus == BundleStatus.finish)
            {
                _instance.UnloadPackage(resPkg, unload);
            }
            else
            {
                resPkg.bundleStatus = BundleStatus.destroy;
                Debug.LogError("Destroy Package While Not Load Finish");
            }
        }
        _instance._resPkgDict.Remove(pkgName);
    }

    public UnityEngine.Object DestroyScenes(bool unload)
    {
        ResPkg resPkg = null;
        List<string> unloaded = new List<string>();
        foreach(KeyValuePair<string, ResPkg> kv in _resPkgDict)
        {
            resPkg = kv.Value;
            // Only streamed-scene bundles are unloaded here.
            if (resPkg.assetBundle != null && resPkg.assetBundle.isStreamedSceneAssetBundle)
            {
                UnloadPackage(resPkg, unload);
                unloaded.Add(kv.Key);
            }
        }
        // Keys are removed after the loop because changing a Dictionary while enumerating it
        // throws.
        for (int i = 0; i < unloaded.Count; i++)
        {
            _resPkgDict.Remove(unloaded[i]);
        }
        return null;
    }

    public static void DestroyAll(bool unload = true)
    {
        if (_instance == null)
        {
            return;
        }

        foreach (KeyValuePair<string, ResPkg> kv in _instance._resPkgDict)
        {
            ResPkg resPkg = kv.Value;
            if (resPkg.bundleStatus == BundleStatus.finish)
            {
                _instance.UnloadPackage(resPkg, true);
            }
            else
            {
                resPkg.bundleStatus = BundleStatus.destroy;
                Debug.LogError("Destroy Package While Not Load Finish");
            }
        }

        // Records of loads in flight are cleared too; their coroutines see destroy and unload the
        // bundle when it arrives.
        _instance._resPkgDict.Clear();

        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    void OnDestroy()
    {
        DestroyAll();

        _instance = null;
    }

    IEnumerator LoadAssetBundleFile(ResPkg resPkg)
    {
        Debug.Log("start load " + resPkg.pkgPath);

        string path = resPkg.pkgPath;
        if (!path.StartsWith("file://") && !path.StartsWith("jar:file://") )
        {
            path = "file://" + path;
        }

        UnityWebRequest req = UnityWebRequest.Get(path);
        req.SendWebRequest();
        float progress = 0.0f;
        if (resPkg.onProgress != null)
        {
            resPkg.onProgress(progress);
        }
        while (!req.isDone)
        {
            yield return new WaitForSeconds(0.02f);
            // Download progress is capped at 0.9 and bundle creation adds up to a tenth more, so
            // with 0.9 here and creation at 0.5 the callback sees 0.95.
            progress = Mathf.Min(0.9f, req.downloadProgress);
            if (resPkg.onProgress != null)
            {
                resPkg.onProgress(progress);
            }
        }
        byte[] bytes = req.downloadHandler.data;
        // The downloaded bytes pass through TextUtil.BitDecode with a fixed key before Unity
        // parses them as a bundle.
        bytes = TextUtil.BitDecode(bytes, "BUNDLE_KEY_PLACEHOLDER");
        var createRequest = AssetBundle.LoadFromMemoryAsync(bytes);
        float loadedProgress = progress;
        while (!createRequest.isDone)
        {
            yield return new WaitForSeconds(0.02f);
            progress = loadedProgress + createRequest.progress / 10.0f;
            if (resPkg.onProgress != null)
            {
                resPkg.onProgress(progress);
            }
        }
        resPkg.assetBundle = createRequest.assetBundle;
        // If a Destroy call ran during the load, the new bundle is unloaded. Its record is removed
        // only if it is still the one in the dictionary, since a newer load for the same name may
        // have replaced it.
        if (resPkg.bundleStatus == BundleStatus.destroy)
        {
            UnloadPackage(resPkg, true);
            ResPkg current;
            if (_resPkgDict.TryGetValue(resPkg.pkgName, out current) && current == resPkg)
            {
                _resPkgDict.Remove(resPkg.pkgName);
            }
        }
        else
        {
            resPkg.bundleStatus = BundleStatus.finish;
            // Progress 1 is sent only when a bundle was created; onFinish runs either way, with
            // null on failure.
            if (resPkg.assetBundle != null && resPkg.onProgress != null)
            {
                resPkg.onProgress(1);
            }
            if (resPkg.onFinish != null)
            {
                resPkg.onFinish(resPkg.assetBundle);
            }
        }
        // Dropping the delegates releases the callers' closures.
        resPkg.onProgress = null;
        resPkg.onFinish = null;
    }

    void UnloadPackage(ResPkg resPkg, bool unload)
    {
        if (resPkg != null && resPkg.assetBundle != null)
        {
            // unload true also destroys objects already loaded from the bundle; false keeps them.
            resPkg.assetBundle.Unload(unload);
            resPkg.assetBundle = null;
        }
    }
}
