// Stand-in for Unity's Camera, Physics raycasts, colliders and renderers: a perspective camera over
// the host's screen, axis-aligned box colliders, and materials that hold a colour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float NearClip = 0.3f;

        public float fieldOfView = 60;

        float TanHalf { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }

        float Aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>Screen pixels; z is the depth along the camera's forward axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = TanHalf * v.z;
            return new Vector3((v.x / (h * Aspect) + 1) * Screen.width / 2, (v.y / h + 1) * Screen.height / 2, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = TanHalf * position.z;
            Vector3 v = new Vector3((position.x * 2 / Screen.width - 1) * h * Aspect, (position.y * 2 / Screen.height - 1) * h, position.z);
            return transform.position + transform.rotation * v;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            position.z = NearClip;
            Vector3 p = ScreenToWorldPoint(position);
            return new Ray(p, p - transform.position);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 2;

        /// <summary>The nearest enabled collider of an active object in front of the ray's origin.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Active<Collider>())
            {
                float d;
                if (c.enabled && c.gameObject.layer != IgnoreRaycastLayer && c.Hit(ray, out d) && (!found || d < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.origin + ray.direction * d };
                }
            }
            return found;
        }

        /// <summary>The components of type T on every active object of the world.</summary>
        internal static List<T> Active<T>()
        {
            var list = new List<T>();
            foreach (GameObject go in Engine.s_objects.ToArray())
                if (go.activeInHierarchy)
                    list.AddRange(go.GetComponents<T>());
            return list;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        internal virtual bool Hit(Ray ray, out float distance)
        {
            distance = 0;
            return false;
        }
    }

    /// <summary>An axis-aligned box: center and size in the object's space, scaled by its lossy scale.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 s = transform.lossyScale;
            Vector3 o = ray.origin - transform.position - Vector3.Scale(center, s);
            Vector3 h = Vector3.Scale(size, s) / 2;
            float[] from = { o.x, o.y, o.z }, dir = { ray.direction.x, ray.direction.y, ray.direction.z }, half = { Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z) };
            float near = float.MinValue, far = float.MaxValue;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (Math.Abs(from[i]) > half[i])
                        return false;
                    continue;
                }
                float t1 = (-half[i] - from[i]) / dir[i], t2 = (half[i] - from[i]) / dir[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            // A ray that starts inside the box does not hit it, as in Unity.
            return near >= 0 && near <= far;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    /// <summary>Starts with one white material; a copy of an object gets copies of its materials.</summary>
    public class Renderer : Component
    {
        Material[] m_materials = { new Material() };

        public Material material
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                    m_materials = new Material[1];
                m_materials[0] = value;
            }
        }

        public Material[] materials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = (Material[])value.Clone(); }
        }

        internal override void OnCloned()
        {
            m_materials = Array.ConvertAll(m_materials, m => m == null ? null : new Material(m));
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>Unity's built-in layers; -1 for any other name.</summary>
        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : Array.IndexOf(s_builtin, layerName);
        }
    }
}
