// Stand-in for Unity's Object and GameObject: the scene world of named objects, their components
// and active state. A destroyed object compares equal to null, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_name = string.Empty;
        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

        public override bool Equals(object o) { return this == (o as Object); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
                Engine.s_destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
                go = ((Component)target).gameObject;
            // Here a child or its component marks its whole root hierarchy to be kept. Unity
            // applies DontDestroyOnLoad only to root GameObjects and logs a warning for others.
            if (go != null)
                go.transform.root.gameObject.m_keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.s_objects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                T found = go.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = (T)Clone(original);
            Transform t = copy is GameObject ? ((GameObject)(Object)copy).transform : ((Component)(Object)copy).transform;
            t.SetParent(parent, false);
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        internal Object ShallowCopy()
        {
            Object o = (Object)MemberwiseClone();
            o.m_destroyed = false;
            return o;
        }

        static Object Clone(Object original)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            // A non-GameObject, non-Component object such as a ScriptableObject gets a memberwise
            // copy. Reference-typed fields then point at the same instances as the original,
            // whereas Unity's Instantiate copies serialized data.
            if (go == null)
                return original.ShallowCopy();

            var map = new Dictionary<Object, Object>();
            Engine.s_deferAwake++;
            GameObject copy;
            try
            {
                copy = CloneHierarchy(go, map);
                copy.name = go.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> kv in map)
                    if (kv.Value is Component)
                        Remap(kv.Value, map);
            }
            finally
            {
                Engine.s_deferAwake--;
            }
            Engine.AwakeHierarchy(copy);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.name);
            map[src] = dst;
            dst.layer = src.layer;
            dst.m_active = src.m_active;
            dst.m_components.Clear();
            foreach (Component c in src.m_components)
            {
                // MemberwiseClone copies every field, private ones included, and the copy shares
                // any list or array with the original. Unity's Instantiate copies only serialized
                // fields and gives the copy its own arrays and lists.
                Component cc = (Component)c.ShallowCopy();
                cc.m_gameObject = dst;
                cc.OnCloned();
                dst.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform.m_children.ToArray())
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        /// <summary>
        /// Only fields whose declared type derives from Object are redirected to their copies.
        /// Object references held in arrays, lists or nested values still point into the original
        /// hierarchy, whereas Unity remaps these serialized references as well.
        /// </summary>
        static void Remap(Object o, Dictionary<Object, Object> map)
        {
            for (Type t = o.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "m_gameObject" || !typeof(Object).IsAssignableFrom(f.FieldType))
                        continue;
                    Object v = f.GetValue(o) as Object;
                    Object mapped;
                    if (!ReferenceEquals(v, null) && map.TryGetValue(v, out mapped))
                        f.SetValue(o, mapped);
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        internal bool m_keepOnLoad;

        public int layer { get; set; }

        public GameObject(string name)
        {
            this.name = name;
            m_components.Add(new Transform { m_gameObject = this });
            Engine.s_objects.Add(this);
            if (Engine.s_deferAwake > 0)
                Engine.s_deferred.Add(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { return m_active && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_active == value)
                return;
            bool was = activeInHierarchy;
            if (was)
                Engine.DisableHierarchy(this);
            m_active = value;
            if (!was && activeInHierarchy)
                Engine.AwakeHierarchy(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || (typeof(IRectComponent).IsAssignableFrom(type) && !(transform is RectTransform)))
            {
                transform.ReplaceWith(new RectTransform());
                if (type == typeof(RectTransform))
                    return transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (Engine.s_deferAwake == 0 && activeInHierarchy && c is Behaviour)
                Engine.Awaken((Behaviour)c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T)
                    list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_children.ToArray())
                Collect(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object, as Unity does.</summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed)
                    continue;
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName, 1) ?? Engine.FindMethod(c.GetType(), methodName, 0);
                if (m == null)
                    continue;
                received = true;
                Engine.Invoke(c, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
            }
            if (!received)
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
        }

        public static GameObject Find(string name)
        {
            // The name is matched exactly, so "Parent/Child" only finds an object whose name is
            // literally that string. Unity's GameObject.Find treats a name containing '/' as a
            // path through the hierarchy.
            foreach (GameObject go in Engine.s_objects)
                if (go.name == name && go.activeInHierarchy)
                    return go;
            return null;
        }
    }

    /// <summary>Marks the UI components that need a RectTransform, as RequireComponent does.</summary>
    internal interface IRectComponent
    {
    }
}
