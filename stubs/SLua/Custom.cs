// Stand-in for SLua's sample class Custom (with Custom.IFoo and IFooExt), the type that the
// project's Lua_Custom and Lua_Custom_IFoo bindings bind.
using System;
using System.Collections.Generic;
using SLua;
using UnityEngine;

[CustomLuaClass]
public class Custom : MonoBehaviour
{
    public interface IFoo
    {
        int getInt();
        void setInt(int v, bool add);
    }

    class Foo : IFoo
    {
        int m_value;

        public int getInt() { return m_value; }

        /// <summary>Adds v to the value when add is true, else sets it.</summary>
        public void setInt(int v, bool add) { m_value = add ? m_value + v : v; }
    }

    readonly Dictionary<string, int> m_items = new Dictionary<string, int>();
    readonly Foo m_foo = new Foo();

    public int this[string key]
    {
        get { return m_items[key]; }
        set { m_items[key] = value; }
    }

    public string getTypeName(Type t)
    {
        return t.FullName;
    }

    public IFoo getInterface()
    {
        return m_foo;
    }

    /// <summary>Answers the object's name and how many keys the indexer holds.</summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int instanceCustom(IntPtr l)
    {
        try
        {
            Custom self = (Custom)LuaObject.checkSelf(l);
            LuaObject.pushValue(l, true);
            LuaObject.pushValue(l, self.name);
            LuaObject.pushValue(l, self.m_items.Count);
            return 3;
        }
        catch (Exception e)
        {
            return LuaObject.error(l, e);
        }
    }

    /// <summary>Answers how many arguments it was given.</summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int staticCustom(IntPtr l)
    {
        int argc = LuaDLL.lua_gettop(l);
        LuaObject.pushValue(l, true);
        LuaObject.pushValue(l, argc);
        return 2;
    }
}

public static class IFooExt
{
    public static void setInt(this Custom.IFoo foo, int v)
    {
        foo.setInt(v, false);
    }
}
