/*
 * Registers Unity's RenderMode enum for Lua through SLua, adding each of its three values by name
 * and integer value to an enum table.
 */
using UnityEngine;
using System;
using SLua;
[UnityEngine.Scripting.Preserve]
public class Lua_UnityEngine_RenderMode : LuaObject {
	public Lua_UnityEngine_RenderMode() {
	}
	static public void reg(IntPtr l) {
		getEnumTable(l,"UnityEngine.RenderMode");
		addMember(l,(int)RenderMode.ScreenSpaceOverlay,"ScreenSpaceOverlay");
		addMember(l,(int)RenderMode.ScreenSpaceCamera,"ScreenSpaceCamera");
		addMember(l,(int)RenderMode.WorldSpace,"WorldSpace");
		// Pops the table getEnumTable left on the Lua stack, restoring the stack.
		LuaDLL.lua_pop(l, 1);
	}
}
