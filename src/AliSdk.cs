/*
 * Forwards static calls from game code, and from Lua through SLua, to one Java object on Android,
 * and routes the Java answers back to C# callbacks. The first call creates a GameObject named
 * AliSdk, kept across scene loads, and lazily one AndroidJavaObject for it. Java answers with
 * UnitySendMessage to that GameObject, and its private on* methods hand the result to the callback
 * stored for that operation. Each operation has a single callback slot, so a second request made
 * before the answer replaces the first callback.
 */
using UnityEngine;
using System;

[SLua.CustomLuaClass]
public class AliSdk : MonoBehaviour
{
	/// <summary>
	/// Set only by Init. ShowDetailPage and ShowUrlPage pass adzoneId and pid to Java, so before
	/// Init they send null.
	/// </summary>
	public static string appKey;
	public static string adzoneId;
	public static string pid;

	private static AliSdk m_instance = null;

	private AndroidJavaObject m_javaObject = null;
	private Action<bool, string> m_initCallback;     //初始化回调
	private Action<bool, string> m_loginCallback;    //登录回调
	private Action<bool, string> m_logoutCallback;   //登出回调
	private Action<bool, string> m_sessionCallback;  //会话检查回调
	private Action<string> m_oauth2Callback;         //授权回调

	//初始化
	public static void Init(string appKey, string adzoneId, string pid, Action<bool, string> callback)
	{
		AliSdk.appKey = appKey;
		AliSdk.adzoneId = adzoneId;
		AliSdk.pid = pid;
		// Only appKey reaches Java here; adzoneId and pid stay on the C# side for the page calls.
		getInstance().m_initCallback = callback;
		call("Init", appKey);
	}

	//打开商品详情页
	public static void ShowDetailPage(string itemId)
	{
		call("ShowDetailPage", itemId, adzoneId, pid);
	}

	//打开链接页
	public static void ShowUrlPage(string url)
	{
		call("ShowUrlPage", url, adzoneId, pid);
	}

	//淘宝登录
	public static void OAuth(Action<bool, string> callback)
	{
		getInstance().m_loginCallback = callback;
		call("OAuth");
	}

	public static void Logout(Action<bool, string> callback)
	{
		getInstance().m_logoutCallback = callback;
		call("Logout");
	}

	public static void CheckSessionValid(Action<bool, string> callback)
	{
		getInstance().m_sessionCallback = callback;
		call("CheckSessionValid");
	}

	public static void OAuth2(string appKey, string appName, Action<string> callback)
	{
		// The appKey given here goes only to Java and does not change the static appKey set by
		// Init.
		getInstance().m_oauth2Callback = callback;
		call("OAuth2", appKey, appName);
	}

	public static string GetOpenId() { return get("GetOpenId"); }
	public static string GetUserId() { return get("GetUserId"); }
	public static string GetNickName() { return get("GetNickName"); }
	public static string GetAvatarUrl() { return get("GetAvatarUrl"); }
	public static string GetAuthCode() { return get("GetAuthCode"); }
	public static string GetAccessToken() { return get("GetAccessToken"); }

	/// <summary>
	/// Any exception from creating the GameObject, creating the Java object or making the call is
	/// logged and swallowed. The caller is not told, and the callback stored for the request is
	/// left waiting.
	/// </summary>
	private static void call(string method, params object[] args)
	{
		try
		{
			getInstance().getJavaObject().Call(method, args);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用AliSdk." + method + "失败：" + e);
		}
	}

	private static string get(string method)
	{
		try
		{
			return getInstance().getJavaObject().Call<string>(method);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("调用AliSdk." + method + "失败：" + e);
			// On failure the getters return null instead of throwing.
			return null;
		}
	}

	private static AliSdk getInstance()
	{
		if (m_instance == null)
		{
			// The name must stay AliSdk, the target Java uses in UnitySendMessage.
			// DontDestroyOnLoad keeps the object and its stored callbacks alive across scene
			// changes.
			m_instance = new GameObject("AliSdk").AddComponent<AliSdk>();
			DontDestroyOnLoad(m_instance.gameObject);
		}
		return m_instance;
	}

	private AndroidJavaObject getJavaObject()
	{
		if (m_javaObject == null)
		{
			m_javaObject = new AndroidJavaObject("com.elnotor.hxhh.AliSdk");
		}
		return m_javaObject;
	}

	private static void answer(Action<bool, string> callback, bool ok, string result)
	{
		// An answer with no stored callback is dropped, for example one for a request made with a
		// null callback.
		if (callback != null)
		{
			callback(ok, result);
		}
	}

	// Java answers through UnitySendMessage("AliSdk", method, result).
	private void onInitSuccess(string result) { answer(m_initCallback, true, result); }
	private void onInitFailure(string result) { answer(m_initCallback, false, result); }
	private void onLoginSuccess(string result) { answer(m_loginCallback, true, result); }
	private void onLoginFailure(string result) { answer(m_loginCallback, false, result); }
	private void onLogoutSuccess(string result) { answer(m_logoutCallback, true, result); }
	private void onLogoutFailure(string result) { answer(m_logoutCallback, false, result); }
	private void onSessionValid(string result) { answer(m_sessionCallback, true, result); }
	private void onSessionInvalid(string result) { answer(m_sessionCallback, false, result); }

	private void onOAuth2(string result)
	{
		if (m_oauth2Callback != null)
		{
			m_oauth2Callback(result);
		}
	}
}
