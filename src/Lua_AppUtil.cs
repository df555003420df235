/*
 * Binds the AppUtil helpers to Lua. The static queries push a true status followed by their value,
 * and OpenMarket pushes only the status. reg registers the seven static functions under "AppUtil"
 * and hands constructor to createTypeMetatable so Lua can create instances.
 */
using System;
using SLua;

[UnityEngine.Scripting.Preserve]
public class Lua_AppUtil : LuaObject {

	public Lua_AppUtil() {
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int constructor(IntPtr l) {
		try {
			// Registered as the type's constructor in reg; the new AppUtil is pushed after the
			// status flag.
			AppUtil a = new AppUtil();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetUnityActivity_s(IntPtr l) {
		try {
			UnityEngine.AndroidJavaObject a = AppUtil.GetUnityActivity();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int OpenApp_s(IntPtr l) {
		try {
			string a;
			// The package string at index 1 goes straight to AppUtil.OpenApp. If OpenApp returns
			// false, Lua gets true, false: the call ran, but it reported failure.
			checkType(l, 1, out a);
			bool b = AppUtil.OpenApp(a);
			pushValue(l, true);
			pushValue(l, b);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetPackageName_s(IntPtr l) {
		try {
			string a = AppUtil.GetPackageName();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetAppVersion_s(IntPtr l) {
		try {
			string a = AppUtil.GetAppVersion();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetDeviceId_s(IntPtr l) {
		try {
			string a = AppUtil.GetDeviceId();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int IsInstalled_s(IntPtr l) {
		try {
			string a;
			checkType(l, 1, out a);
			bool b = AppUtil.IsInstalled(a);
			pushValue(l, true);
			pushValue(l, b);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int OpenMarket_s(IntPtr l) {
		try {
			string a;
			checkType(l, 1, out a);
			AppUtil.OpenMarket(a);
			pushValue(l, true);
			// Only the status flag is returned, since OpenMarket yields no value.
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[UnityEngine.Scripting.Preserve]
	public static void reg(IntPtr l) {
		getTypeTable(l, "AppUtil");
		addMember(l,GetUnityActivity_s);
		addMember(l,OpenApp_s);
		addMember(l,GetPackageName_s);
		addMember(l,GetAppVersion_s);
		addMember(l,GetDeviceId_s);
		addMember(l,IsInstalled_s);
		addMember(l,OpenMarket_s);
		// Unlike Lua_AliSdk, this passes a constructor and no base type.
		createTypeMetatable(l, constructor, typeof(AppUtil));
	}
}
