/*
 * Binds LuaSceneLoader's static download and scene-load entry points, four progress and finish
 * callbacks, and the allowSceneActivation flag to Lua. Every call pushes true first as a success
 * flag and then any value, so getters return 2. Callback setters take a Lua delegate and assign,
 * add or remove it depending on the op code checkDelegate returns, which lets Lua chain several
 * handlers. reg registers the callbacks as write-only static members and allowSceneActivation as a
 * read-write static member.
 */
using System;
using SLua;
[UnityEngine.Scripting.Preserve]
public class Lua_LuaSceneLoader : LuaObject {
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int Down_s(IntPtr l) {
		try {
			HttpFileInfo[] a1;
			// checkArray converts the Lua value in slot 1 into a HttpFileInfo array before Down
			// runs.
			checkArray(l,1,out a1);
			LuaSceneLoader.Down(a1);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int Load_s(IntPtr l) {
		try {
			// argc is the stack height. matchType receives it so that each candidate signature is
			// checked against the actual argument count and types from slot 1 onward.
			int argc = LuaDLL.lua_gettop(l);
			// The string-array overload is tried first. If the arguments fit both checks, this
			// branch wins, so swapping the two branches would change which Load runs.
			if(matchType(l,argc,1,typeof(System.String[]),typeof(System.String),typeof(System.Boolean))){
				System.String[] a1;
				checkArray(l,1,out a1);
				System.String a2;
				checkType(l,2,out a2);
				System.Boolean a3;
				checkType(l,3,out a3);
				LuaSceneLoader.Load(a1,a2,a3);
				pushValue(l,true);
				return 1;
			}
			else if(matchType(l,argc,1,typeof(HttpFileInfo[]),typeof(System.String),typeof(System.Boolean))){
				HttpFileInfo[] a1;
				checkArray(l,1,out a1);
				System.String a2;
				checkType(l,2,out a2);
				System.Boolean a3;
				checkType(l,3,out a3);
				LuaSceneLoader.Load(a1,a2,a3);
				pushValue(l,true);
				return 1;
			}
			// No overload matched. Instead of raising an error, the method returns false and a
			// message as two values, so Lua callers must inspect the first result.
			pushValue(l,false);
			LuaDLL.lua_pushstring(l,"No matched override function Load to call");
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int DownAndLoad_s(IntPtr l) {
		try {
			HttpFileInfo[] a1;
			checkArray(l,1,out a1);
			System.String a2;
			checkType(l,2,out a2);
			LuaSceneLoader.DownAndLoad(a1,a2);
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_onDownProgress(IntPtr l) {
		try {
			System.Action<System.Single> v;
			// op 0 replaces every existing handler, 1 adds this one and 2 removes it. Any other op
			// leaves the callback unchanged but still reports success.
			int op=checkDelegate(l,2,out v);
			if(op==0) LuaSceneLoader.onDownProgress=v;
			else if(op==1) LuaSceneLoader.onDownProgress+=v;
			else if(op==2) LuaSceneLoader.onDownProgress-=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_onDownFinish(IntPtr l) {
		try {
			System.Action<System.Int32> v;
			int op=checkDelegate(l,2,out v);
			if(op==0) LuaSceneLoader.onDownFinish=v;
			else if(op==1) LuaSceneLoader.onDownFinish+=v;
			else if(op==2) LuaSceneLoader.onDownFinish-=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_onLoadProgress(IntPtr l) {
		try {
			System.Action<System.Single> v;
			int op=checkDelegate(l,2,out v);
			if(op==0) LuaSceneLoader.onLoadProgress=v;
			else if(op==1) LuaSceneLoader.onLoadProgress+=v;
			else if(op==2) LuaSceneLoader.onLoadProgress-=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_onLoadFinish(IntPtr l) {
		try {
			System.Action<System.Int32> v;
			int op=checkDelegate(l,2,out v);
			if(op==0) LuaSceneLoader.onLoadFinish=v;
			else if(op==1) LuaSceneLoader.onLoadFinish+=v;
			else if(op==2) LuaSceneLoader.onLoadFinish-=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int get_allowSceneActivation(IntPtr l) {
		try {
			pushValue(l,true);
			// The success flag goes first, so Lua receives the flag's current value as the second
			// result.
			pushValue(l,LuaSceneLoader.allowSceneActivation);
			return 2;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
    static public int set_allowSceneActivation(IntPtr l) {
		try {
			System.Boolean v;
			// A non-boolean in slot 2 is caught and reported as a Lua error before anything is
			// stored.
			checkType(l,2,out v);
			LuaSceneLoader.allowSceneActivation=v;
			pushValue(l,true);
			return 1;
		}
		catch(Exception e) {
			return error(l,e);
		}
    }
	[UnityEngine.Scripting.Preserve]
	static public void reg(IntPtr l) {
		getTypeTable(l,"LuaSceneLoader");
		addMember(l,Down_s);
		addMember(l,Load_s);
		addMember(l,DownAndLoad_s);
		// A null getter makes these callbacks write-only from Lua. The final false registers them
		// as static members of the type table.
		addMember(l,"onDownProgress",null,set_onDownProgress,false);
		addMember(l,"onDownFinish",null,set_onDownFinish,false);
		addMember(l,"onLoadProgress",null,set_onLoadProgress,false);
		addMember(l,"onLoadFinish",null,set_onLoadFinish,false);
		addMember(l,"allowSceneActivation",get_allowSceneActivation,set_allowSceneActivation,false);
		createTypeMetatable(l,null, typeof(LuaSceneLoader),typeof(UnityEngine.MonoBehaviour));
	}
}
