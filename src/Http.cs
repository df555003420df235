using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One GET request on its own GameObject, which is destroyed once the callback has run.
/// </summary>
public class Http : MonoBehaviour
{
    int _timeOut;

    public static Http Create()
    {
        return new GameObject("Http").AddComponent<Http>();
    }

    /// <summary>
    /// Seconds before the request gives up; 0 waits without limit.
    /// </summary>
    public void SetTimeOut(int seconds)
    {
        _timeOut = seconds;
    }

    /// <summary>
    /// Calls back (true, text) on success, or (false, null) on a network or HTTP error or time-out.
    /// </summary>
    public void Get(string url, Action<bool, string> callback)
    {
        StartCoroutine(DoGet(url, callback));
    }

    IEnumerator DoGet(string url, Action<bool, string> callback)
    {
        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.timeout = _timeOut;
            yield return req.SendWebRequest();
            bool success = !req.isNetworkError && !req.isHttpError;
            try
            {
                if (callback != null)
                {
                    callback(success, success ? req.downloadHandler.text : null);
                }
            }
            finally
            {
                Destroy(gameObject);
            }
        }
    }
}
