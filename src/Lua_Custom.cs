/*
 * Binds instance members of Custom to Lua. Each function fetches the receiver with checkSelf and
 * reads its arguments from index 2 on, since index 1 holds self. reg adds no constructor and gives
 * MonoBehaviour as the base type.
 */
using System;
using SLua;
using UnityEngine;

[UnityEngine.Scripting.Preserve]
public class Lua_Custom : LuaObject {

	public Lua_Custom() {
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int getTypeName(IntPtr l) {
		try {
			Custom self=(Custom)checkSelf(l);
			System.Type a;
			checkType(l, 2, out a);
			string ret=self.getTypeName(a);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
		} catch (Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int getInterface(IntPtr l) {
		try {
			Custom self=(Custom)checkSelf(l);
			Custom.IFoo ret=self.getInterface();
			pushValue(l, true);
			// Pushed as Custom.IFoo rather than as its runtime type, so Lua resolves its methods
			// through the "Custom.IFoo" bindings.
			pushInterface(l, ret, typeof(Custom.IFoo));
			return 2;
		} catch (Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int getItem(IntPtr l) {
		try {
			Custom self=(Custom)checkSelf(l);
			string v;
			checkType(l, 2, out v);
			// getItem and setItem expose Custom's string indexer. For a key "x" and value 3,
			// setItem reads "x" at index 2 and 3 at index 3, then stores it with self[v] = c.
			int ret = self[v];
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
		} catch (Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int setItem(IntPtr l) {
		try {
			Custom self=(Custom)checkSelf(l);
			string v;
			checkType(l, 2,out v);
			int c;
			checkType(l, 3,out c);
			self[v] = c;
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[UnityEngine.Scripting.Preserve]
	public static void reg(IntPtr l) {
		getTypeTable(l, "Custom");
		addMember(l, getTypeName);
		addMember(l, getInterface);
		addMember(l, getItem);
		addMember(l, setItem);
		// true registers instanceCustom as an instance member; false registers staticCustom as a
		// static one.
		addMember(l, Custom.instanceCustom, true);
		addMember(l, Custom.staticCustom, false);
		createTypeMetatable(l, null, typeof(Custom), typeof(MonoBehaviour));
	}
}
