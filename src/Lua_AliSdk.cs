/*
 * Exposes the static AliSdk API to Lua through SLua. Each _s function reads its arguments by stack
 * position, calls the matching AliSdk method, and pushes a true status followed by any result. reg
 * builds the "AliSdk" type table from these functions plus three read-only static fields. Init,
 * OAuth, OAuth2, Logout and CheckSessionValid take a Lua function, turned into a C# delegate, as a
 * callback, so their own return only reports that the call was made.
 */
using System;
using SLua;
using UnityEngine;

[UnityEngine.Scripting.Preserve]
public class Lua_AliSdk : LuaObject {

	public Lua_AliSdk() {
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int Init_s(IntPtr l) {
		// Arguments start at index 1 because there is no self: three strings, then the callback
		// function at index 4. All four are converted before AliSdk.Init runs.
		try {
			string a;
			checkType(l, 1, out a);
			string b;
			checkType(l, 2, out b);
			string c;
			checkType(l, 3, out c);
			Action<bool, string> d;
			// checkDelegate wraps the Lua function so AliSdk can invoke it with a bool and a
			// string. Those values reach Lua only through that callback, never through this
			// function's return.
			checkDelegate(l, 4, out d);
			AliSdk.Init(a, b, c, d);
			// The leading true is the status slot each binding here pushes first; returning 1
			// gives Lua only that flag.
			pushValue(l, true);
			return 1;
		} catch (Exception e) {
			// Any exception from the checks or from AliSdk is turned into the Lua-side result
			// here, so it does not escape this native callback.
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int ShowDetailPage_s(IntPtr l) {
		try {
			string a;
			checkType(l, 1, out a);
			AliSdk.ShowDetailPage(a);
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int ShowUrlPage_s(IntPtr l) {
		try {
			string a;
			checkType(l, 1, out a);
			AliSdk.ShowUrlPage(a);
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int OAuth_s(IntPtr l) {
		try {
			Action<bool, string> a;
			checkDelegate(l, 1, out a);
			AliSdk.OAuth(a);
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int OAuth2_s(IntPtr l) {
		try {
			string a;
			checkType(l, 1, out a);
			string b;
			checkType(l, 2, out b);
			Action<string> c;
			// Unlike the other callbacks in this class, this one is Action<string>, so the Lua
			// function receives a single string.
			checkDelegate(l, 3, out c);
			AliSdk.OAuth2(a, b, c);
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int Logout_s(IntPtr l) {
		try {
			Action<bool, string> a;
			checkDelegate(l, 1, out a);
			AliSdk.Logout(a);
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int CheckSessionValid_s(IntPtr l) {
		try {
			Action<bool, string> a;
			checkDelegate(l, 1, out a);
			AliSdk.CheckSessionValid(a);
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetOpenId_s(IntPtr l) {
		try {
			string a = AliSdk.GetOpenId();
			// The getters return 2 values, for example true and then the open id string, which Lua
			// receives as two results.
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetUserId_s(IntPtr l) {
		try {
			string a = AliSdk.GetUserId();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetNickName_s(IntPtr l) {
		try {
			string a = AliSdk.GetNickName();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetAvatarUrl_s(IntPtr l) {
		try {
			string a = AliSdk.GetAvatarUrl();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetAuthCode_s(IntPtr l) {
		try {
			string a = AliSdk.GetAuthCode();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int GetAccessToken_s(IntPtr l) {
		try {
			string a = AliSdk.GetAccessToken();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int get_appKey(IntPtr l) {
		try {
			pushValue(l, true);
			pushValue(l, AliSdk.appKey);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int get_adzoneId(IntPtr l) {
		try {
			pushValue(l, true);
			pushValue(l, AliSdk.adzoneId);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int get_pid(IntPtr l) {
		try {
			pushValue(l, true);
			pushValue(l, AliSdk.pid);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[UnityEngine.Scripting.Preserve]
	public static void reg(IntPtr l) {
		// getTypeTable opens the "AliSdk" table that the addMember calls below fill, and
		// createTypeMetatable, called last, finishes it.
		getTypeTable(l, "AliSdk");
		addMember(l, Init_s);
		addMember(l, ShowDetailPage_s);
		addMember(l, ShowUrlPage_s);
		addMember(l, OAuth_s);
		addMember(l, OAuth2_s);
		addMember(l, Logout_s);
		addMember(l, CheckSessionValid_s);
		addMember(l, GetOpenId_s);
		addMember(l, GetUserId_s);
		addMember(l, GetNickName_s);
		addMember(l, GetAvatarUrl_s);
		addMember(l, GetAuthCode_s);
		addMember(l, GetAccessToken_s);
		// The null setter makes appKey read-only from Lua, and false registers it on the type
		// rather than on instances, matching the static AliSdk.appKey read in get_appKey.
		addMember(l, "appKey", get_appKey, null, false);
		addMember(l, "adzoneId", get_adzoneId, null, false);
		addMember(l, "pid", get_pid, null, false);
		// A null constructor means Lua cannot create AliSdk objects; MonoBehaviour is given as the
		// base type.
		createTypeMetatable(l, null, typeof(AliSdk), typeof(MonoBehaviour));
	}
}
