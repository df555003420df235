/*
 * Checks LuaServe components against packages that are written as zips to streaming assets and
 * loaded through ResMgr first. Serve configures a new component's package, entry script, run index
 * and bound objects, and the serves start over the next frames. Lua reads global results back from
 * the main state. The cases cover start order, script lookup across packages, binding, asset
 * loading, release on destroy, a serve whose package is missing, and DoString before Init.
 */
using System.IO;
using System.IO.Compression;
using SLua;
using UnityEngine;
using Xunit;

public class LuaServeTests : WorldTest
{
    /// <summary>Writes a package (a zip of name/text pairs) to streaming assets.</summary>
    static void Package(string name, params string[] files)
    {
        using (ZipArchive zip = ZipFile.Open(Path.Combine(Application.streamingAssetsPath, name), ZipArchiveMode.Create))
            for (int i = 0; i < files.Length; i += 2)
                using (var w = new StreamWriter(zip.CreateEntry(files[i]).Open()))
                    w.Write(files[i + 1]);
    }

    /// <summary>Loads the packages as the scene loader does before a scene's serves start.</summary>
    static void Load(params string[] packages)
    {
        bool done = false;
        // The final callback flips done, so Until holds the test until the packages have loaded.
        ResMgr.Instance().LoadMultiPackage(packages, false, null, pkgs => done = true);
        Until(() => done);
    }

    static LuaServe Serve(string name, string package, string entry, int runIndex = 0, params GameObject[] bound)
    {
        LuaServe serve = new GameObject(name).AddComponent<LuaServe>();
        serve.AssetPKGPath = package;
        serve.EntryScriptName = entry;
        serve.RunIndex = runIndex;
        serve.BindObjects = bound;
        return serve;
    }

    static object Lua(string name)
    {
        return LuaSvr.mainState.doString("return " + name);
    }

    [Fact]
    public void ServesStartInRunIndexOrderWithScriptsFromTheFirstServeThatHasThem()
    {
        Package("one.pkg", "first.txt", "log = 'first '", "shared.txt", "return 'one'");
        Package("two.pkg", "second.txt", "log = log .. 'second:' .. require('shared') .. ' '",
            "shared.txt", "return 'two'", "late.txt", "log = log .. 'late'");
        Load("one.pkg", "two.pkg");
        // Created out of order: First, with run index 1, still starts before Second, with 2.
        // Second's require('shared') gets one.pkg's copy, giving second:one.
        Serve("Second", "two.pkg", "second", 2);
        Serve("First", "one.pkg", "first", 1);
        Frames(2);
        // A serve added after the others have started still runs its entry, despite index 0, and
        // appends late.
        Serve("Late", "two.pkg", "late", 0);
        Frames(1);
        Assert.Equal("first second:one late", Lua("log"));
    }

    [Fact]
    public void ServeBindsItsObjectsLoadsItsAssetsAndReleasesOnDestroy()
    {
        // t already has a Clash field, so the bound object of that name does not replace it and an
        // error naming it is logged.
        Package("ui.pkg", "data.txt", "bytes", "main.txt", @"
            local t = {Clash = 'lua'}
            function t.on_init() inited = true end
            function t.on_release() released = true end
            local serve = UnityUtil.FindCom('Host', nil, LuaServe)
            serve:InitFromLua(t)
            bound = table.concat({tostring(t.gameObject), tostring(t.transform), tostring(t.Button), t.Clash}, '|')
            assets = tostring(serve:LoadAsset('data.txt', nil)) .. '|' .. tostring(serve:LoadAsset('none.txt', nil))
            serve:LoadAssetAsync('data.txt', nil, function(self, a) async = tostring(a) end, t)");
        Load("ui.pkg");
        LuaServe host = Serve("Host", "ui.pkg", "main", 0, new GameObject("Button"), new GameObject("Clash"));
        Frames(3);
        Assert.Equal(true, Lua("inited"));
        Assert.Equal("Host (UnityEngine.GameObject)|Host (UnityEngine.Transform)|Button (UnityEngine.GameObject)|lua", Lua("bound"));
        Assert.Contains(Debug.errors, e => e.Contains("'Clash'"));
        // A missing asset answers nil and logs an error naming the file.
        Assert.Equal("data (UnityEngine.TextAsset)|nil", Lua("assets"));
        Assert.Contains(Debug.errors, e => e.Contains("none.txt"));
        Assert.Equal("data (UnityEngine.TextAsset)", Lua("async"));

        // Destroying the host calls on_release and removes its package from ResMgr.
        Object.Destroy(host.gameObject);
        Frames(1);
        Assert.Equal(true, Lua("released"));
        Assert.Null(ResMgr.Instance().GetPackage("ui.pkg"));
    }

    [Fact]
    public void ServeWithoutPackageAnswersAssetRequestsWithNil()
    {
        Package("scripts.pkg", "bare.txt", @"
            UnityUtil.FindCom('Bare', nil, LuaServe):LoadAssetAsync('data.txt', nil, function(a) async = tostring(a) end, nil)");
        Load("scripts.pkg");
        Serve("Scripts", "scripts.pkg", "none", 0);
        // Bare's own package is never loaded, but its entry script is found in scripts.pkg. With a
        // nil table the callback gets the asset as its first argument, and it is nil.
        Serve("Bare", "missing.pkg", "bare", 1);
        // The VM may not exist until a serve starts, so the global is read only once mainState is
        // set.
        Until(() => LuaSvr.mainState != null && Lua("async") != null);
        Assert.Equal("nil", Lua("async"));
    }

    [Fact]
    public void DoStringBeforeInitStartsTheVmAndRunsTheCode()
    {
        // No Init call comes first; DoString alone must bring the VM up.
        LuaMgr.Instance().DoString("UnityUtil.PPWriteString('vm', 'started')");
        Assert.Equal("started", PlayerPrefs.GetString("vm", null));
    }
}
