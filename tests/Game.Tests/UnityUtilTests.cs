/*
 * Checks the UnityUtil helper functions, which the static import exposes, together with the
 * ResCache name lookup. The tests cover resource loading and path lookup, cloning, parenting and
 * layers, scene loading, and touch and screen-to-world mapping. They also cover saved preferences,
 * paths, clipboard, network state, text width, size clamping and permissions. Each fact prepares
 * engine state directly (registered resources, touches, screen values) and then checks the helper
 * results.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static UnityUtil;

public class UnityUtilTests : WorldTest
{
    [Fact]
    public void UnityUtilLoadsFindsCopiesAndParentsObjects()
    {
        // Registers a factory for the path, so LoadRes and InstRes can find "ui/btn".
        Resources.Register("ui/btn", () => new GameObject("btn"));
        Assert.Equal("btn", LoadRes("ui/btn").name);
        GameObject root = InstRes("ui/btn"), icon = new GameObject("icon");
        root.name = "root";
        icon.transform.SetParent(root.transform);
        // With no parent, Find takes a path from the scene root. With a parent, it looks below
        // that object.
        Assert.True(Find("root", null) == root && Find("root/icon", null) == icon && Find("icon", root) == icon);
        Assert.Same(icon.transform, FindCom("icon", root, typeof(Transform)));
        // Each lookup of a missing path returns null rather than throwing.
        Assert.Null(Find("none/icon", null) ?? InstRes("none") ?? (Object)FindCom("none", root, typeof(Transform)));
        Assert.False(IsEditorMode());

        root.transform.position = new Vector3(1, 2, 3);
        // Copy puts the clone under the same parent, which gives root two children.
        Transform copy = Copy(icon).transform;
        Assert.True(copy.parent == root.transform && root.transform.childCount == 2);
        var child = new GameObject("child");
        root.layer = 5;
        AddChild(child, root);
        // AddChild places the child at the parent's world position and gives it the parent's
        // layer.
        Assert.True(child.transform.parent == root.transform && child.transform.position == root.transform.position && child.layer == 5);
        SetLayer(root, "Water");
        // SetLayer by name applies layer 4 to the whole hierarchy, the added child included.
        Assert.True(icon.layer == 4 && child.layer == 4);
        SetLayer(root, 8);
        Assert.True(root.layer == 8 && copy.gameObject.layer == 8);

        SceneManager.RegisterScene("main", () => new GameObject("hud"));
        LoadScene("main");
        // The scene swap takes effect after a frame: the new scene's object exists and the old
        // root is gone.
        Frames(1);
        Assert.True(GameObject.Find("hud") != null && GameObject.Find("root") == null);
    }

    [Fact]
    public void UnityUtilReadsTouchesAndMapsScreenPoints()
    {
        Vector3[] all;
        // With no touches, every query reports false or zero.
        Assert.False(GetAllTouchPos(out all) || IsTouchScreen() || GetFirstTouchPos() != Vector3.zero);
        Input.SetTouches(new Vector2(1, 2), new Vector2(3, 4));
        Assert.True(IsTouchScreen() && GetAllTouchPos(out all) && all[1] == new Vector3(3, 4, 0));
        Assert.True(GetFirstTouchPos() == new Vector3(1, 2, 0) && GetLastTouchPos() == all[1]);

        var cam = new GameObject("cam").AddComponent<Camera>();
        var target = new GameObject("target").transform;
        target.SetParent(new GameObject("parent").transform);
        target.parent.localScale = new Vector3(2, 2, 2);
        target.localPosition = new Vector3(1, 2, 5);
        Vector3 center = new Vector3(540, 960, 0);
        // The target's world position is (2, 4, 10) because the parent scale is 2. The screen
        // centre at the target's depth gives (0, 0, 10), and in the parent's local space that is
        // (0, 0, 5).
        Assert.Equal(new Vector3(0, 0, 10), ScreenToWorldPos(cam, target, center));
        Assert.Equal(new Vector3(0, 0, 5), ScreenToLocalPos(cam, target, center));
        Assert.Equal(new Vector3(0, 0, 10), ViewportToWorldPos(cam, target, new Vector3(0.5f, 0.5f, 0)));
        // A null camera returns zero and logs one error.
        Assert.True(ViewportToWorldPos(null, target, center) == Vector3.zero && Debug.errors.Count == 1);

        RectTransform panel = new GameObject("panel").AddComponent<Image>().rectTransform;
        RectTransform item = new GameObject("item").AddComponent<Image>().rectTransform;
        panel.position = new Vector3(0, 0, 100);
        item.SetParent(panel, false);
        item.anchorMin = Vector2.zero;
        // The item keeps its default anchorMax while anchorMin drops to zero. The test expects
        // (50, 50, 0) for the screen centre.
        Assert.Equal(new Vector3(50, 50, 0), ScreenToAnchoredPos(cam, item, center));
        item.anchorMax = Vector2.one;
        // With stretched anchors, setting the size still reports back exactly 30x40.
        SetRectTransformSize(item, new Vector2(30, 40));
        Assert.Equal(new Vector2(30, 40), GetRectTransformSize(item));
    }

    [Fact]
    public void UnityUtilKeepsSettingsPathsClipboardNetworkAndPermissions()
    {
        PPWriteInt("i", 3);
        PPWriteFloat("f", 1.5f);
        PPWriteBool("b", true);
        Assert.Equal((3, 1.5f, true), (PPReadInt("i"), PPReadFloat("f", 0), PPReadBool("b", false)));
        // Missing keys give 0 for ints and the passed default for floats and bools.
        Assert.Equal((0, 2f, true), (PPReadInt("x"), PPReadFloat("x", 2), PPReadBool("x", true)));
        Assert.Equal(Application.streamingAssetsPath + "/a", GetStreamAssetPath("a"));
        // GetStreamAssetPath adds a slash, while GetDownloadPath expects the path to start with
        // one.
        Assert.Equal(Application.persistentDataPath + "/a", GetDownloadPath("/a"));
        Assert.Equal("android", GetPlatformlaName());

        Assert.Equal("", GetCopyBuffer(3));
        SetCopyBuffer("hello");
        // GetCopyBuffer(n) returns the first n characters. A count of 0 or one past the length
        // returns the whole text.
        Assert.Equal("hel hello hello", GetCopyBuffer(3) + " " + GetCopyBuffer(9) + " " + GetCopyBuffer(0));
        string states = "";
        for (int r = 0; r < 3; r++)
        {
            Application.internetReachability = (NetworkReachability)r;
            states += GetNetworkState();
        }
        // NotReachable, carrier data and local network give "0", "2" and "1" respectively.
        Assert.Equal("021", states);

        Text text = new GameObject("text").AddComponent<Text>();
        text.text = "ab\u4e2d";
        text.fontSize = 20;
        // A null Text measures 0.
        Assert.Equal((42f, 0f), (GetTextWidth(text), GetTextWidth(null)));
        // The size is scaled to fit within the bounds while keeping its aspect. Both (200, 100)
        // and (50, 200) halve, giving (100, 50) and (25, 100).
        Assert.Equal(new Vector2(100, 50), GetClampSize(new Vector2(200, 100), new Vector2(100, 100)));
        Assert.Equal(new Vector2(25, 100), GetClampSize(new Vector2(50, 200), new Vector2(100, 100)));
        Assert.False(HasPermission("CAMERA"));
        RequestPermission("CAMERA");
        Assert.True(HasPermission("CAMERA"));
    }

    [Fact]
    public void ResCacheFindsTexturesAndPrefabsByName()
    {
        var cache = new GameObject("cache").AddComponent<ResCache>();
        // Names are matched only within each array, so a texture name never finds a prefab and the
        // reverse.
        Assert.Null(cache.GetTexture("icon") ?? (Object)cache.GetPrefab("hero"));
        cache.m_textures = new[] { new Texture2D(1, 1) { name = "bg" }, new Texture2D(1, 1) { name = "icon" } };
        cache.m_prefabs = new[] { new GameObject("npc"), new GameObject("hero") };
        Assert.True(cache.GetTexture("icon") == cache.m_textures[1] && cache.GetPrefab("hero") == cache.m_prefabs[1]);
        Assert.Null(cache.GetTexture("hero") ?? (Object)cache.GetPrefab("icon"));
    }
}
