// Stand-in for Unity's AndroidJavaObject, AndroidJavaClass and AndroidJavaRunnable: they find a
// stand-in Java class (a JavaObject subclass named like the Java class) and call its methods and
// fields by name; a runnable is handed to Java as it is.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public delegate void AndroidJavaRunnable();

    /// <summary>The base of the stand-in Java classes; their public members are the Java ones.</summary>
    public abstract class JavaObject
    {
    }

    public class AndroidJavaObject
    {
        internal readonly Type m_class;
        internal readonly object m_obj;

        public AndroidJavaObject(string className, params object[] args)
        {
            // Class names resolve only to JavaObject subclasses in this assembly, unlike Unity,
            // which looks the class up in the Java VM.
            m_class = FindClass(className);
            foreach (ConstructorInfo c in m_class.GetConstructors())
            {
                object[] a = Match(c.GetParameters(), args);
                if (a != null)
                {
                    m_obj = Run(() => c.Invoke(a));
                    return;
                }
            }
            throw Missing("NoSuchMethodError", "<init>", args.Length);
        }

        internal AndroidJavaObject(Type type, object obj)
        {
            m_class = type;
            m_obj = obj;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Convert<T>(Invoke(methodName, args));
        }

        public T Get<T>(string fieldName)
        {
            return Convert<T>(Field(fieldName, BindingFlags.Instance));
        }

        public T GetStatic<T>(string fieldName)
        {
            return Convert<T>(Field(fieldName, BindingFlags.Static));
        }

        internal static Type FindClass(string className)
        {
            Type t = className == null ? null : typeof(JavaObject).Assembly.GetType(className);
            if (t == null || !t.IsSubclassOf(typeof(JavaObject)))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return t;
        }

        object Invoke(string name, object[] args)
        {
            if (m_obj != null)
            {
                foreach (MethodInfo m in m_class.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.Name != name || m.DeclaringType == typeof(object))
                        continue;
                    object[] a = Match(m.GetParameters(), args);
                    if (a != null)
                        return Run(() => m.Invoke(m_obj, a));
                }
            }
            throw Missing("NoSuchMethodError", name, args.Length);
        }

        object Field(string name, BindingFlags kind)
        {
            BindingFlags flags = BindingFlags.Public | kind;
            object target = kind == BindingFlags.Static ? null : m_obj;
            FieldInfo f = m_class.GetField(name, flags);
            if (f != null && (target != null || f.IsStatic))
                return f.GetValue(target);
            PropertyInfo p = m_class.GetProperty(name, flags);
            if (p != null && (target != null || kind == BindingFlags.Static))
                return p.GetValue(target);
            throw Missing("NoSuchFieldError", name, -1);
        }

        Exception Missing(string error, string member, int argc)
        {
            string what = argc < 0 ? "no field '" + member + "'" : "no method '" + member + "' taking " + argc + " arguments";
            return new AndroidJavaException("java.lang." + error + ": " + what + " in class " + m_class.FullName);
        }

        /// <summary>The arguments converted for the parameters, or null when they do not fit.</summary>
        static object[] Match(ParameterInfo[] ps, object[] args)
        {
            if (args == null)
                args = new object[0];
            if (ps.Length != args.Length)
                return null;
            object[] a = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                AndroidJavaObject jo = args[i] as AndroidJavaObject;
                a[i] = jo != null ? jo.m_obj : args[i];
                Type t = ps[i].ParameterType;
                if (a[i] == null ? t.IsValueType : !t.IsInstanceOfType(a[i]))
                    return null;
            }
            return a;
        }

        static object Run(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown by a stub method reaches the caller with its own type,
                // unlike Unity, where an exception raised in Java arrives as an
                // AndroidJavaException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static T Convert<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return value == null ? default(T) : (T)(object)new AndroidJavaObject(value.GetType(), value);
            return value == null ? default(T) : (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }
    }
}
