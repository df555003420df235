// Stand-in for SLua's LuaObject: the helpers the generated bindings use to read arguments, push
// results and build the type tables, over KeraLua (Lua 5.4).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using KeraLua;
using UnityEngine;

namespace SLua
{
    public delegate int LuaCSFunction(IntPtr l);

    public class LuaObject
    {
        sealed class RefKey : IEqualityComparer<(object, string)>
        {
            public bool Equals((object, string) a, (object, string) b) { return ReferenceEquals(a.Item1, b.Item1) && a.Item2 == b.Item2; }
            public int GetHashCode((object, string) k) { return RuntimeHelpers.GetHashCode(k.Item1) ^ k.Item2.GetHashCode(); }
        }

        // Objects living in Lua as userdata: handle -> (object, metatable name), and back.
        static readonly Dictionary<int, (object, string)> s_objs = new Dictionary<int, (object, string)>();
        static readonly Dictionary<(object, string), int> s_ids = new Dictionary<(object, string), int>(new RefKey());
        static int s_next;
        // Functions given to native code, kept referenced while the state lives.
        static readonly Dictionary<LuaCSFunction, KeraLua.LuaFunction> s_keep = new Dictionary<LuaCSFunction, KeraLua.LuaFunction>();
        static readonly Dictionary<(IntPtr, Type), Delegate> s_delegates = new Dictionary<(IntPtr, Type), Delegate>();
        // Registered types: the type table's name for each type, and back.
        static readonly Dictionary<Type, string> s_names = new Dictionary<Type, string>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static string s_building;

        internal static readonly KeraLua.LuaFunction s_gc = Collect;
        internal static readonly KeraLua.LuaFunction s_tostring = ToText;

        internal static void Clear()
        {
            s_objs.Clear();
            s_ids.Clear();
            s_keep.Clear();
            s_delegates.Clear();
            s_names.Clear();
            s_types.Clear();
        }

