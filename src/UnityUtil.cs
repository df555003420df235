using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using File = System.IO.File;
using SLua;

[CustomLuaClass]
public class UnityUtil
{
    public static UnityEngine.Object LoadRes(string path)
    {
        UnityEngine.Object obj = Resources.Load(path);
        return obj;
    }
    public static GameObject InstRes(string prefabPath)
    {
        UnityEngine.Object res = Resources.Load(prefabPath);
        if (res == null)return null;
        GameObject prefabInst = UnityEngine.Object.Instantiate(res) as GameObject;
        return prefabInst;
    }

    public static bool IsEditorMode()
    {
#if UNITY_EDITOR
        return true;
#else
        return false;
#endif
    }

    public static UnityEngine.Object LoadEditorRes(string path,Type t)
    {
#if UNITY_EDITOR
        var obj = UnityEditor.AssetDatabase.LoadAssetAtPath(path, t);
        return obj;
#else
        return null;
#endif
    }

    /// <summary>
    /// copy gameobject
    /// copy gameobject同级目录会多出一个gameObject副本
    /// </summary>
    public static GameObject Copy(GameObject go)
    {
        if (go == null)
            return null;
        GameObject copyGo = UnityEngine.Object.Instantiate(go, go.transform.position, go.transform.rotation, go.transform.parent);
        copyGo.transform.localScale = go.transform.localScale;
        return copyGo;
    }

