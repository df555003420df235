using System;
#if (UNITY_IOS || UNITY_ANDROID || P_PLATFORM_WEIXIN)
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SLua;

/// <summary>
/// Speech
/// </summary>
[CustomLuaClass]
public partial class Speech : MonoBehaviour
{
    [Serializable]
    private class TokenData
    {
        public string access_token;
        public string session_key;
        public string refresh_token;
        public string session_secret;
    }

    [Serializable]
    public class AsrData
    {
        public int err_no;
        public string err_msg;
        public string sn;
        public string[] result;
    }

    private enum Status
    {
        none = 0,
        request_token,
        request_token_success,
        request_token_failed,
        
        request_asr,
        request_asr_success,
        request_asr_failed,
        request_asr_canel,
    }
}

public partial class Speech : MonoBehaviour
{
    public string APIKey;
    public string SecretKey;

    private Status status;
    private TokenData token;

    void Awake()
    {
        if (string.IsNullOrEmpty(APIKey) || string.IsNullOrEmpty(SecretKey))
        {
            Debug.LogError("BaiduSpeechRecog : please input the keys !!!");
        }
        StartCoroutine(RequestToken());
    }

    void OnDisable()
    {
        if (status == Status.request_token)
        {
            status = Status.none;
        }
    }

    /// <summary>
    /// 是否在识别中
    /// </summary>
    public bool IsRecoging()
    {
        return status == Status.request_asr;
    }

    /// <summary>
    /// 开始识别
    /// </summary>
    /// <param name="pcmData"></param>
    /// <param name="callback"></param>
    public void StartASR(byte[] pcmData, Action<string> callback)
    {
        if (pcmData == null)
        {
            if (callback != null)
            {
                callback(string.Empty);
            }
            return;
        }
        StartCoroutine(RecogVoiceData(pcmData, 1936, asr =>
        {
            if (callback != null)
            {
                if (asr.result == null || asr.result.Length == 0)
                {
                    callback(null);
                    return;
                }
                string c = asr.result[asr.result.Length - 1];
                if (c.EndsWith("，"))
                {
                    c = c.Remove(c.Length - 1);
                }
                if (callback != null)
                {
                    callback(c);
                }
            }
        }
        ));
    }

    /// <summary>
    /// 停止识别
    /// </summary>
    public void StopASR()
    {
        if (wwwASR != null)
        {
            handle_id++;
            status = Status.request_asr_canel;
            wwwASR.Abort();
            wwwASR.Dispose();
            wwwASR = null;
        }
    }

    // 获取 Token
    private IEnumerator RequestToken()
    {
        status = Status.request_token;
        var uri = string.Format("https://openapi.baidu.com/oauth/2.0/token?grant_type=client_credentials&client_id={0}&client_secret={1}", APIKey, SecretKey);
        UnityWebRequest www = UnityWebRequest.Get(uri);
        yield return www.SendWebRequest();

        if (string.IsNullOrEmpty(www.error))
        {
            token = JsonUtility.FromJson<TokenData>(www.downloadHandler.text);
            status = Status.request_token_success;
        }
        else
        {
            token = null;
            status = Status.none;
            Debug.LogError("BaiduSpeechRecog : get token failed !!!");
        }
        www.Dispose();
    }

    private UnityWebRequest wwwASR;
    private ulong handle_id;
    private IEnumerator RecogVoiceData(byte[] data, int pid, Action<AsrData> callback)
    {
        ulong request_id = handle_id;
        if (status == Status.none)
        {
            yield return RequestToken();
        }
        while (status == Status.request_token)
        {
            yield return null;
        }
        if (token == null)
        {
            if (callback != null)
            {
                callback(new AsrData());
            }
            yield break;
        }

        status = Status.request_asr;
        var uri = string.Format("https://vop.baidu.com/server_api?dev_pid={0}&cuid={1}&token={2}",pid, SystemInfo.deviceUniqueIdentifier, token.access_token);
        {
            wwwASR = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(data));
            wwwASR.SetRequestHeader("Content-Type", "audio/pcm;rate=16000");
            yield return wwwASR.SendWebRequest();
        }
      
        if (wwwASR != null && request_id == handle_id)
        {
            if (string.IsNullOrEmpty(wwwASR.error))
            {
                var asr = JsonUtility.FromJson<AsrData>(wwwASR.downloadHandler.text);
                wwwASR.Dispose();
                wwwASR = null;
                {
                    status = Status.request_asr_success;
                    if (callback != null)
                    {
                        callback(asr);
                    }
                }
            }
            else
            {
                status = Status.request_asr_failed;
                Debug.LogError(wwwASR.error);
                wwwASR.Dispose();
                wwwASR = null;
                if (callback != null)
                {
                    callback(new AsrData());
                }
            }
        }
    }
}
#endif
