/*
 * Holds per-object press, release, drag and click callbacks, plus a camera and a free param, which
 * D3EventLauncher fills and invokes after a raycast hit. Get attaches the listener to the object
 * carrying the first collider found under go, including inactive ones, because the launcher looks
 * only on the hit collider's own object.
 */
using UnityEngine;
using SLua;

[CustomLuaClass]
public class D3EventListener: MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public System.Action<GameObject> onClick;
    public System.Action<GameObject> onDown;
    public System.Action<GameObject> onUp;
    public System.Action<GameObject> onDrag;
    public Camera eventCamera;
    public System.Object param;

    public static D3EventListener Get(GameObject go)
    {
        Collider collider = go.GetComponentInChildren<Collider>(true);
        if (collider == null)
        {
            Debug.LogError("can not add D3EventListener because not find Collider");
            return null;
        }
        
        D3EventListener listener = collider.gameObject.GetComponent<D3EventListener>();
        if (listener == null)
        {
            listener = collider.gameObject.AddComponent<D3EventListener>();
        }

        return listener;
    }
}
