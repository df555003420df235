/*
 * Wraps the JPush binding in one persistent object so that static, Lua-exposed calls can register
 * listeners for push events. Static fields hold one listener per event kind. The private On*
 * handlers are never called from C#; the binding, given this object's name in Awake, reaches them
 * by name, and they pass the JSON text to the matching listener.
 */
using UnityEngine;
using System;

[SLua.CustomLuaClass]
public class JPushSdk : MonoBehaviour
{
	private static JPushSdk _instance = null;
	private static int callbackId = 0;

	private static Action<string> onMessage;
	private static Action<string> onNotification;
	private static Action<string> onRegistrationId;

    public static void Init(Action<string> messageListener)
	{
		onMessage = messageListener;

		// AddComponent runs Awake at once, so the first call also initialises the binding; later
		// calls only replace the message listener.
		if (null == _instance)
		{
			GameObject obj = new GameObject("JPushSdk");
			_instance = obj.AddComponent<JPushSdk>();
			DontDestroyOnLoad(obj);
		}
	}

	public static void RequestRegistrationId(Action<string> callback)
	{
		string id = JPush.JPushBinding.GetRegistrationId();
		if (!string.IsNullOrEmpty(id))
		{
			if (callback != null)
				callback(id);
		}
		else
		{
			// With no id yet, the callback waits for OnGetRegistrationId, which calls it once and
			// then clears it.
			onRegistrationId = callback;
		}
	}

    public static void SendLocalNotification(string title, string content, string extras, Action<string> callback)
	{
		if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(content))
			return;
		if (extras == null)
			extras = string.Empty;
		// Only the latest callback is kept, and OnOpenNotification fires it once.
		onNotification = callback;
		JPush.JPushBinding.AddLocalNotificationByDate(0, content, title, 1, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, extras);
	}

	private void Awake()
	{
		gameObject.name = "JPushSdk";
		JPush.JPushBinding.Init(gameObject.name);
	}

	private void OnReceiveMessage(string jsonStr)
	{
		Debug.Log("recv----message-----" + jsonStr);
		if (onMessage != null)
			onMessage(jsonStr);
	}

	private void OnReceiveNotification(string jsonStr)
	{
		Debug.Log("recv---notification---" + jsonStr);
	}

	private void OnOpenNotification(string jsonStr)
	{
		Debug.Log("recv---openNotification---" + jsonStr);
		if (onNotification != null)
		{
			onNotification(jsonStr);
			onNotification = null;
		}
	}

	//获取 RegistrationId 回调方法.
	private void OnGetRegistrationId(string result)
	{
		Debug.Log("JPush on get registration Id: " + result);
		if (onRegistrationId != null)
		{
			onRegistrationId(result);
			onRegistrationId = null;
		}
	}
}
