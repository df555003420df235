/*
 * Binds the instance members of a LuaServe component to Lua: six methods and six read-write
 * properties. Every wrapper first obtains the target object with checkSelf from slot 1, so Lua
 * arguments begin at slot 2 and the object must be supplied, as the colon call form does. Each
 * wrapper pushes true as a success flag ahead of any result and turns exceptions into Lua errors.
 * reg registers everything on the LuaServe type table and links its metatable to MonoBehaviour.
 */
using System;
using SLua;
[UnityEngine.Scripting.Preserve]
public class Lua_LuaServe : LuaObject {
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int GC(IntPtr l) {
		try {
			// The cast expects a LuaServe in slot 1. If slot 1 holds another type, the resulting
			// InvalidCastException is reported to Lua by the catch.
			LuaServe self=(LuaServe)checkSelf(l);
			self.GC();
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int InitFromLua(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			LuaTable a1;
			// The table in slot 2 is passed unchanged to InitFromLua.
			checkType(l,2,out a1);
			self.InitFromLua(a1);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int LoadAsset(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.String a1;
			checkType(l,2,out a1);
			System.Type a2;
			// The asset name in slot 2 and the System.Type in slot 3 are both passed unchanged to
			// LoadAsset.
			checkType(l,3,out a2);
			var ret=self.LoadAsset(a1,a2);
			pushValue(l,true);
			// The result follows the success flag, so this call returns two values to Lua.
			pushValue(l,ret);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int LoadAssetAsync(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.String a1;
			checkType(l,2,out a1);
			System.Type a2;
			checkType(l,3,out a2);
			LuaFunction a3;
			// The callback in slot 4 and the table in slot 5 go to LoadAssetAsync. The wrapper
			// returns with only the success flag, so nothing from the asynchronous load comes back
			// as a return value here.
			checkType(l,4,out a3);
			LuaTable a4;
			checkType(l,5,out a4);
			self.LoadAssetAsync(a1,a2,a3,a4);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int InitFromCSharep(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			self.InitFromCSharep();
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int LoadScript(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.String a1;
			checkType(l,2,out a1);
			// LoadScript's result is pushed after the flag, giving Lua two return values.
			var ret=self.LoadScript(a1);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int get_DebugBuildFolder(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			pushValue(l,true);
			pushValue(l,self.DebugBuildFolder);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_DebugBuildFolder(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.String v;
			// Property setters read the new value from slot 2, after self, and push only the flag.
			// A value of the wrong type raises a Lua error before the property changes.
			checkType(l,2,out v);
			self.DebugBuildFolder=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int get_UsedDebugMode(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			pushValue(l,true);
			pushValue(l,self.UsedDebugMode);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_UsedDebugMode(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.Boolean v;
			checkType(l,2,out v);
			self.UsedDebugMode=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int get_AssetPKGPath(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			pushValue(l,true);
			pushValue(l,self.AssetPKGPath);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_AssetPKGPath(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.String v;
			checkType(l,2,out v);
			self.AssetPKGPath=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int get_EntryScriptName(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			pushValue(l,true);
			pushValue(l,self.EntryScriptName);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_EntryScriptName(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.String v;
			checkType(l,2,out v);
			self.EntryScriptName=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int get_RunIndex(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			pushValue(l,true);
			pushValue(l,self.RunIndex);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_RunIndex(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			System.Int32 v;
			// checkType converts the Lua value in slot 2 to Int32 before it is assigned to
			// RunIndex.
			checkType(l,2,out v);
			self.RunIndex=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int get_BindObjects(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			pushValue(l,true);
			pushValue(l,self.BindObjects);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_BindObjects(IntPtr l) {
		try {
			LuaServe self=(LuaServe)checkSelf(l);
			UnityEngine.GameObject[] v;
			// checkArray builds a GameObject array from the Lua value in slot 2, and BindObjects
			// is replaced as a whole rather than edited in place.
			checkArray(l,2,out v);
			self.BindObjects=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[UnityEngine.Scripting.Preserve]
	static public void reg(IntPtr l) {
		getTypeTable(l,"LuaServe");
		addMember(l,GC);
		addMember(l,InitFromLua);
		addMember(l,LoadAsset);
		addMember(l,LoadAssetAsync);
		addMember(l,InitFromCSharep);
		addMember(l,LoadScript);
		// The final true registers each property as an instance member, so Lua reaches it through
		// a LuaServe object rather than through the type table.
		addMember(l,"DebugBuildFolder",get_DebugBuildFolder,set_DebugBuildFolder,true);
		addMember(l,"UsedDebugMode",get_UsedDebugMode,set_UsedDebugMode,true);
		addMember(l,"AssetPKGPath",get_AssetPKGPath,set_AssetPKGPath,true);
		addMember(l,"EntryScriptName",get_EntryScriptName,set_EntryScriptName,true);
		addMember(l,"RunIndex",get_RunIndex,set_RunIndex,true);
		addMember(l,"BindObjects",get_BindObjects,set_BindObjects,true);
		// MonoBehaviour is set as the parent type, so members not found on LuaServe's table are
		// looked up through the parent's binding.
		createTypeMetatable(l,null, typeof(LuaServe),typeof(UnityEngine.MonoBehaviour));
	}
}
