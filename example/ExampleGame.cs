// The host's part of the start, as Unity would do it from the project: the packages in
// StreamingAssets, the scenes "Boot" (AppInit) and "Main" (its UI and LuaServe).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class ExampleGame
{
    public const string ResVersion = "1.0";

    /// <summary>Writes Main/asset.pkg (the Lua scripts of example/Main) and Main/scene.pkg (an
    /// empty Main.unity) under root.</summary>
    public static void WritePackages(string root)
    {
        string scenes = Path.Combine(Application.dataPath, "Scenes");
        FileUtil.WriteFile(new byte[0], Path.Combine(scenes, "Main.unity"));
        FileUtil.MakeDir(Path.Combine(root, "Main/"));
        Zip.CompressDir(Path.Combine(AppContext.BaseDirectory, "Main/"), Path.Combine(root, "Main/asset.pkg"), 9);
        Zip.CompressDir(scenes + "/", Path.Combine(root, "Main/scene.pkg"), 9);
    }

    /// <summary>Registers the scenes and loads "Boot", whose AppInit boots in mode.</summary>
    public static void Start(DebugPackage mode)
    {
        SceneManager.RegisterScene("Main", BuildMain);
        SceneManager.RegisterScene("Boot", () => BuildBoot(mode));
        SceneManager.LoadScene("Boot");
    }

    /// <summary>Main's on_init has run: Button has its click registered.</summary>
    public static bool MainStarted()
    {
        GameObject button = GameObject.Find("Button");
        return button != null && button.GetComponent<LuaTouch>() != null;
    }

    static void BuildBoot(DebugPackage mode)
    {
        Transform canvas = new GameObject("Canvas").AddComponent<Canvas>().transform;
        RectTransform frame = Ui<RectTransform>("LoadingFrame", canvas, new Vector2(600, 40));
        Image bar = Ui<Image>("LoadingBar", frame, new Vector2(0, 40));
        bar.rectTransform.anchorMin = bar.rectTransform.anchorMax = bar.rectTransform.pivot = new Vector2(0, 0.5f);
        AppInit app = new GameObject("AppInit").AddComponent<AppInit>();
        app.resVersion = ResVersion;
        app.DebugPackage = mode;
        app.LoadingBar = bar;
        app.Log = Ui<Text>("Log", canvas, new Vector2(1000, 100));
    }

    static void BuildMain()
    {
        GameObject canvas = new GameObject("UICanvas");
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(1080, 1920);
        scaler.matchWidthOrHeight = 0;
        canvas.AddComponent<GraphicRaycaster>();
        GameObject button = Ui<Image>("Button", canvas.transform, new Vector2(400, 160)).gameObject;
        new GameObject("EventSystem").AddComponent<EventSystem>();
        LuaServe serve = new GameObject("Main").AddComponent<LuaServe>();
        serve.AssetPKGPath = "Main/asset.pkg";
        serve.EntryScriptName = "main";
        serve.BindObjects = new[] { button };
    }

    static T Ui<T>(string name, Transform parent, Vector2 size) where T : Component
    {
        T c = new GameObject(name).AddComponent<T>();
        c.transform.SetParent(parent, false);
        ((RectTransform)c.transform).sizeDelta = size;
        return c;
    }
}