        static int Collect(IntPtr l)
        {
            try
            {
                int id = Marshal.ReadInt32(Lua.FromIntPtr(l).ToUserData(1));
                (object, string) key;
                int cur;
                if (s_objs.Remove(id, out key) && s_ids.TryGetValue(key, out cur) && cur == id)
                    s_ids.Remove(key);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        static int ToText(IntPtr l)
        {
            string s;
            try
            {
                s = ToObject(Lua.FromIntPtr(l), 1).ToString();
            }
            catch (Exception e)
            {
                s = e.Message;
            }
            Lua.FromIntPtr(l).PushString(s);
            return 1;
        }

        public static int error(IntPtr l, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            pushValue(l, false);
            Lua.FromIntPtr(l).PushString(e.Message);
            return 2;
        }

        // Calls a function of the prelude (LuaState) under pcall; a Lua error becomes an exception.
        internal static void CallPrelude(IntPtr l, string fn, int nret, params object[] args)
        {
            Lua L = Lua.FromIntPtr(l);
            L.GetField(LuaRegistry.Index, "slua");
            L.GetField(-1, fn);
            L.Remove(-2);
            foreach (object a in args)
                pushValue(l, a);
            if (L.PCall(args.Length, nret, 0) != LuaStatus.OK)
            {
                string msg = L.ToString(-1, false);
                L.Pop(1);
                throw new Exception(msg);
            }
        }

        public static void getTypeTable(IntPtr l, string t)
        {
            s_building = t;
            CallPrelude(l, "begin", 0, t);
        }

        public static void createTypeMetatable(IntPtr l, LuaCSFunction con, Type self, Type parent = null)
        {
            s_names[self] = s_building;
            s_types[s_building] = self;
            string baseName = null;
            if (parent != null && !s_names.TryGetValue(parent, out baseName))
                baseName = parent.FullName.Replace('+', '.');
            CallPrelude(l, "finish", 0, con, baseName);
        }

        /// <summary>Leaves the enum table on the stack.</summary>
        public static void getEnumTable(IntPtr l, string t)
        {
            CallPrelude(l, "path", 1, t);
        }

        public static void addMember(IntPtr l, int v, string name)
        {
            Lua L = Lua.FromIntPtr(l);
            L.PushInteger(v);
            L.SetField(-2, name);
        }

        /// <summary>A method named X_s is the static X; others are instance methods.</summary>
        public static void addMember(IntPtr l, LuaCSFunction func)
        {
            string name = func.Method.Name;
            bool isStatic = name.EndsWith("_s");
            CallPrelude(l, "add", 0, isStatic ? 1 : 0, isStatic ? name.Substring(0, name.Length - 2) : name, func);
        }

        public static void addMember(IntPtr l, LuaCSFunction func, bool instance)
        {
            CallPrelude(l, "add", 0, instance ? 0 : 1, func.Method.Name, func);
        }

        public static void addMember(IntPtr l, string name, LuaCSFunction get, LuaCSFunction set, bool instance)
        {
            CallPrelude(l, "add", 0, instance ? 2 : 3, name, get, set);
        }

        public static object checkSelf(IntPtr l)
        {
            Lua L = Lua.FromIntPtr(l);
            object o = ToObject(L, 1);
            if (o == null)
                throw new Exception("expect self at argument 1, got " + L.TypeName(L.Type(1)));
            return o;
        }

        public static void checkType<T>(IntPtr l, int p, out T v)
        {
            v = (T)checkVar(l, p, typeof(T));
        }

        public static void checkArray<T>(IntPtr l, int p, out T[] v)
        {
            v = (T[])checkVar(l, p, typeof(T[]));
        }

        /// <summary>A function assigns (0); {"+=", f} adds (1) and {"-=", f} removes (2) the same delegate.</summary>
        public static int checkDelegate<T>(IntPtr l, int p, out T v) where T : class
        {
            Lua L = Lua.FromIntPtr(l);
            p = L.AbsIndex(p);
            if (L.Type(p) != LuaType.Table)
            {
                v = (T)checkVar(l, p, typeof(T));
                return 0;
            }
            L.RawGetInteger(p, 1);
            string op = L.ToString(-1, false);
            L.RawGetInteger(p, 2);
            v = (T)checkVar(l, L.GetTop(), typeof(T));
            L.Pop(2);
            if (op == "+=")
                return 1;
            if (op == "-=")
                return 2;
            throw new Exception("expect \"+=\" or \"-=\" at argument " + p + ", got " + op);
        }

        public static bool matchType(IntPtr l, int total, int from, params Type[] t)
        {
            if (total - from + 1 != t.Length)
                return false;
            Lua L = Lua.FromIntPtr(l);
            int top = L.GetTop();
            try
            {
                for (int i = 0; i < t.Length; i++)
                    checkVar(l, from + i, t[i]);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                L.SetTop(top);
            }
        }

        /// <summary>Reads the Lua value at p as a value of type t, or throws with the reason.</summary>
        internal static object checkVar(IntPtr l, int p, Type t)
        {
            Lua L = Lua.FromIntPtr(l);
            p = L.AbsIndex(p);
            LuaType lt = L.Type(p);
            string got = L.TypeName(lt);
            switch (lt)
            {
                case LuaType.None:
                case LuaType.Nil:
                    if (!t.IsValueType)
                        return null;
                    break;
                case LuaType.Boolean:
                    if (t == typeof(bool) || t == typeof(object))
                        return L.ToBoolean(p);
                    break;
                case LuaType.Number:
                    if (t == typeof(object))
                        return L.ToNumber(p);
                    if (t.IsEnum)
                        return Enum.ToObject(t, L.ToInteger(p));
                    if (t.IsPrimitive && t != typeof(bool) && t != typeof(char))
                        return Convert.ChangeType(L.IsInteger(p) ? (object)L.ToInteger(p) : L.ToNumber(p), t);
                    break;
                case LuaType.String:
                    if (t == typeof(string) || t == typeof(object))
                        return L.ToString(p, false);
                    if (t == typeof(byte[]))
                        return L.ToBuffer(p, false);
                    if (t == typeof(Type))
                        return FindType(L.ToString(p, false));
                    break;
                case LuaType.Function:
                    if (t == typeof(LuaFunction) || t == typeof(object))
                        return new LuaFunction(l, p);
                    if (typeof(Delegate).IsAssignableFrom(t) && t != typeof(Delegate))
                        return MakeDelegate(L, p, t);
                    break;
                case LuaType.Table:
                    if (t == typeof(LuaTable) || t == typeof(object))
                        return new LuaTable(l, p);
                    if (t == typeof(Type))
                    {
                        if (L.GetMetaField(p, "typename") == LuaType.String)
                            return FindType(L.ToString(-1, false));
                        break;
                    }
                    if (t.IsArray)
                    {
                        Type e = t.GetElementType();
                        Array a = Array.CreateInstance(e, (int)L.RawLen(p));
                        for (int i = 0; i < a.Length; i++)
                        {
                            L.RawGetInteger(p, i + 1);
                            a.SetValue(checkVar(l, L.GetTop(), e), i);
                            L.Pop(1);
                        }
                        return a;
                    }
                    // A plain class or struct (HttpFileInfo, Vector3) from a table of its public fields.
                    if (!t.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                        && (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null))
                    {
                        object o = Activator.CreateInstance(t);
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                        {
                            L.PushString(f.Name);
                            if (L.RawGet(p) != LuaType.Nil)
                                f.SetValue(o, checkVar(l, L.GetTop(), f.FieldType));
                            L.Pop(1);
                        }
                        return o;
                    }
                    break;
                case LuaType.UserData:
                    object obj = ToObject(L, p);
                    if (obj != null && t.IsInstanceOfType(obj))
                        return obj;
                    if (obj != null)
                        got = obj.GetType().Name;
                    break;
            }
            if (t == typeof(object))
                return null;
            throw new Exception(string.Format("expect {0} at argument {1}, got {2}", t.Name, p, got));
        }

        static object ToObject(Lua L, int p)
        {
            if (L.Type(p) != LuaType.UserData || L.GetMetaField(p, "slua") == LuaType.Nil)
                return null;
            L.Pop(1);
            (object, string) entry;
            s_objs.TryGetValue(Marshal.ReadInt32(L.ToUserData(p)), out entry);
            return entry.Item1;
        }

        static Type FindType(string name)
        {
            Type t;
            if (s_types.TryGetValue(name, out t))
                return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = a.GetType(name)) != null)
                    return t;
            throw new Exception("unknown type " + name);
        }

