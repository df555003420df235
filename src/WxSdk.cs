/*
 * Exposes static, Lua-callable methods that forward login, sharing and phone-number requests to an
 * Android Java object and route its replies back to C# callbacks. Each call goes through
 * getInstance, which lazily creates one persistent component, and getJavaObject, which builds the
 * Java object once and reuses it. Any exception is logged and, where a callback exists, reported
 * as failure. Textures are first encoded to JPG and written to one file, whose path is passed on.
 * Replies arrive by name at the private on* methods, which invoke the one stored login or share
 * callback.
 */
using UnityEngine;
using System;
using System.IO;

[SLua.CustomLuaClass]
public class WxSdk : MonoBehaviour
{
	private static WxSdk m_instance = null;

	private AndroidJavaObject m_javaObject = null;
	private Action<bool, string> m_loginCallback;   //微信登录回调
	private Action<bool> m_shareCallback;  //微信分享回调

    private string m_appId;
    private string m_secretKey;

    const int wx_limit_size = 32;    
    //初始化
    public static void Init(string appId,string secretKey)
    {
        // Both keys are stored on the instance, but only the app id is passed to the Java side.
        var instance = getInstance();
        instance.m_appId = appId;
        instance.m_secretKey = secretKey;
        try
        {
            AndroidJavaObject jo = instance.getJavaObject();
            jo.Call("Init", appId);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("调用WxSdk.Init失败：" + e);
        }
    }
	/// <summary>
	/// 微信登录
	/// </summary>
	/// <param name="callback">回调</param>
	public static void OAuth(Action<bool, string> callback)
	{
		try
		{
			// Builds a four-digit state value from random bytes. The unsigned value modulo 8999
			// lies in 0 to 8998, so adding 1000 gives 1000 to 9998; for example, 20000 % 8999 is
			// 2002, which gives 3002.
			byte[] buf = new byte[4];
			using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				rng.GetBytes(buf);
			}
			string state = (1000 + (int)(BitConverter.ToUInt32(buf, 0) % 8999u)).ToString();
			var instance = getInstance();
			// Only one login callback is held, so a new OAuth call replaces any earlier pending
			// one; onAgree, onRefuse and onCanel all use it and leave it set.
			instance.m_loginCallback = callback;
			var jo = instance.getJavaObject();
			jo.Call("OAuth", state);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用WxSdk.OAuth失败：" + e);
			if (callback != null)
			{
				callback(false, e.Message);
			}
		}
	}

	/// <summary>
	/// 分享文本到聊天
	/// </summary>
	/// <param name="title">标题</param>
	/// <param name="text">文本（小于1k）</param>
	/// <param name="tagName">调用实例标识</param>
	public static void SendTextToChat(string title, string text, string tagName)
	{
		try
		{
			var instance = getInstance();
			AndroidJavaObject jo = instance.getJavaObject();
			jo.Call("SendTextToChat", title, text, tagName);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用WxSdk.SendTextToChat失败：" + e);
		}		
	}


	/// <summary>
	/// 分享本地图片到聊天
	/// </summary>
	/// <param name="path">图片路径</param>
	public static void SendImageToChat(string path)
	{
		try
		{
			var instance = getInstance();
			AndroidJavaObject jo = instance.getJavaObject();
			jo.Call("SendImageToChat", path, wx_limit_size);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用WxSdk.SendImageToChat失败：" + e);
		}
	}

	/// <summary>
	/// 分享图片到朋友圈
	/// </summary>
	/// <param name="path">图片路径</param>
	public static void SendImageToMoment(string path)
	{
		try
		{
			var instance = getInstance();
			AndroidJavaObject jo = instance.getJavaObject();
			jo.Call("SendImageToMoment", path, wx_limit_size);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用WxSdk.SendImageToMoment失败：" + e);
		}
	}

	/// <summary>
	/// 分享贴图到朋友圈
	/// </summary>
	/// <param name="tex">贴图</param>
	public static void SendTextureToMoment(Texture2D tex)
	{
		string path;
		if (saveTexture(tex, out path))
		{
			SendImageToMoment(path);
		}
		else
		{
			UnityEngine.Debug.LogError("调用WxSdk.SendTextureToMoment失败：write file failed");
		}
	}

	/// <summary>
	/// 分享贴图到聊天
	/// </summary>
	/// <param name="tex">贴图</param>
	public static void SendTextureToChat(Texture2D tex)
	{
		string path;
		if (saveTexture(tex, out path))
		{
			SendImageToChat(path);
		}
		else
		{
			UnityEngine.Debug.LogError("调用WxSdk.SendTextureToChat失败：write file failed");
		}
	}

	public static void SendWebToMoment(Texture2D tex, string url, string title, string content, Action<bool> callback)
	{
		string path;
		// If the texture can't be saved, this returns without invoking the callback; saveTexture
		// has already logged the reason.
		if (!saveTexture(tex, out path))
		{
			return;
		}
		try
		{
			var instance = getInstance();
			AndroidJavaObject jo = instance.getJavaObject();
			// The share callback is stored before the Java call so that onShareToWx can find it; a
			// later web share replaces it.
			instance.m_shareCallback = callback;
			jo.Call("SendWebToMoment", url, path, wx_limit_size, title, content);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用WxSdk.SendWebToMoment失败：" + e);
			if (callback != null)
			{
				callback(false);
			}
		}
	}

	public static void SendWebToChat(Texture2D tex, string url, string title, string content, Action<bool> callback)
	{
		string path;
		if (!saveTexture(tex, out path))
		{
			return;
		}
		try
		{
			var instance = getInstance();
			AndroidJavaObject jo = instance.getJavaObject();
			instance.m_shareCallback = callback;
			jo.Call("SendWebToChat", url, path, wx_limit_size, title, content);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用WxSdk.SendWebToChat失败：" + e);
			if (callback != null)
			{
				callback(false);
			}
		}
	}

	/// <summary>
	/// 获取登录手机号
	/// </summary>
	/// <returns>手机号</returns>
	public static string GetPhoneNumber()
	{
		try
		{
			var instance = getInstance();
			AndroidJavaObject jo = instance.getJavaObject();
			string result = jo.Call<string>("GetPhoneNumber");
			return result;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用WxSdk.GetPhoneNumber失败：" + e);
			// Callers get null when the Java object can't be created or the call throws.
			return null;
		}
	}
	
	private static WxSdk getInstance()
	{
		// Created on first use and kept across scene loads, so callbacks stored on the instance
		// survive scene changes.
		if (m_instance == null)
		{
			m_instance = new GameObject("WxSdk").AddComponent<WxSdk>();
			DontDestroyOnLoad(m_instance.gameObject);
		}
		return m_instance;
	}

	private AndroidJavaObject getJavaObject()
	{
		// The Java object is built once per instance; if construction throws, the calling method's
		// catch logs it, the field stays null and the next call tries again.
		if (m_javaObject == null)
		{
			m_javaObject = new AndroidJavaObject("com.elnotor.hxhh.WxSdk");
		}
		return m_javaObject;
	}

	private static bool writeFile(byte[] bytes, string fullPath)
	{
		if(string.IsNullOrEmpty(fullPath))
		{
			return false;
		}
		try
		{
			// Missing parent directories are created first; a failure there is logged and reported
			// as false.
			string dir = System.IO.Path.GetDirectoryName(fullPath);
			if (!System.IO.Directory.Exists(dir))
				System.IO.Directory.CreateDirectory(dir);
		}
		catch (Exception)
		{
			UnityEngine.Debug.LogError("can not make directory from path: " + fullPath);
			return false;
		}

		// FileMode.Create truncates any existing file, so the previous share image is overwritten;
		// errors while opening or writing are not caught here and reach the caller.
		using (System.IO.FileStream fs = new System.IO.FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
		{
			fs.Seek(0, System.IO.SeekOrigin.Begin);
			fs.SetLength(bytes.Length);
			fs.Write(bytes, 0, bytes.Length);
			fs.Close();
		}

		return true;
	}

	private static bool saveTexture(Texture2D tex, out string path)
	{
		if (tex == null)
		{
			path = null;
			UnityEngine.Debug.LogError("调用WxSdk.saveTexture失败：can not save null texture");
			return false;
		}

		byte[] bytes = tex.EncodeToJPG();
		if (bytes == null)
		{
			path = null;
			UnityEngine.Debug.LogError("调用WxSdk.saveTexture失败：call EncodeToPNG failed");
			return false;
		}

		// Every share uses this same file name, so each call overwrites the image from the
		// previous one.
		path = Application.persistentDataPath + "/tmp_share_to_wx.jpg";
		if (!writeFile(bytes, path))
		{
			path = null;
			UnityEngine.Debug.LogError("调用WxSdk.saveTexture失败：write file failed");
			return false;
		}

		return true;
	}

	/// <summary>
	/// 授权成功后的结果
	/// </summary>
	private void onAgree(string code)
	{
		UnityEngine.Debug.LogError("================= wxlogin onAgree ================");
		UnityEngine.Debug.LogError("code=" + code);
		// A null or empty code counts as failure and is reported with an empty string instead of
		// the code.
		if (string.IsNullOrEmpty(code))
        {
            if (m_loginCallback != null)
            {
				m_loginCallback(false, string.Empty);
			}
        }
        else
        {
            if (m_loginCallback != null)
            {
				m_loginCallback(true, code);
			}
        }
	}

	/// <summary>
	/// 授权拒绝后的结果
	/// </summary>
	private void onRefuse(string result)
	{
		UnityEngine.Debug.LogError("================= wxlogin onRefuse ================");
		if (m_loginCallback != null)
		{
			m_loginCallback(false, result);
		}
	}
	
	/// <summary>
	/// 授权取消后的结果
	/// </summary>
	private void onCanel(string result)
	{
		UnityEngine.Debug.LogError("================= wxlogin onCanel ================");
		if (m_loginCallback != null)
		{
			m_loginCallback(false, result);
		}
	}

	private void onShareToWx(string success)
	{
		
		if (m_shareCallback != null)
		{
			// Only the exact lower-case text true counts as success; the stored callback is not
			// cleared, so a repeated reply calls it again.
			m_shareCallback(success == "true");
		}
	}
}
