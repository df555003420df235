/*
 * Exposes LuaTouch's six static event-registration calls to Lua scripts through SLua. Each wrapper
 * reads a GameObject, a Lua function and a Lua table from stack slots 1 to 3, forwards them to the
 * matching LuaTouch method, and pushes true as a success flag. Any exception is passed to
 * error(l,e) and reported as a Lua error. reg builds the LuaTouch type table, adds the wrappers
 * and links the metatable to MonoBehaviour as the parent type.
 */
using System;
using SLua;
[UnityEngine.Scripting.Preserve]
public class Lua_LuaTouch : LuaObject {
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int RegClickEvent_s(IntPtr l) {
		try {
			UnityEngine.GameObject a1;
			// Arguments start at slot 1 because these are static calls with no self object on the
			// stack. If checkType rejects an argument, the exception lands in the catch instead of
			// escaping the native callback.
			checkType(l,1,out a1);
			LuaFunction a2;
			checkType(l,2,out a2);
			LuaTable a3;
			checkType(l,3,out a3);
			LuaTouch.RegClickEvent(a1,a2,a3);
			// Only the success flag is pushed, so Lua receives one value and no result from the
			// registration.
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int RegDownEvent_s(IntPtr l) {
		try {
			UnityEngine.GameObject a1;
			checkType(l,1,out a1);
			LuaFunction a2;
			checkType(l,2,out a2);
			LuaTable a3;
			checkType(l,3,out a3);
			LuaTouch.RegDownEvent(a1,a2,a3);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int RegUpEvent_s(IntPtr l) {
		try {
			UnityEngine.GameObject a1;
			checkType(l,1,out a1);
			LuaFunction a2;
			checkType(l,2,out a2);
			LuaTable a3;
			checkType(l,3,out a3);
			LuaTouch.RegUpEvent(a1,a2,a3);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int RegDragEvent_s(IntPtr l) {
		try {
			UnityEngine.GameObject a1;
			checkType(l,1,out a1);
			LuaFunction a2;
			checkType(l,2,out a2);
			LuaTable a3;
			checkType(l,3,out a3);
			LuaTouch.RegDragEvent(a1,a2,a3);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int RegInputChangedEvent_s(IntPtr l) {
		try {
			UnityEngine.GameObject a1;
			checkType(l,1,out a1);
			LuaFunction a2;
			checkType(l,2,out a2);
			LuaTable a3;
			checkType(l,3,out a3);
			LuaTouch.RegInputChangedEvent(a1,a2,a3);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int RegScrollChangeEvent_s(IntPtr l) {
		try {
			UnityEngine.GameObject a1;
			checkType(l,1,out a1);
			LuaFunction a2;
			checkType(l,2,out a2);
			LuaTable a3;
			checkType(l,3,out a3);
			LuaTouch.RegScrollChangeEvent(a1,a2,a3);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[UnityEngine.Scripting.Preserve]
	static public void reg(IntPtr l) {
		// The order matters here. getTypeTable opens the table that each addMember fills, and
		// createTypeMetatable finishes it with MonoBehaviour as the parent type.
		getTypeTable(l,"LuaTouch");
		addMember(l,RegClickEvent_s);
		addMember(l,RegDownEvent_s);
		addMember(l,RegUpEvent_s);
		addMember(l,RegDragEvent_s);
		addMember(l,RegInputChangedEvent_s);
		addMember(l,RegScrollChangeEvent_s);
		createTypeMetatable(l,null, typeof(LuaTouch),typeof(UnityEngine.MonoBehaviour));
	}
}
