using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
#if UNITY_IOS
using UnityEngine.iOS;
#endif //#if UNITY_IOS

public class AppInit : MonoBehaviour {

    public string resVersion = string.Empty;
	public DebugPackage DebugPackage;
	public Image LoadingBar;
	public Text Log;

	float _loadingBarWidth;
	bool _isLoadFinish;
	bool _isInitLuaFinish;

	float _initProgress;
	float _downProgress;
	bool _needDownload;
	List<Transform> _pages = new List<Transform>();

	void Awake()
	{
		if (DebugPackage == DebugPackage.DebugNoPKG)
			DebugPackage = DebugPackage.LocalPKG;
		
		Application.targetFrameRate = 60;
		UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);

		Log.text = string.Empty;
		Log.gameObject.SetActive(true);
        _loadingBarWidth = (LoadingBar.transform.parent as RectTransform).sizeDelta.x;
    }

	void Start()
	{
		LuaSceneLoader.onDownProgress = onDownProgress;
		LuaSceneLoader.onDownFinish = onDownFinish;
		LuaSceneLoader.onLoadFinish = onLoadFinish;
		LuaSceneLoader.allowSceneActivation = false;
		if (DebugPackage == DebugPackage.NetworkPKG)
        {
            string serverResUrl = string.Format("https://www.appserver.example/download/TBK/{0}/{1}/", resVersion, UnityUtil.GetPlatformlaName());
            string saveResPath = "Main/";
            downAndLoadPkgs(serverResUrl, saveResPath, "Main");
        }
		else if (DebugPackage ==  DebugPackage.LocalPKG)
		{
			_needDownload = false;
			_downProgress = 1;
			LuaSceneLoader.Load(new string[] { "Main/scene.pkg", "Main/asset.pkg" }, "Main", false);
		}
		else
		{
			_needDownload = false;
			_downProgress = 1;
			_isLoadFinish = true;
		}
		Invoke("InitLua", 0.2f);
	}

	void Update()
	{
		float p = 0;
		if (DebugPackage == DebugPackage.DebugNoPKG)
		{
			p = _initProgress;
		}
		else
		{
			p = _needDownload ? _initProgress * 0.2f + _downProgress * 0.8f : _initProgress;
		}
		var size = LoadingBar.rectTransform.sizeDelta;
		size.x = _loadingBarWidth * p;
		LoadingBar.rectTransform.sizeDelta = size;
    }

	void InitLua()
	{
		LuaMgr.Instance().Init((p) =>
		{
			_initProgress = p / 100f;
		}, () =>
		{
			_isInitLuaFinish = true;
			_initProgress = 1f;
			StartCoroutine(enterScene());
		});
	}

	void downAndLoadPkgs(string serverUrl, string saveUrl, string sceneName)
	{
		HttpFileInfo[] serverFilesInfo = null;
		HttpFileInfo[] localFilesInfo = null;
		bool serverFinish = false, localFinish = false;
		getServerCfg(serverUrl, saveUrl, 5, (HttpFileInfo[] result) =>
		{
			serverFilesInfo = result;
			serverFinish = true;
			if (serverFinish && localFinish)
			{
				LoadPkg(serverFilesInfo, localFilesInfo, saveUrl, sceneName);
			}
		});
		StartCoroutine(getLocalCfg(saveUrl, (HttpFileInfo[] result) =>
		{
			localFilesInfo = result;
			localFinish = true;
			if (serverFinish && localFinish)
			{
				LoadPkg(serverFilesInfo, localFilesInfo, saveUrl, sceneName);
			}
		}));
	}

	void getServerCfg(string rootUrl, string savePath, int timeOut, System.Action<HttpFileInfo[]> callback)
	{
		string url = rootUrl + savePath + "config.xml";
		Http http = Http.Create();
		http.SetTimeOut(timeOut);
		http.Get(url, (bool success, string text) =>
		{
			if (!success || string.IsNullOrEmpty(text))
			{
				callback(null);
				return;
			}
			XmlObject xml = XmlObject.FromString(text);
			if (xml == null || !xml.SelectNode("root"))
			{
				callback(null);
				return;
			}
			List<HttpFileInfo> list = new List<HttpFileInfo>();
			while (xml.NextChild())
			{
				string name = xml.ReadStrAttr("name", string.Empty);
				string md5 = xml.ReadStrAttr("md5", string.Empty);
				var info = new HttpFileInfo();
				info.url = rootUrl + savePath + name;
				info.saveFile = savePath + name;
				info.verifyMD5 = md5;
				list.Add(info);
			}
			callback(list.ToArray());
		});
	}

	IEnumerator getLocalCfg(string savePath, System.Action<HttpFileInfo[]> callback)
	{
		string rootUrl = UnityUtil.GetStreamAssetPath(savePath);
		string cfgUrl = rootUrl + "config.xml";
		var req = UnityEngine.Networking.UnityWebRequest.Get(cfgUrl);
		req.SendWebRequest();
		while (!req.isDone && !req.isNetworkError)
		{
			yield return new WaitForSeconds(0.05f);
		}
		XmlObject xml = XmlObject.FromBytes(req.downloadHandler.data);
		req.Dispose();
		if (xml == null || !xml.SelectNode("root"))
		{
			callback(null);
			yield break;
		}
		List<HttpFileInfo> list = new List<HttpFileInfo>();
		while (xml.NextChild())
		{
			string name = xml.ReadStrAttr("name", string.Empty);
			string md5 = xml.ReadStrAttr("md5", string.Empty);
			var info = new HttpFileInfo();
			info.url = rootUrl + name;
			info.saveFile = savePath + name;
			info.verifyMD5 = md5;
			list.Add(info);
		}
		callback(list.ToArray());
	}

	void LoadPkg(HttpFileInfo[] serverFilesInfo, HttpFileInfo[] localFilesInfo, string saveUrl, string sceneName)
	{
		if (serverFilesInfo == null && localFilesInfo == null)
		{
			_downProgress = 1;
			_needDownload = false;
			LuaSceneLoader.Load(new string[] { saveUrl + "scene.pkg", saveUrl + "asset.pkg" }, sceneName, true);
		}
		else if (serverFilesInfo == null)
		{
			_downProgress = 1;
			_needDownload = false;
			LuaSceneLoader.Load(localFilesInfo, sceneName, true);
		}
		else if (localFilesInfo == null)
		{
			_downProgress = 0;
			_needDownload = true;
			LuaSceneLoader.DownAndLoad(serverFilesInfo, sceneName);
		}
		else
		{
			int count = 0;
			for (int i = 0; i < serverFilesInfo.Length; i++)
			{
				if (i < localFilesInfo.Length && serverFilesInfo[i].verifyMD5 == localFilesInfo[i].verifyMD5)
				{
					count += 1;
				}
				else
				{
					break;
				}
			}
			if (count == serverFilesInfo.Length)
			{
				_downProgress = 1;
				_needDownload = false;
				LuaSceneLoader.Load(localFilesInfo, sceneName, false);
			}
			else
			{
				_downProgress = 0;
				_needDownload = true;
				LuaSceneLoader.DownAndLoad(serverFilesInfo, sceneName);
			}
		}
	}

	void onDownProgress(float progress)
	{
		_downProgress = progress;
	}

	void onDownFinish(int error)
	{
		if (error != 0)
		{
            Log.text = "更新失败";
		}
        else
        {
            _downProgress = 1f;
        }
    }

    void onLoadFinish(int error)
    {
        if (error != 0)
        {
            Log.text = "加载失败";
            return;
        }
        _isLoadFinish = true;
        StartCoroutine(enterScene());
    }

    IEnumerator enterScene()
    {
        if (_isLoadFinish && _isInitLuaFinish)
        {
            yield return new WaitForSeconds(0.2f);
            if (DebugPackage == DebugPackage.DebugNoPKG)
            {
                Application.LoadLevel("Main");
            }
            else
            {
                LuaSceneLoader.allowSceneActivation = true;
            }
        }
    }
}
