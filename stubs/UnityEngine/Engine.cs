// Host hook of the Unity stand-in: turns frames (Start, Update, coroutines, Invoke, deferred
// Destroy), and resets the world between tests. Time advances by 1/60 s a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal struct PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float due;
        }

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        internal static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        internal static int s_deferAwake;
        internal static readonly List<GameObject> s_deferred = new List<GameObject>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        /// <summary>Turns one frame.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = 1f / 60f;
            Time.time += Time.deltaTime;

            foreach (AsyncOperation op in s_operations.ToArray())
            {
                if (op.isDone)
                    s_operations.Remove(op);
                else
                    Guard(op.Tick);
            }

            var live = new List<Behaviour>();
            foreach (GameObject go in s_objects.ToArray())
                foreach (Component c in go.m_components.ToArray())
                    if (c is Behaviour)
                        live.Add((Behaviour)c);
            foreach (Behaviour b in live)
            {
                if (!b.m_started && Runs(b))
                {
                    b.m_started = true;
                    SendMessageTo(b, "Start");
                }
            }
            // Only Start and Update are sent each frame; LateUpdate and FixedUpdate, which Unity
            // also calls on running scripts, are never sent by this stub.
            foreach (Behaviour b in live)
                if (b.m_started && Runs(b))
                    SendMessageTo(b, "Update");

            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_startFrame != Time.frameCount)
                    co.Step();
                if (co.m_done)
                    s_coroutines.Remove(co);
            }

            foreach (PendingInvoke inv in s_invokes.ToArray())
            {
                if (inv.due > Time.time)
                    continue;
                s_invokes.Remove(inv);
                if (inv.target && inv.target.gameObject.activeInHierarchy)
                {
                    MethodInfo m = FindMethod(inv.target.GetType(), inv.method, 0);
                    if (m == null)
                        Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
                    else
                        Invoke(inv.target, m, null);
                }
            }

            while (s_destroyQueue.Count > 0)
            {
                Object o = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        /// <summary>Turns frames until done() is true, sleeping a little between them so real I/O
        /// can finish; false if realSeconds pass first.</summary>
        public static bool RunUntil(Func<bool> done, float realSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > realSeconds)
                    return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Destroys every object and clears the stand-ins' state, for tests.</summary>
        public static void Reset()
        {
            // An OnDestroy may make objects (a manager's Instance()): they go too.
            while (s_objects.Exists(go => go.transform.parent == null && !go.m_destroyed))
                foreach (GameObject go in s_objects.ToArray())
                    if (go.transform.parent == null)
                        DestroyNow(go);
            s_objects.Clear();
            s_destroyQueue.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_operations.Clear();
            s_deferAwake = 0;
            s_deferred.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            lock (Debug.errors)
                Debug.errors.Clear();
            SLua.LuaSvr.Reset();
            Input.Reset();
            Graphics.ResetMedia();
            AndroidDevice.Reset();
            Application.Reset();
        }

        static bool Runs(Behaviour b)
        {
            return !b.m_destroyed && b.enabled && b.m_awoken && b.gameObject.activeInHierarchy;
        }

        static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            string key = type.FullName + "." + name + "/" + argc;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && t != typeof(Behaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argc)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_methods[key] = found;
            return found;
        }

        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                object ret = m.Invoke(target, args);
                // Any message or Invoke whose method returns an IEnumerator is started as a
                // coroutine here, whereas Unity allows that only for some messages, such as Start,
                // and reports an error for others, such as Update.
                if (ret is IEnumerator && target is MonoBehaviour)
                    ((MonoBehaviour)target).StartCoroutine((IEnumerator)ret);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void SendMessageTo(Behaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message, 0);
            if (m != null)
                Invoke(b, m, null);
        }

        internal static void Awaken(Behaviour b)
        {
            if (b.m_destroyed)
                return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                SendMessageTo(b, "Awake");
            }
            if (b.enabled && !b.m_destroyed && b.gameObject.activeInHierarchy)
                SendMessageTo(b, "OnEnable");
        }

        /// <summary>Awake and OnEnable for the active part of a hierarchy that has become active.</summary>
        internal static void AwakeHierarchy(GameObject go)
        {
            if (s_deferAwake > 0 || !go.activeInHierarchy)
                return;
            foreach (Component c in go.m_components.ToArray())
                if (c is Behaviour && go.activeInHierarchy)
                    Awaken((Behaviour)c);
            foreach (Transform child in go.transform.m_children.ToArray())
                AwakeHierarchy(child.gameObject);
        }

        /// <summary>OnDisable for the active part of a hierarchy that is about to become inactive.</summary>
        internal static void DisableHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Transform child in go.transform.m_children.ToArray())
                DisableHierarchy(child.gameObject);
            foreach (Component c in go.m_components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.m_awoken && b.enabled && !b.m_destroyed)
                    SendMessageTo(b, "OnDisable");
            }
            s_coroutines.RemoveAll(co => co.m_owner.gameObject == go);
        }

        /// <summary>Runs Awake for the objects made while awakening was held back, as a scene load
        /// does once all its objects exist.</summary>
        internal static void AwakeDeferred()
        {
            GameObject[] made = s_deferred.ToArray();
            s_deferred.Clear();
            foreach (GameObject go in made)
                foreach (Component c in go.m_components.ToArray())
                    if (c is Behaviour && !((Behaviour)c).m_awoken && go.activeInHierarchy)
                        Awaken((Behaviour)c);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_destroyed)
                return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                DisableHierarchy(go);
                DestroyHierarchy(go);
                if (go.transform.m_parent != null)
                    go.transform.m_parent.m_children.Remove(go.transform);
                return;
            }
            Behaviour b = o as Behaviour;
            if (b != null)
            {
                if (b.m_awoken && b.enabled && b.gameObject.activeInHierarchy)
                    SendMessageTo(b, "OnDisable");
                if (b.m_awoken)
                    SendMessageTo(b, "OnDestroy");
            }
            if (o is Component)
                ((Component)o).gameObject.m_components.Remove((Component)o);
            o.m_destroyed = true;
        }

        static void DestroyHierarchy(GameObject go)
        {
            foreach (Transform child in go.transform.m_children.ToArray())
                DestroyHierarchy(child.gameObject);
            foreach (Component c in go.m_components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.m_awoken && !b.m_destroyed)
                    SendMessageTo(b, "OnDestroy");
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
            s_objects.Remove(go);
            s_coroutines.RemoveAll(co => co.m_owner.gameObject == go);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>An operation that a coroutine can wait for; it advances in Tick each frame, and is
    /// done on the next frame unless a subclass says otherwise.</summary>
    public class AsyncOperation : YieldInstruction
    {
        protected bool m_isDone;
        protected float m_progress;

        public bool isDone { get { return m_isDone; } }

        public float progress { get { return m_progress; } }

        /// <summary>
        /// In this base class the value is only stored and holds nothing back, unlike Unity, where
        /// false keeps a scene load from finishing, with its progress stopping at 0.9.
        /// </summary>
        public virtual bool allowSceneActivation { get; set; }

        protected AsyncOperation()
        {
            Engine.s_operations.Add(this);
        }

        internal virtual void Tick()
        {
            m_progress = 1f;
            m_isDone = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly int m_startFrame;
        internal bool m_done;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_waitFor;
        float m_resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_startFrame = Time.frameCount;
            m_stack.Push(routine);
        }

        internal void Step()
        {
            if (!m_owner || !m_owner.gameObject.activeInHierarchy)
            {
                m_done = true;
                return;
            }
            if (m_waitFor is WaitForSeconds && Time.time < m_resumeAt)
                return;
            if (m_waitFor is AsyncOperation && !((AsyncOperation)m_waitFor).isDone)
                return;
            if (m_waitFor is Coroutine && !((Coroutine)m_waitFor).m_done)
                return;
            m_waitFor = null;
            while (m_stack.Count > 0)
            {
                IEnumerator e = m_stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    m_done = true;
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator)
                {
                    m_stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is WaitForSeconds)
                    m_resumeAt = Time.time + ((WaitForSeconds)y).m_seconds;
                m_waitFor = y;
                return;
            }
            m_done = true;
        }
    }
}
