/*
 * Binds the Custom.IFoo interface to Lua, so values pushed as Custom.IFoo, as
 * Lua_Custom.getInterface does, get getInt and a setInt that picks its C# target by argument
 * count.
 */
using System;
using SLua;

[UnityEngine.Scripting.Preserve]
public class Lua_Custom_IFoo : LuaObject {

	public Lua_Custom_IFoo() {
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int getInt(IntPtr l) {
		try {
			Custom.IFoo self = (Custom.IFoo)checkSelf(l);
			int ret = self.getInt();
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
		} catch (Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int setInt(IntPtr l) {
		try {
			// lua_gettop counts self too. So foo:setInt(5, true) gives 3 and calls
			// IFoo.setInt(val, add), while foo:setInt(5) gives 2 and calls the IFooExt.setInt
			// helper.
			int argc = LuaDLL.lua_gettop(l);

			if (argc == 3) {
				Custom.IFoo self = (Custom.IFoo)checkSelf(l);
				int val;
				checkType(l, 2, out val);
				bool add;
				checkType(l, 3, out add);
				self.setInt(val, add);
				pushValue(l, true);
				return 1;
			}
			else if (argc == 2) {
				Custom.IFoo self = (Custom.IFoo)checkSelf(l);
				int val;
				checkType(l, 2, out val);
				IFooExt.setInt(self, val);
				pushValue(l, true);
				return 1;
			}
			// Any other argument count is reported as false plus a message rather than by
			// throwing.
			pushValue(l, false);
			LuaDLL.lua_pushstring(l, "No matched override function setInt to call");
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[UnityEngine.Scripting.Preserve]
	public static void reg(IntPtr l) {
		getTypeTable(l, "Custom.IFoo");
		addMember(l, getInt);
		addMember(l, setInt);
		createTypeMetatable(l, null, typeof(Custom.IFoo));
	}
}