    /// <summary>
    /// 通过路径找到子节点
    /// </summary>
    public static GameObject Find(string path, GameObject parent)
    {
        if (parent == null)
        {
            int index = path.IndexOf('/');
            if (index < 0)
                return GameObject.Find(path);

            string findRootName = path.Substring(0, index);
            GameObject root = null;
            root = GameObject.Find(findRootName);
            if (root == null)
                return null;
            string relativePath = path.Substring(index + 1);
            Transform find = root.transform.Find(relativePath);
            if (find == null)
                return null;
            return find.gameObject;
        }
        else
        {
            Transform find = parent.transform.Find(path);
            return find != null ? find.gameObject : null;
        }
    }
    public static Component FindCom(string path, GameObject parent, Type t)
    {
        if (t == null)
            return null;
        GameObject go = Find(path,parent);
        if (go == null)
            return null;
        return go.GetComponent(t);
    }
    /// <summary>
    /// 设置child的父为parent
    /// </summary>
    public static void AddChild(GameObject child, GameObject parent)
    {
        if (parent == null||child == null)
            return;
        Transform tf = child.transform;
        tf.SetParent(parent.transform);
        tf.localPosition = Vector3.zero;
        tf.localRotation = Quaternion.identity;
        tf.localScale = Vector3.one;
        child.layer = parent.gameObject.layer;
    }
    /// <summary>
    /// 加载场景
    /// </summary>
    /// <param name="sceneName">场景名</param>
    public static void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }


    /// <summary>
    /// 是否触屏
    /// </summary>
    public static bool IsTouchScreen()
    {
        return Input.touchCount > 0;
    }
    /// <summary>
    /// 获取第一根手指的位置信息
    /// </summary>
    public static Vector3 GetFirstTouchPos()
    {
        if (Input.touchCount > 0)
        {
            return Input.touches[0].position;
        }
        return Vector3.zero;
    }
    /// <summary>
    /// 获取最后一根手指的位置信息
    /// </summary>
    public static Vector3 GetLastTouchPos()
    {
        if (Input.touchCount > 0)
        {
            return Input.touches[Input.touchCount - 1].position;
        }
        return Vector3.zero;
    }

    public static bool GetAllTouchPos(out Vector3[] posArr)
    {
        if (Input.touchCount > 0)
        {
            posArr = new Vector3[Input.touchCount];
            for (int i = 0; i < Input.touchCount; i++)
            {
                posArr[i] = Input.touches[i].position;
            }

            return true;
        }

        posArr = null;
        return false;
    }

    /// <summary>
    /// 设置GameObject和其所有子节点的Layer
    /// </summary>
    /// <param name="go">遍历的节点</param>
    /// <param name="layer">layer的索引值 0-31</param>
    public static void SetLayer(UnityEngine.GameObject go, int layer)
    {
        if (go == null)
            return;
        Transform[] trans = go.GetComponentsInChildren<Transform>();
        foreach (Transform t in trans)
            t.gameObject.layer = layer;
    }

    public static void SetLayer(UnityEngine.GameObject go, string layer)
    {
        if (go == null)
            return;
        Transform[] trans = go.GetComponentsInChildren<Transform>();
        foreach (Transform t in trans)
            t.gameObject.layer = LayerMask.NameToLayer(layer);
    }
    /// <summary>
    /// 设置RectTransform的大小
    /// </summary>
    public static void SetRectTransformSize(RectTransform trans,Vector2 newSize)
    {
        if (trans == null)
            return;
        Vector2 originSize = trans.rect.size;    //  获取原始rect大小（宽度和高度）
        Vector2 deltaSize = newSize - originSize;    //  获取宽高变化值
        // RectTransform 的锚点（anchoredPosition）本质上是其轴心点（pivot）的偏移量。
        // 因此，对offsetXXX进行基于pivot的偏移即可实现rect的宽高同步蓝ahenoredPosition的位置
        // 但anchoredPosition还受到RectTransform的anchorMin、anchorMax（锚点区域）的影响，
        // 当anchorMin与anchorMax不重合时，也会导致rect宽高的变化相对于anchoredPosition进行偏移。
        // 所以不能单纯通过修改发射anchoredPosition来实现rect的大小新值。
        // 需要参考原始rect宽高进行偏移修正。
        trans.offsetMin = trans.offsetMin - new Vector2 (deltaSize.x * trans.pivot.x,deltaSize.y * trans.pivot.y);
        trans.offsetMax = trans.offsetMax + new Vector2 ((deltaSize.x) * (1 - trans.pivot.x),(deltaSize.y) * (1 - trans.pivot.y));
    }

    public static Vector2 GetRectTransformSize(RectTransform trans)
    {
        if (trans == null)
            return Vector2.zero;
        return trans.rect.size;
    }
    
    /// <summary>
    /// 获取StreamAssets 路径
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static string GetStreamAssetPath(string fileName)
    {
        string path = UnityEngine.Application.streamingAssetsPath;
        if (string.IsNullOrEmpty(fileName) || fileName[0] != '/')
            fileName = "/" + fileName;
        path += fileName;
        return path;
    }

    /// <summary>
    /// 获取下载路径
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static string GetDownloadPath(string fileName)
    {
        string path = string.Empty;
        path = UnityEngine.Application.persistentDataPath;
        if (string.IsNullOrEmpty(fileName) ||fileName[0] != '/')
            fileName = "/" + fileName;
        path += fileName;
        return path;
    }

    /// <summary>
    /// 获取平台名
    /// </summary>
    /// <returns></returns>
    public static string GetPlatformlaName()
    {
        return "android";
    }

    /// <summary>
    /// 写入字符串PlayPrefs
    /// </summary>
    public static void PPWriteString(string key,string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// 写入int PlayPrefs
    /// </summary>
    public static void PPWriteInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    /// <summary>
    /// 写入float PlayPrefs
    /// </summary>
    public static void PPWriteFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    /// <summary>
    /// 写入bool PlayPrefs
    /// </summary>
    public static void PPWriteBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, Convert.ToInt32(value));
    }

    /// <summary>
    /// 读取字符串PlayPrefs
    /// </summary>
    public static string PPReadString(string key, string def)
    {
        return PlayerPrefs.GetString(key, def);
    }

    /// <summary>
    /// 读取int PlayPrefs
    /// </summary>
    public static int PPReadInt(string key, int def = 0)
    {
        return PlayerPrefs.GetInt(key, def);
    }

    /// <summary>
    /// 读取float PlayPrefs
    /// </summary>
    public static float PPReadFloat(string key, float def)
    {
        return PlayerPrefs.GetFloat(key, def);
    }

    /// <summary>
    /// 读取 bool PlayPrefs
    /// </summary>
    public static bool PPReadBool(string key, bool def)
    {
        return Convert.ToBoolean(PlayerPrefs.GetInt(key, def ? 1 : 0));
    }
    /// <summary>
    /// 将Texture转成png,jpg
    /// </summary>
    /// <param name="t"></param>
    /// <param name="expName"></param>
    /// <returns></returns>
    public static byte[] ReadTextureBytes(Texture t, string expName)
    {
        Texture2D src_text = t as Texture2D;
        if (src_text == null)
            return null;
        if (string.IsNullOrEmpty(expName))
        {
            expName = ".png";
        }
        if (expName == ".png")
        {
            return src_text.EncodeToPNG();
        }
        else if (expName == ".jpg")
        {
            return src_text.EncodeToJPG();
        }
        else if (expName == ".tga")
        {
            return src_text.EncodeToTGA();
        }
        else if (expName == ".exr")
        {
            return src_text.EncodeToEXR();
        }
        return null;
    }

    /// <summary>
    /// 屏幕坐标转化成ui坐标
    /// </summary>
    public static Vector3 ScreenToAnchoredPos(Camera camera,RectTransform rectTrans,Vector3 screenPos)
    {
        if (camera == null || rectTrans == null)
        {
            Debug.LogError("can not convert position, camera or transform is null");
            return Vector3.zero;
        } 
        RectTransform parentRectTrans = rectTrans.parent as RectTransform;
        Vector2 localPos = Vector2.zero;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTrans,screenPos,camera,out localPos))
        {
            Vector2 parentSize = parentRectTrans.rect.size;
            var parentOffset = new Vector2(parentSize.x * (0.5f - rectTrans.anchorMin.x),parentSize.y * (0.5f - rectTrans.anchorMin.y));
            localPos += parentOffset;
        }
        return localPos;
    }

    public static Vector3 ScreenToWorldPos(Camera camera,Transform transform,Vector3 screenPos)
    {
        if (camera == null || transform == null)
        {
            Debug.LogError("can not convert position, camera or transform is null");
            return Vector3.zero;
        }
        screenPos.z = camera.WorldToScreenPoint(transform.position).z;
        var pos = camera.ScreenToWorldPoint(screenPos);
        return pos;
        
    }

    public static Vector3 ScreenToLocalPos(Camera camera,Transform transform,Vector3 screenPos)
    {
        if (camera == null || transform == null)
        {
            Debug.LogError("can not convert position, camera or transform is null");
            return Vector3.zero;
        }
        screenPos.z = camera.WorldToScreenPoint(transform.position).z;
        var pos = camera.ScreenToWorldPoint(screenPos);
        if (transform.parent != null)
        {
            pos = transform.parent.InverseTransformPoint(pos);
        }
        return pos;
    }

    public static Vector3 ViewportToWorldPos(Camera camera,Transform transform,Vector3 viewPos)
    {
        if (camera == null || transform == null)
        {
            Debug.LogError("can not convert position, camera or transform is null");
            return Vector3.zero;
        }
        Vector3 screenPos = camera.ViewportToScreenPoint(viewPos);
        screenPos.z = camera.WorldToScreenPoint(transform.position).z;
        var pos = camera.ScreenToWorldPoint(screenPos);
        return pos;
    }

    /// <summary>
    /// 把src_tex 合并到to_tex x y 指定的位置
    /// createNew: 是否创建新的Texture
    /// </summary>
    /// <param name="src_tex"></param>
    /// <param name="to_tex"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="createNew"></param>
    /// <returns></returns>
    public static Texture2D MergeTexture(Texture2D src_tex,Texture2D to_tex,int x,int y,bool createNew)
    {
        if (src_tex.width > to_tex.width- x || src_tex.height > to_tex.height -y)
        {
            Debug.LogError("merge texture failed, args out of range");
            return to_tex;
        }
        Texture2D tempTex = null;
        if (createNew)
        {
            tempTex = new Texture2D(to_tex.width,to_tex.height);
            tempTex.SetPixels32(to_tex.GetPixels32());
        }
        else
        {
            tempTex = to_tex;
        }
        tempTex.SetPixels(x,y,src_tex.width,src_tex.height,src_tex.GetPixels());
        tempTex.Apply();
        return tempTex;
    }

    /// <summary>
    /// 获取剪贴板内容
    /// </summary>
    /// <returns></returns>
    public static string GetCopyBuffer(int maxLength)
    {
        if (string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
        {
            return string.Empty;
        }
        else
        {
            if (maxLength > 0)
            {
                if (GUIUtility.systemCopyBuffer.Length >= maxLength)
                {
                    return GUIUtility.systemCopyBuffer.Substring(0,maxLength);
                }
                return GUIUtility.systemCopyBuffer.Substring(0);
            }
            else
            {
                return GUIUtility.systemCopyBuffer;
            }
        }
    }
    /// <summary>
    /// 复制到剪贴板
    /// </summary>
    /// <param name="str"></param>
    public static void SetCopyBuffer(string str)
    {
        GUIUtility.systemCopyBuffer = str;
    }

    /// <summary>
    /// 获取网络状态
    /// </summary>
    /// <returns></returns>
    public static int GetNetworkState()
    {
        if (UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            return 1;
        }
        else if (UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            return 2;
        }
        return 0;
    }

    public static float GetTextWidth(Text tex)
    {
        if (tex == null)
            return 0;
        var code = tex.text;
        tex.font.RequestCharactersInTexture(code,tex.fontSize,tex.fontStyle);
        CharacterInfo cha;
        float width = 0;
        foreach (var c in code)
        {
            tex.font.GetCharacterInfo(c, out cha, tex.fontSize);
            width += cha.advance;
        }

        return width + 2;
    }
    /// <summary>
    /// 获取合适的截图尺寸
    /// </summary>
    public static Vector2 GetClampSize(Vector2 size ,Vector2 max)
    {
        //等比缩小
        Vector2 tsize = max;
        float sw = size.x / max.x;
        float sh = size.y / max.y;

        if (sw > sh)
        {
            tsize.y = (int)(size.y / sw);
        }
        else
        {
            tsize.x = (int)(size.x / sh);
        }
        return tsize;
    }
    public static Texture2D TextureToTexture2D(Texture texture)
    {
        Texture2D texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height,32);
        Graphics.Blit(texture, renderTexture);

        RenderTexture.active = renderTexture;
        texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture2D.Apply();

        RenderTexture.active = currentRT;
        RenderTexture.ReleaseTemporary(renderTexture);
        return texture2D;
    }
    public static bool HasPermission(string p)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return UnityEngine.Android.Permission.HasUserAuthorizedPermission(p);
        }

        return true;
    }

    public static void RequestPermission(string p)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            UnityEngine.Android.Permission.RequestUserPermission(p);
        }
    }
}
