/*
 * Exercises ResMgr and LuaSceneLoader on packages that each test first writes under the streaming,
 * persistent or served folder. ResMgr is driven through its load, lookup and destroy calls, and
 * Until waits for callbacks that land on later frames. LuaSceneLoader reports through the static
 * hooks that the constructor binds to _down and _load. The registered scene "Main" creates an
 * object named Hero when entered, which is what the Hero property looks for.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PackageTests : WorldTest
{
    static readonly string[] MainPkgs = { "Main/scene.pkg", "Main/asset.pkg" };
    /// <summary>
    /// 1 means no report yet, so tests wait for a change. Load then reports 0 for success, -2 for a
    /// missing package or -3 for an unknown scene, and Down reports -1 for a failed download.
    /// </summary>
    int _down = 1, _load = 1;

    public PackageTests()
    {
        // xUnit builds a new instance for each test, so these hooks are rebound every time and
        // write into that test's own fields.
        SceneManager.RegisterScene("Main", () => new GameObject("Hero"));
        LuaSceneLoader.onDownFinish = r => _down = r;
        LuaSceneLoader.onLoadFinish = r => _load = r;
    }

    /// <summary>Writes a package, a plain zip with one entry per asset, at root/name.</summary>
    static void Pkg(string root, string name, params string[] assets)
    {
        string path = Path.Combine(root, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (string a in assets)
                using (var w = new StreamWriter(zip.CreateEntry("res/" + a).Open()))
                    w.Write(a);
    }

    static void MainPackages(string root)
    {
        Pkg(root, MainPkgs[0], "Main.unity");
        Pkg(root, MainPkgs[1], "main.txt");
    }

    static bool Hero { get { return GameObject.Find("Hero") != null; } }

    [Fact]
    public void LoadPackageReadsDownloadedCopyFirstJoinsLoadsAndAnswersFinishedAtOnce()
    {
        string sa = Application.streamingAssetsPath;
        Pkg(sa, "Main/ui.pkg", "panel.txt");
        // The same name exists in both folders with different contents, so the asset found later
        // shows which copy was read.
        Pkg(sa, "Main/dl.pkg", "old.txt");
        Pkg(Application.persistentDataPath, "Main/dl.pkg", "new.txt");
        ResMgr res = ResMgr.Instance();
        var progress = new List<float>();
        AssetBundle ui = null, joined = null, dl = null, missing = null;
        bool missingDone = false;
        res.LoadPackage("Main/ui.pkg", true, progress.Add, b => ui = b);
        // A leading slash and a different flag still name the pending package, so this call joins
        // that load and gets the same bundle.
        res.LoadPackage("/Main/ui.pkg", false, null, b => joined = b);
        res.LoadPackage("Main/dl.pkg", true, null, b => dl = b);
        // A missing package is answered with null, so a separate flag is needed to tell a null
        // answer from no answer.
        res.LoadPackage("Main/none.pkg", true, null, b => { missing = b; missingDone = true; });
        Until(() => ui != null && dl != null && missingDone);
        Assert.Same(ui, joined);
        Assert.Equal(1f, progress[progress.Count - 1]);
        Assert.NotNull(ui.LoadAsset("panel.txt"));
        Assert.NotNull(dl.LoadAsset("new.txt"));
        Assert.Null(missing);

        AssetBundle again = null;
        float atOnce = 0;
        // No wait follows, because a finished package answers inside the call with progress 1 and
        // the cached bundle.
        res.LoadPackage("Main/ui.pkg", true, p => atOnce = p, b => again = b);
        Assert.Same(ui, again);
        Assert.Equal(1f, atOnce);
    }

    [Fact]
    public void LoadMultiPackageReportsMeanProgressAndAllBundles()
    {
        Pkg(Application.streamingAssetsPath, "a.pkg", "a.txt");
        Pkg(Application.streamingAssetsPath, "b.pkg", "b.txt");
        ResMgr res = ResMgr.Instance();
        AssetBundle a = null;
        // With a already loaded, the multi-load starts one of two done, so its first report is the
        // mean (1 + 0) / 2 = 0.5.
        res.LoadPackage("a.pkg", false, null, b => a = b);
        Until(() => a != null);
        var progress = new List<float>();
        AssetBundle[] all = null;
        res.LoadMultiPackage(new[] { "a.pkg", "b.pkg" }, false, progress.Add, b => all = b);
        Until(() => all != null);
        Assert.Equal(0.5f, progress[0]);
        Assert.Equal(1f, progress[progress.Count - 1]);
        Assert.Equal(new[] { a, res.GetPackage("b.pkg") }, all);

        // The array starts non-null so the assertion proves the callback ran at once, with null,
        // for an empty list.
        all = new AssetBundle[0];
        res.LoadMultiPackage(new string[0], false, null, b => all = b);
        Assert.Null(all);
    }

    [Fact]
    public void GetPackageAndAssetsByNameAcrossLoadedBundles()
    {
        string sa = Application.streamingAssetsPath;
        Pkg(sa, "ui", "panel.txt");
        Pkg(sa, "font", "title.txt");
        ResMgr res = ResMgr.Instance();
        AssetBundle[] all = null;
        res.LoadMultiPackage(new[] { "ui", "font" }, false, null, b => all = b);
        // Checked before waiting: GetPackage does not yet return a package that is still loading.
        Assert.Null(res.GetPackage("ui"));
        Until(() => all != null);
        AssetBundle ui = res.GetPackage("ui");
        Assert.NotNull(ui);
        Assert.Same(ui, res.GetPackage("/ui"));
        // The asset was stored as res/panel.txt but is found under other folders and named without
        // its extension, so the match is on the file name.
        Assert.Equal("panel", res.GetAsset(ui, "UI/prefabs/panel.txt").name);
        Assert.Equal("title", res.FindAsset("fonts/title.txt").name);
        Assert.Null(res.FindAsset("none.txt"));
        Assert.Equal(sa + "/ui", ResMgr.GetStreamAssetPath("ui"));
        Assert.Equal(sa + "/ui", ResMgr.GetStreamAssetPath("/ui"));
    }

    [Fact]
    public void DestroyUnloadsFinishedPackagesAndDropsLoadingOnes()
    {
        string sa = Application.streamingAssetsPath;
        Pkg(sa, "ui", "panel.txt");
        Pkg(sa, "scene", "Main.unity");
        Pkg(sa, "font", "title.txt");
        ResMgr res = ResMgr.Instance();
        AssetBundle[] all = null;
        res.LoadMultiPackage(new[] { "ui", "scene", "font" }, false, null, b => all = b);
        Until(() => all != null);
        AssetBundle ui = res.GetPackage("ui"), scene = res.GetPackage("scene"), font = res.GetPackage("font");
        Object panel = res.FindAsset("panel.txt");
        // Only the package holding the scene is unloaded, so Unity's bool test is false for that
        // destroyed bundle and true for the other two.
        res.DestroyScenes(false);
        Assert.False(scene);
        Assert.True(ui && font);
        res.LoadPackage("scene", false, null, b => scene = b);
        Until(() => scene);
        Assert.Same(scene, res.GetPackage("scene"));
        ResMgr.DestroyPackage("/ui");
        // Destroying a package also destroys assets already taken from it, such as panel.
        Assert.False(ui || panel);
        Assert.Null(res.GetPackage("ui"));
        ResMgr.DestroyAll();
        Assert.False(font);

        // The step that brings a load's progress to 1 is the one where its bundle arrives.
        float uiProgress = 0, fontProgress = 0;
        bool finished = false;
        // Each load is destroyed before it finishes; after both run to the end, neither finish
        // callback may fire and no package may be kept.
        res.LoadPackage("ui", false, p => uiProgress = p, b => finished = true);
        ResMgr.DestroyPackage("ui");
        res.LoadPackage("font", false, p => fontProgress = p, b => finished = true);
        ResMgr.DestroyAll();
        Until(() => uiProgress > 0.99f && fontProgress > 0.99f);
        Frames(5);
        Assert.False(finished);
        Assert.Null(res.GetPackage("ui"));

        // A dropped load of the same name must not remove the fresh load's bundle when its own
        // work completes.
        res.LoadPackage("ui", false, null, null);
        ResMgr.DestroyPackage("ui");
        res.LoadPackage("ui", false, null, b => ui = b);
        Until(() => ui);
        Frames(5);
        Assert.Same(ui, res.GetPackage("ui"));
    }

    [Fact]
    public void LoadEntersSceneWithItsPackages()
    {
        MainPackages(Application.streamingAssetsPath);
        new GameObject("Old");
        LuaSceneLoader.Load(MainPkgs, "Main", false);
        Until(() => Hero);
        Assert.Equal(0, _load);
        // Entering the scene replaces the old one, and the loader removes its own object once
        // done.
        Assert.Null(GameObject.Find("Old"));
        Assert.Null(GameObject.Find("LuaSceneLoader"));
        Assert.NotNull(ResMgr.Instance().FindAsset("main.txt"));
    }

    [Fact]
    public void HeldSceneWaitsReadyUntilActivationIsAllowed()
    {
        MainPackages(Application.persistentDataPath);
        // While activation is held, the load still reports 0, but the scene is entered only after
        // the flag turns true.
        LuaSceneLoader.allowSceneActivation = false;
        LuaSceneLoader.Load(new[] { new HttpFileInfo { saveFile = MainPkgs[0] }, new HttpFileInfo { saveFile = MainPkgs[1] } }, "Main", true);
        Until(() => _load == 0);
        Frames(10);
        Assert.False(Hero);
        LuaSceneLoader.allowSceneActivation = true;
        Frames(2);
        Assert.True(Hero);
        Assert.Null(GameObject.Find("LuaSceneLoader"));
    }

    [Fact]
    public void LoadReportsFailedPackageAndUnknownScene()
    {
        // Only the scene package exists, so the load fails with -2; the ten extra frames show the
        // scene is not entered late.
        Pkg(Application.streamingAssetsPath, MainPkgs[0], "Main.unity");
        LuaSceneLoader.Load(MainPkgs, "Main", false);
        Until(() => _load != 1);
        Frames(10);
        Assert.Equal(-2, _load);
        Assert.False(Hero);

        _load = 1;
        // The package loads, but no scene is registered as "Nowhere", which gives -3.
        LuaSceneLoader.Load(new[] { MainPkgs[0] }, "Nowhere", false);
        Until(() => _load != 1);
        Assert.Equal(-3, _load);
    }

    [Fact]
    public void DownFetchesPackagesAndDownAndLoadEntersSceneFromThem()
    {
        string folder = Path.Combine(Application.dataPath, "server");
        MainPackages(folder);
        using (var server = new HttpServer(folder))
        {
            server.Start();
            var files = new[] { new HttpFileInfo(), new HttpFileInfo() };
            for (int i = 0; i < 2; i++)
            {
                files[i].url = server.baseUrl + "/" + MainPkgs[i];
                files[i].saveFile = MainPkgs[i];
            }
            float progress = 0;
            LuaSceneLoader.onDownProgress = p => progress = p;
            // Down only fetches files: _down goes to 0 and progress to 1 while _load stays at 1.
            LuaSceneLoader.Down(files);
            Until(() => _down != 1);
            Frames(10);
            Assert.Equal(0, _down);
            Assert.Equal(1f, progress);
            Assert.Equal(1, _load);
            Assert.True(File.Exists(UnityUtil.GetDownloadPath(MainPkgs[1])));

            _down = 1;
            // With a broken url the download fails with -1, and DownAndLoad makes no load attempt,
            // so _load stays at 1.
            files[1].url += ".none";
            LuaSceneLoader.DownAndLoad(files, "Main");
            Until(() => _down != 1);
            Frames(10);
            Assert.Equal(-1, _down);
            Assert.Equal(1, _load);
            Assert.False(Hero);

            // Clearing the saved packages means the scene entered next can only come from this
            // call's downloads.
            Directory.Delete(Path.Combine(Application.persistentDataPath, "Main"), true);
            files[1].url = server.baseUrl + "/" + MainPkgs[1];
            LuaSceneLoader.DownAndLoad(files, "Main");
            Until(() => Hero);
            Assert.Equal(0, _down);
            Assert.Equal(0, _load);
        }
    }
}
