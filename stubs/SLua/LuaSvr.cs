// Stand-in for SLua's LuaSvr and LuaState: one Lua 5.4 state (KeraLua) with the bound types,
// require through loaderDelegate, print through Debug.Log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KeraLua;
using UnityEngine;

namespace SLua
{
    [Flags]
    public enum LuaSvrFlag
    {
        LSF_DEBUG = 1,
    }

    public class LuaSvr
    {
        public static LuaState mainState;

        public LuaSvr()
        {
            Reset();
            mainState = new LuaState();
        }

        /// <summary>Calls reg(IntPtr) of every LuaObject subclass in the loaded assemblies.</summary>
        public void init(Action<int> progress, Action complete, LuaSvrFlag flags)
        {
            mainState.m_debug = (flags & LuaSvrFlag.LSF_DEBUG) != 0;
            Assembly own = typeof(LuaObject).Assembly;
            var regs = new List<MethodInfo>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a != own && !a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name))
                    continue;
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    MethodInfo m = t.IsSubclassOf(typeof(LuaObject)) ? t.GetMethod("reg", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(IntPtr) }, null) : null;
                    if (m != null)
                        regs.Add(m);
                }
            }
            regs.Sort((x, y) => string.CompareOrdinal(x.DeclaringType.FullName, y.DeclaringType.FullName));
            if (progress != null)
                progress(0);
            for (int i = 0; i < regs.Count; i++)
            {
                try
                {
                    regs[i].Invoke(null, new object[] { mainState.L.Handle });
                }
                catch (Exception e)
                {
                    Debug.LogError(e.InnerException ?? e);
                }
                if (progress != null)
                    progress((i + 1) * 100 / regs.Count);
            }
            if (progress != null && regs.Count == 0)
                progress(100);
            if (complete != null)
                complete();
        }

        /// <summary>Closes the main state, for Engine.Reset.</summary>
        internal static void Reset()
        {
            if (mainState != null)
                mainState.Close();
            mainState = null;
        }
    }

    public class LuaState
    {
        public delegate byte[] LoaderDelegate(string fn, ref string absoluteFn);

        public LoaderDelegate loaderDelegate;
        internal Lua L;
        internal bool m_debug;

        static readonly KeraLua.LuaFunction s_log = Log;
        static readonly KeraLua.LuaFunction s_loader = Load;

        const string Prelude = @"
local reg, log, loader, gc, tostr = ...
local S = {traceback = debug.traceback}
reg.slua = S
reg['slua.cache'] = setmetatable({}, {__mode = 'v'})
reg['System.Object'] = {__gc = gc, __tostring = tostr, __name = 'System.Object', members = {}, slua = true}
-- a bound function answers true and its results, or false and a message
local function ret(ok, ...)
    if not ok then error((...), 2) end
    return ...
end
local function wrap(f) return function(...) return ret(f(...)) end end
local function find(mt, k)
    while mt do
        local v = mt.members[k]
        if v ~= nil then return v end
        mt = reg[mt.base]
    end
end
local function index(self, k)
    local mt = getmetatable(self)
    local v = find(mt, k)
    if type(v) == 'table' then
        if not v[1] then error('property ' .. k .. ' of ' .. mt.__name .. ' is write-only', 2) end
        return ret(v[1](self))
    end
    if v == nil and type(k) == 'string' then
        local g = find(mt, 'getItem')
        if g then return g(self, k) end
    end
    return v
end
local function newindex(self, k, val)
    local mt = getmetatable(self)
    local v = find(mt, k)
    if type(v) == 'table' and v[2] then return ret(v[2](self, val)) end
    if v == nil then
        local s = find(mt, 'setItem')
        if s then return s(self, k, val) end
    end
    error('cannot set ' .. tostring(k) .. ' of ' .. mt.__name, 2)
end
local function sindex(t, k)
    local p = getmetatable(t).props[k]
    if p then
        if not p[1] then error('property ' .. k .. ' is write-only', 2) end
        return ret(p[1](t))
    end
end
local function snewindex(t, k, val)
    local p = getmetatable(t).props[k]
    if not p then return rawset(t, k, val) end
    if not p[2] then error('property ' .. k .. ' is read-only', 2) end
    return ret(p[2](t, val))
end
function S.path(name)
    local t = _G
    for part in name:gmatch('[^%.]+') do
        local n = rawget(t, part)
        if n == nil then n = {} rawset(t, part, n) end
        t = n
    end
    return t
end
local T, M, TM
function S.begin(name)
    T = S.path(name)
    M = {__index = index, __newindex = newindex, __gc = gc, __tostring = tostr, __name = name, members = {}, slua = true}
    TM = {__index = sindex, __newindex = snewindex, props = {}, typename = name}
end
function S.add(kind, name, f, g)
    if kind == 0 then M.members[name] = wrap(f)
    elseif kind == 1 then rawset(T, name, wrap(f))
    elseif kind == 2 then M.members[name] = {f, g}
    else TM.props[name] = {f, g} end
end
function S.finish(ctor, base)
    M.base = base
    reg[M.__name] = M
    if ctor then TM.__call = function(t, ...) return ret(ctor(t, ...)) end end
    setmetatable(T, TM)
end
function S.get(t, k) return t[k] end
function S.set(t, k, v) t[k] = v end
print = function(...)
    local t = table.pack(...)
    for i = 1, t.n do t[i] = tostring(t[i]) end
    log(table.concat(t, '\t', 1, t.n))
end
-- require finds scripts in package.preload, then through loaderDelegate only
local ps = package.searchers
ps[3], ps[4] = nil, nil
ps[2] = function(name)
    local f, extra = loader(name)
    if f then return f, extra end
    if extra then error(extra, 2) end
    return 'no script from loaderDelegate for ' .. name
end
";

        internal LuaState()
        {
            L = new Lua(true);
            L.Encoding = System.Text.Encoding.UTF8;
            L.LoadString(Prelude, "slua");
            L.PushCopy((int)LuaRegistry.Index);
            L.PushCFunction(s_log);
            L.PushCFunction(s_loader);
            L.PushCFunction(LuaObject.s_gc);
            L.PushCFunction(LuaObject.s_tostring);
            if (L.PCall(5, 0, 0) != LuaStatus.OK)
                throw new Exception(L.ToString(-1, false));
        }

        internal void Close()
        {
            if (L == null)
                return;
            L.Dispose();
            L = null;
            LuaObject.Clear();
        }

        internal Lua Live
        {
            get
            {
                if (L == null)
                    throw new InvalidOperationException("The Lua state is closed");
                return L;
            }
        }

        /// <summary>Runs the code; a Lua error is logged with Debug.LogError. Answers the first result.</summary>
        public object doString(string str)
        {
            int top = Live.GetTop();
            try
            {
                int handler = 0;
                if (m_debug)
                {
                    L.GetField(LuaRegistry.Index, "slua");
                    L.GetField(-1, "traceback");
                    handler = L.GetTop();
                }
                if (L.LoadString(str, str) != LuaStatus.OK || L.PCall(0, 1, handler) != LuaStatus.OK)
                {
                    Debug.LogError(L.ToString(-1, false));
                    return null;
                }
                return LuaObject.checkVar(L.Handle, -1, typeof(object));
            }
            finally
            {
                L.SetTop(top);
            }
        }

        static int Log(IntPtr l)
        {
            try
            {
                Debug.Log(Lua.FromIntPtr(l).ToString(1, false));
            }
            catch (Exception)
            {
            }
            return 0;
        }

        // The searcher's C part: the chunk and its file name, or nil and a compile error, or nil.
        static int Load(IntPtr l)
        {
            Lua L = Lua.FromIntPtr(l);
            string name = L.ToString(1, false);
            byte[] bytes = null;
            string abs = name;
            try
            {
                LuaState s = LuaSvr.mainState;
                if (s != null && s.loaderDelegate != null)
                    bytes = s.loaderDelegate(name, ref abs);
            }
            catch (Exception e)
            {
                L.PushNil();
                L.PushString(e.Message);
                return 2;
            }
            if (bytes == null)
                return 0;
            if (L.LoadBuffer(bytes, "@" + (abs ?? name)) != LuaStatus.OK)
            {
                L.PushNil();
                L.Insert(-2);
                return 2;
            }
            L.PushString(abs ?? name);
            return 2;
        }
    }

    /// <summary>
    /// SLua's LuaDLL binds the native Lua API through P/Invoke; this stub offers only these three
    /// calls, each reaching the state through KeraLua's Lua.FromIntPtr.
    /// </summary>
    public static class LuaDLL
    {
        public static int lua_gettop(IntPtr l) { return Lua.FromIntPtr(l).GetTop(); }
        public static void lua_pushstring(IntPtr l, string s) { Lua.FromIntPtr(l).PushString(s); }
        public static void lua_pop(IntPtr l, int n) { Lua.FromIntPtr(l).Pop(n); }
    }

    /// <summary>A Lua value held from C# through a registry reference.</summary>
    public abstract class LuaVar
    {
        readonly LuaState m_state;
        readonly int m_ref;

        internal LuaVar(IntPtr l, int p)
        {
            Lua L = Lua.FromIntPtr(l);
            m_state = LuaSvr.mainState;
            L.PushCopy(p);
            m_ref = L.Ref(LuaRegistry.Index);
        }

        internal void Push(Lua L)
        {
            L.RawGetInteger(LuaRegistry.Index, m_ref);
        }

        internal Lua State { get { return m_state.Live; } }

        public static bool operator ==(LuaVar a, LuaVar b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            if (a.m_state != b.m_state)
                return false;
            if (a.m_ref == b.m_ref || a.m_state.L == null)
                return a.m_ref == b.m_ref;
            Lua L = a.State;
            a.Push(L);
            b.Push(L);
            bool same = L.RawEqual(-1, -2);
            L.Pop(2);
            return same;
        }

        public static bool operator !=(LuaVar a, LuaVar b) { return !(a == b); }

        public override bool Equals(object o) { return o is LuaVar && this == (LuaVar)o; }

        public override int GetHashCode() { return 0; }
    }

    public class LuaTable : LuaVar
    {
        internal LuaTable(IntPtr l, int p) : base(l, p) { }

        public object this[string key]
        {
            get
            {
                Lua L = State;
                int top = L.GetTop();
                try
                {
                    LuaObject.CallPrelude(L.Handle, "get", 1, this, key);
                    return LuaObject.checkVar(L.Handle, -1, typeof(object));
                }
                finally
                {
                    L.SetTop(top);
                }
            }
            set
            {
                LuaObject.CallPrelude(State.Handle, "set", 0, this, key, value);
            }
        }
    }

    public class LuaFunction : LuaVar
    {
        internal LuaFunction(IntPtr l, int p) : base(l, p) { }

        /// <summary>Answers the first result; a Lua error becomes an exception with its message.</summary>
        public object call(params object[] args)
        {
            return Invoke(args ?? new object[] { null }, typeof(object));
        }

        public object call(LuaTable self, params object[] args)
        {
            return Invoke(new object[] { self }.Concat(args ?? new object[] { null }).ToArray(), typeof(object));
        }

        internal object Invoke(object[] args, Type ret)
        {
            Lua L = State;
            int top = L.GetTop();
            try
            {
                Push(L);
                foreach (object a in args)
                    LuaObject.pushValue(L.Handle, a);
                if (L.PCall(args.Length, 1, 0) != LuaStatus.OK)
                    throw new Exception(L.ToString(-1, false));
                return ret == typeof(void) ? null : LuaObject.checkVar(L.Handle, -1, ret);
            }
            finally
            {
                L.SetTop(top);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Enum)]
    public class CustomLuaClassAttribute : Attribute
    {
    }
}