        // One delegate per Lua function and delegate type, so that "-=" removes what "+=" added.
        static Delegate MakeDelegate(Lua L, int p, Type t)
        {
            var key = (L.ToPointer(p), t);
            Delegate d;
            if (s_delegates.TryGetValue(key, out d))
                return d;
            MethodInfo invoke = t.GetMethod("Invoke");
            ParameterExpression[] ps = invoke.GetParameters().Select(x => Expression.Parameter(x.ParameterType)).ToArray();
            Expression call = Expression.Call(Expression.Constant(new LuaFunction(L.Handle, p)),
                typeof(LuaFunction).GetMethod("Invoke", BindingFlags.Instance | BindingFlags.NonPublic),
                Expression.NewArrayInit(typeof(object), ps.Select(x => Expression.Convert(x, typeof(object)))),
                Expression.Constant(invoke.ReturnType));
            Expression body = invoke.ReturnType == typeof(void) ? call : Expression.Convert(call, invoke.ReturnType);
            return s_delegates[key] = Expression.Lambda(t, body, ps).Compile();
        }

        public static void pushValue(IntPtr l, object o)
        {
            Lua L = Lua.FromIntPtr(l);
            if (o == null || (o is UnityEngine.Object && (UnityEngine.Object)o == null))
            {
                L.PushNil();
                return;
            }
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Boolean:
                    L.PushBoolean((bool)o);
                    return;
                case TypeCode.String:
                    L.PushString((string)o);
                    return;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    L.PushNumber(Convert.ToDouble(o));
                    return;
                case TypeCode.Object:
                case TypeCode.DBNull:
                case TypeCode.DateTime:
                    break;
                default:
                    L.PushInteger(Convert.ToInt64(o));
                    return;
            }
            if (o is byte[])
                L.PushBuffer((byte[])o);
            else if (o is LuaVar)
                ((LuaVar)o).Push(L);
            else if (o is LuaCSFunction)
            {
                KeraLua.LuaFunction f;
                if (!s_keep.TryGetValue((LuaCSFunction)o, out f))
                    s_keep[(LuaCSFunction)o] = f = new KeraLua.LuaFunction((LuaCSFunction)o);
                L.PushCFunction(f);
            }
            else if (o is Vector2)
                PushVector(L, (Vector2)o, false);
            else if (o is Vector3)
                PushVector(L, (Vector3)o, true);
            else if (o is Array)
            {
                Array a = (Array)o;
                L.CreateTable(a.Length, 0);
                for (int i = 0; i < a.Length; i++)
                {
                    pushValue(l, a.GetValue(i));
                    L.RawSetInteger(-2, i + 1);
                }
            }
            else
            {
                string mt = "System.Object";
                for (Type t = o.GetType(); t != null; t = t.BaseType)
                    if (s_names.TryGetValue(t, out mt))
                        break;
                PushObject(L, o, mt ?? "System.Object");
            }
        }

        static void PushVector(Lua L, Vector3 v, bool z)
        {
            L.CreateTable(0, 3);
            L.PushNumber(v.x);
            L.SetField(-2, "x");
            L.PushNumber(v.y);
            L.SetField(-2, "y");
            if (!z)
                return;
            L.PushNumber(v.z);
            L.SetField(-2, "z");
        }

        /// <summary>Pushes o with the metatable of the interface t rather than its class's.</summary>
        public static void pushInterface(IntPtr l, object o, Type t)
        {
            string mt;
            if (o == null || !s_names.TryGetValue(t, out mt))
                pushValue(l, o);
            else
                PushObject(Lua.FromIntPtr(l), o, mt);
        }

        // The same object is the same userdata while Lua holds it (slua.cache has weak values).
        static void PushObject(Lua L, object o, string mt)
        {
            int id;
            L.GetField(LuaRegistry.Index, "slua.cache");
            if (s_ids.TryGetValue((o, mt), out id))
            {
                if (L.RawGetInteger(-1, id) == LuaType.UserData)
                {
                    L.Remove(-2);
                    return;
                }
                L.Pop(1);
            }
            id = ++s_next;
            s_objs[id] = (o, mt);
            s_ids[(o, mt)] = id;
            Marshal.WriteInt32(L.NewUserData(sizeof(int)), id);
            L.GetMetaTable(mt);
            L.SetMetaTable(-2);
            L.PushCopy(-1);
            L.RawSetInteger(-3, id);
            L.Remove(-2);
        }
    }
}
