using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A file to download: where from, where to save it under the download path, and its MD5 (empty
/// when it is not checked).
/// </summary>
public class HttpFileInfo
{
    public string url;
    public string saveFile;
    public string verifyMD5;
}

/// <summary>
/// Singleton, kept across scene loads, that downloads files one after another into the download path.
/// </summary>
public class HttpDownloader : MonoBehaviour
{
    static HttpDownloader _instance = null;

    public static HttpDownloader Instance()
    {
        if (_instance == null)
        {
            _instance = new GameObject("HttpDownloader").AddComponent<HttpDownloader>();
            DontDestroyOnLoad(_instance.gameObject);
        }
        return _instance;
    }

    /// <summary>
    /// path is where pkgName would have been downloaded; true when that file exists.
    /// </summary>
    public static bool GetDownloadedFile(string pkgName, out string path)
    {
        path = UnityUtil.GetDownloadPath(pkgName);
        return File.Exists(path);
    }

    /// <summary>
    /// Downloads the files in order. onProgress gets the fraction done, reaching 1; onFinish gets 0
    /// when all are in, or -1 at the first network error, HTTP error or MD5 mismatch (the
    /// mismatching file is deleted).
    /// </summary>
    public void DownloadArray(HttpFileInfo[] files, Action<float> onProgress, Action<int> onFinish)
    {
        StartCoroutine(Download(files ?? new HttpFileInfo[0], onProgress, onFinish));
    }

    IEnumerator Download(HttpFileInfo[] files, Action<float> onProgress, Action<int> onFinish)
    {
        for (int i = 0; i < files.Length; i++)
        {
            HttpFileInfo info = files[i];
            using (UnityWebRequest req = UnityWebRequest.Get(info.url))
            {
                req.SendWebRequest();
                while (!req.isDone)
                {
                    if (onProgress != null)
                    {
                        onProgress((i + req.downloadProgress) / files.Length);
                    }
                    yield return null;
                }
                if (req.isNetworkError || req.isHttpError)
                {
                    Debug.LogError(string.Format("download {0} failed: {1}", info.url, req.error));
                    if (onFinish != null)
                    {
                        onFinish(-1);
                    }
                    yield break;
                }
                string path = UnityUtil.GetDownloadPath(info.saveFile);
                FileUtil.WriteFile(req.downloadHandler.data, path);
                if (!string.IsNullOrEmpty(info.verifyMD5)
                    && !string.Equals(FileUtil.GetFileMD5(path), info.verifyMD5, StringComparison.OrdinalIgnoreCase))
                {
                    FileUtil.DeleteFile(path);
                    Debug.LogError(string.Format("download {0} failed: MD5 mismatch", info.url));
                    if (onFinish != null)
                    {
                        onFinish(-1);
                    }
                    yield break;
                }
            }
            if (onProgress != null)
            {
                onProgress((i + 1f) / files.Length);
            }
        }
        if (files.Length == 0 && onProgress != null)
        {
            onProgress(1);
        }
        if (onFinish != null)
        {
            onFinish(0);
        }
    }
}
