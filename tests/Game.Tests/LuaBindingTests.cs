/*
 * Exercises the C# types exposed to Lua by running scripts through LuaMgr and comparing what they
 * put against expected strings. Run wraps each script in a prelude that formats values and writes
 * them to PlayerPrefs. Values put by callbacks after a Run ends stay in the shared out table, so a
 * later Run("") returns them. Lua reaches the main Lua state directly to fetch functions and
 * tables into C#, and Zip builds package archives for the serve and scene loader tests.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Servers;
using SLua;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LuaBindingTests : WorldTest
{
    // Runs a script through LuaMgr as the game does; put(...) gathers values for the next Run to answer.
    static string Run(string script)
    {
        // Init is called each time, so a test's first Run also starts the VM and binds the C#
        // types.
        LuaMgr.Instance().Init(null, null);
        // Clearing the key means a script that fails before its final write leaves no string,
        // which the return below detects.
        PlayerPrefs.SetString("out", null);
        // out = out or {} keeps values put by earlier callbacks. show prints numbers to one
        // decimal and drops a trailing .0, so 3 gives 3 and 1.5 gives 1.5. For other values it
        // cuts the ' (Type)' suffix and any '[chunk]:line: ' error prefix. Vectors print by x, y,
        // z and other tables by their array part, e.g. (1,2,0).
        LuaMgr.instance.DoString(@"out = out or {}
local function show(v)
  if type(v) == 'number' then return (string.format('%.1f', v):gsub('%.0$', '')) end
  if type(v) ~= 'table' then return (tostring(v):gsub(' %(.*', ''):gsub('^%[.-%]:%d+: ', '')) end
  local t = v.x and {v.x, v.y, v.z} or {table.unpack(v)}
  for i, e in ipairs(t) do t[i] = show(e) end
  return '(' .. table.concat(t, ',') .. ')'
end
function put(...) local a = table.pack(...) for i = 1, a.n do out[#out + 1] = show(a[i]) end end
" + script + "\nUnityUtil.PPWriteString('out', table.concat(out, ' ')) out = {}");
        // A missing string means the script raised before the closing write, so the answer is the
        // last logged error instead.
        return PlayerPrefs.GetString("out", null) ?? Debug.errors.Last();
    }

    /// <summary>
    /// Runs code on the main Lua state without the Run prelude and returns its value; used to pull
    /// Lua functions and tables into C#.
    /// </summary>
    static object Lua(string code)
    {
        return LuaSvr.mainState.doString(code);
    }

    static void Zip(string path, params string[] files)
    {
        // Arguments alternate entry name and entry text, so they must come in pairs.
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            for (int i = 0; i < files.Length; i += 2)
                using (var w = new StreamWriter(zip.CreateEntry(files[i]).Open()))
                    w.Write(files[i + 1]);
    }

    [Fact]
    public void CustomTypesAndEnumsAnswerLua()
    {
        new GameObject("c").AddComponent<Custom>();
        // Each put adds its values in order. The setInt call with no arguments is caught by pcall
        // and prints false and the overload error. The three RenderMode members reach Lua and
        // print as the numbers 0, 1 and 2.
        Assert.Equal("Custom 5 3 c 2 7 false No matched override function setInt to call 0 1 2", Run(@"
        local c = UnityUtil.FindCom('c', nil, Custom)
        put(c:getTypeName(Custom))
        c.hp, c.mp = 5, 6
        put(c.hp, Custom.staticCustom(1, 2, 3), c:instanceCustom())
        local foo = c:getInterface()
        foo:setInt(4) foo:setInt(3, true)
        put(foo:getInt(), pcall(foo.setInt, foo))
        local R = UnityEngine.RenderMode
        put(R.ScreenSpaceOverlay, R.ScreenSpaceCamera, R.WorldSpace)"));
    }

    [Fact]
    public void WrongArgumentsRaiseLuaErrorsThatScriptsCatch()
    {
        new GameObject("c").AddComponent<Custom>();
        // Each wrong call raises a Lua error that pcall turns into false and the message; 'goes
        // on' shows the script keeps running after all of them.
        Assert.Equal("false expect Text at argument 1, got Custom false expect self at argument 1, got no value"
            + " false No matched override function SetLayer to call"
            + " false property appKey is read-only goes on", Run(@"
        local c = UnityUtil.FindCom('c', nil, Custom)
        put(pcall(UnityUtil.GetTextWidth, c))
        put(pcall(c.getTypeName))
        put(pcall(UnityUtil.SetLayer, c, 'UI'))
        put(pcall(function() AliSdk.appKey = 'k' end))
        put('goes on')"));
    }

    [Fact]
    public void LuaCallbackCallsWithTheTableAsSelf()
    {
        // Defines put; the callbacks below only add to out, and the final Run collects what they
        // added.
        Run("");
        var put = (LuaFunction)Lua("return put");
        new LuaCallback(put).Call(1, "a");
        // With a table, the callback passes it first as self, so put prints (t) before 2. Without
        // one, the arguments go straight through, and a null argument reaches Lua as nil.
        new LuaCallback(put, (LuaTable)Lua("return {'t'}")).Call(2);
        new LuaCallback(put).Call(null);
        Assert.Equal("1 a (t) 2 nil", Run(""));
    }

    [Fact]
    public void GlobalDataListsStopForeachAndDeleteAfterIt()
    {
        var list = LuaGlobalData.NewList();
        LuaGlobalData.dataset = list;
        foreach (string k in new[] { "a", "b", "c" })
            list.Add(k, LuaGlobalData.NewValue(k));
        list.Add(1, "one");
        // c is deleted before Foreach starts, so the loop never visits it.
        list.Delete("c");
        Run("");
        ((LuaTable)Lua("return _G"))["del"] = (LuaCSFunction)(l =>
        {
            string k;
            LuaObject.checkType(l, 1, out k);
            list.Delete(k);
            // Inside Foreach a deleted key still reads back, so del answers true for a and b; the
            // deletion only takes effect once the loop has ended.
            LuaObject.pushValue(l, list.At(k) != null);
            return 1;
        });
        // The callback returns true at b, which stops the loop, so key 1 is never visited and
        // keeps its value.
        list.Foreach((LuaFunction)Lua("return function(k, v) put(k, del(k)) return k == 'b' end"));
        Assert.Equal("a true b true", Run(""));
        // After the loop a and b are gone along with c, while 1 still maps to one.
        Assert.Equal(new object[] { null, null, null, "one" }, new object[] { "a", "b", "c", 1 }.Select(list.At));
    }

    [Fact]
    public void AppUtilAsksTheDeviceFromLua()
    {
        // com.x is installed on the device and com.y is not, so only com.x can be opened.
        AndroidDevice.Install("com.x", "2.0", true);
        AndroidDevice.deviceId = "dev";
        Assert.Equal("true com.elnotor.hxhh 1.0 dev true false true false true", Run(@"
        local A = AppUtil
        put(A.GetUnityActivity() ~= nil, A.GetPackageName(), A.GetAppVersion(), A.GetDeviceId())
        put(A.IsInstalled('com.x'), A.IsInstalled('com.y'), A.OpenApp('com.x'), A.OpenApp('com.y'), A() ~= nil)
        A.OpenMarket('com.x')"));
        // Only the installed package was started; the attempt on the missing one leaves no
        // activity.
        Assert.Equal("com.x", AndroidDevice.startedActivities.Single());
        Assert.Equal("market://details?id=com.x", Application.openedURL);
    }

    [Fact]
    public void AliSdkCallsJavaAndAnswersLua()
    {
        // The plugin object records each call's name and arguments and answers each getter listed
        // below with the getter's own name.
        var java = AndroidDevice.Plugin("com.elnotor.hxhh.AliSdk");
        string getters = "GetOpenId GetUserId GetNickName GetAvatarUrl GetAuthCode GetAccessToken";
        foreach (string m in getters.Split(' '))
            java.answers[m] = m;
        Run(@"local function on(k) return function(...) put(k, ...) end end
        AliSdk.Init('key', 'zone', 'pid', on('init'))
        AliSdk.ShowDetailPage('item') AliSdk.ShowUrlPage('url')
        AliSdk.OAuth(on('login')) AliSdk.Logout(on('logout')) AliSdk.CheckSessionValid(on('session')) AliSdk.OAuth2('k2', 'app', on('oauth2'))");
        // Each message imitates a reply from the Java side to the object named AliSdk. The login
        // handler receives false and LoginFailure. The OAuth2 handler receives only the text.
        foreach (string m in new[] { "onInitSuccess", "onLoginFailure", "onLogoutSuccess", "onSessionInvalid", "onOAuth2" })
            com.unity3d.player.UnityPlayer.UnitySendMessage("AliSdk", m, m.Substring(2));
        Assert.Equal("init true InitSuccess login false LoginFailure logout true LogoutSuccess session false SessionInvalid oauth2 OAuth2"
            + " key zone pid " + getters, Run($"put(AliSdk.appKey, AliSdk.adzoneId, AliSdk.pid) for m in ('{getters}'):gmatch('%S+') do put(AliSdk[m]()) end"));
        // Only calls with more than one argument are compared. The two page calls carry the zone
        // and pid saved by Init after their own argument.
        Assert.Equal("ShowDetailPage(item, zone, pid) ShowUrlPage(url, zone, pid) OAuth2(k2, app)", string.Join(" ", java.calls.Where(c => c.args.Length > 1)));
    }

    [Fact]
    public void AudioUtilsRecordsAndSavesFromLua()
    {
        // 1600 samples at 0.5 become 3200 bytes of 16-bit PCM. Each 0.5 scales to 16383, 0x3FFF,
        // stored little-endian as the bytes 255 and 63.
        Microphone.heard = Enumerable.Repeat(0.5f, 1600).ToArray();
        string wav = Application.persistentDataPath + "/a.wav";
        Run("clip = AudioUtils.BeginRecord()");
        Frames(10);
        Assert.Equal("3200 (255,63)", Run($@"AudioUtils.EndRecord() AudioUtils.SaveWavFile(clip, '{wav}')
        local pcm = AudioUtils.ConvertAudioClipToPCM16(clip) put(#pcm, {{pcm:byte(1, 2)}})"));
        // The saved WAV is a 44-byte header followed by the same 3200 bytes.
        Assert.Equal(44 + 3200, File.ReadAllBytes(wav).Length);
    }

    [Fact]
    public void UnityUtilMembersWorkFromLua()
    {
        var root = new GameObject("root");
        root.transform.position = new Vector3(540, 960, 0);
        new GameObject("child").transform.SetParent(root.transform, false);
        new GameObject("cam").AddComponent<Camera>().transform.position = new Vector3(540, 960, -100);
        new GameObject("img").AddComponent<Image>().transform.SetParent(new GameObject("ui").AddComponent<Canvas>().transform, false);
        new GameObject("text").AddComponent<Text>().text = "ab";
        Resources.Register("prefab", () => new GameObject("prefab"));
        Resources.Register("tex", () => new Texture2D(2, 2) { name = "tex" });
        SceneManager.RegisterScene("next", () => new GameObject("built"));
        // Two touches at different points, so the first and last touch positions differ.
        Input.SetTouches(new Vector2(1, 2), new Vector2(3, 4));
        GUIUtility.systemCopyBuffer = "hello";
        // Copy makes child(Clone), which AddChild puts under child, so the path
        // root/child/child(Clone) finds it. GetCopyBuffer(3) gives the first three characters,
        // hel, while 0 gives the whole buffer. sub(2, 4) of the PNG bytes is PNG. GetClampSize
        // fits 200 by 100 into 100 by 100 as (100,50).
        Assert.Equal("tex prefab(Clone) false nil child(Clone) child child(Clone) true (1,2,0) (3,4,0) true ((1,2,0),(3,4,0))"
            + $" (100,50) {Application.streamingAssetsPath}/a {Application.persistentDataPath}/b android v 3 1.5 true 9 PNG"
            + " (32.5,57.7,0) (572.5,1017.7,0) (32.5,57.7,0) (572.5,1017.7,0) tex true hel x 1 16 (100,50) false true true", Run(@"
        local U, v = UnityUtil, {x = 1080, y = 1920, z = 0}
        local root, child, tex = U.Find('root', nil), U.Find('root/child', nil), U.LoadRes('tex')
        local cam, tf = U.FindCom('cam', nil, 'UnityEngine.Camera'), U.FindCom('child', root, 'UnityEngine.Transform')
        local copy = U.Copy(child) U.AddChild(copy, child)
        put(tex, U.InstRes('prefab'), U.IsEditorMode(), U.LoadEditorRes('a', 'UnityEngine.TextAsset'), copy, tf, U.Find('root/child/child(Clone)', nil))
        U.SetLayer(root, 'UI') U.SetLayer(child, 4)
        put(U.IsTouchScreen(), U.GetFirstTouchPos(), U.GetLastTouchPos(), U.GetAllTouchPos())
        local rt = U.FindCom('ui/img', nil, 'UnityEngine.RectTransform')
        U.SetRectTransformSize(rt, {x = 100, y = 50})
        put(U.GetRectTransformSize(rt), U.GetStreamAssetPath('a'), U.GetDownloadPath('/b'), U.GetPlatformlaName())
        U.PPWriteString('s', 'v') U.PPWriteInt('i', 3) U.PPWriteFloat('f', 1.5) U.PPWriteBool('b', true)
        put(U.PPReadString('s', ''), U.PPReadInt('i', 0), U.PPReadFloat('f', 0), U.PPReadBool('b', false), U.PPReadInt('none', 9))
        put(U.ReadTextureBytes(tex, '.png'):sub(2, 4), U.ScreenToAnchoredPos(cam, rt, v), U.ScreenToWorldPos(cam, tf, v), U.ScreenToLocalPos(cam, tf, v), U.ViewportToWorldPos(cam, tf, {x = 1, y = 1, z = 0}))
        put(U.MergeTexture(tex, tex, 0, 0, false), U.TextureToTexture2D(tex) ~= tex, U.GetCopyBuffer(3))
        U.SetCopyBuffer('x')
        put(U.GetCopyBuffer(0), U.GetNetworkState(), U.GetTextWidth(U.FindCom('text', nil, 'UnityEngine.UI.Text')), U.GetClampSize({x = 200, y = 100}, {x = 100, y = 100}))
        put(U.HasPermission('mic'), U() ~= nil) U.RequestPermission('mic') put(U.HasPermission('mic'))
        U.LoadScene('next')"));
        // Root keeps UI's layer 5, while child and the clone under it end on 4, so SetLayer
        // reaches nested objects.
        Assert.Equal(new[] { 5, 4, 4 }, root.GetComponentsInChildren<Transform>().Select(t => t.gameObject.layer));
        // LoadScene completes over the following frames, building the registered scene's object.
        Frames(2);
        Assert.NotNull(GameObject.Find("built"));
    }

    [Fact]
    public void LuaTouchEventsCallLuaWithTheTableAsSelf()
    {
        new GameObject("es").AddComponent<EventSystem>();
        var ui = new GameObject("ui").AddComponent<Canvas>();
        ui.gameObject.AddComponent<GraphicRaycaster>();
        var scroll = new GameObject("sr").AddComponent<ScrollRect>();
        scroll.transform.SetParent(ui.transform, false);
        var btn = new GameObject("btn").AddComponent<Image>();
        btn.transform.SetParent(scroll.transform, false);
        scroll.content = btn.rectTransform;
        var input = new GameObject("in").AddComponent<InputField>();
        // Each handler is registered with its own table, which comes back as self, so t.n names
        // the event.
        Run(@"local b, h = UnityUtil.Find('ui/sr/btn', nil), function(t, v) put(t.n, v) end
        for _, e in ipairs({'Click', 'Down', 'Up', 'Drag'}) do LuaTouch['Reg' .. e .. 'Event'](b, h, {n = e}) end
        LuaTouch.RegInputChangedEvent(UnityUtil.Find('in', nil), h, {n = 'Input'})
        LuaTouch.RegScrollChangeEvent(UnityUtil.Find('ui/sr', nil), h, {n = 'Scroll'})");
        // The first press and a 5-pixel drag give Down, Drag, Up and Click on btn.
        EventSystem.Press(new Vector2(540, 960));
        EventSystem.Drag(new Vector2(540, 965));
        Frames(1);
        EventSystem.Release(new Vector2(540, 965));
        input.text = "hi";
        // The second gesture ends 50 pixels away and reports Down, Up and a scroll change, but no
        // Click.
        EventSystem.Press(new Vector2(540, 960));
        EventSystem.Release(new Vector2(540, 1010));
        Assert.Equal("Down btn Drag btn Up btn Click btn Input hi Down btn Up btn Scroll (0,0)", Run(""));
    }

    [Fact]
    public void LuaServeRunsItsPackageAndAnswersLua()
    {
        // The package's main script stores its table in S and hands it to the serve; on_init
        // prints the bound fields.
        Zip(Application.streamingAssetsPath + "/game.pkg", "data.txt", "hello", "main.txt", @"S = {}
        s = UnityUtil.FindCom('serve', nil, LuaServe)
        s:InitFromLua(S)
        function S.on_init() put('init', S.gameObject, S.transform, S.hero) end");
        var serve = new GameObject("serve").AddComponent<LuaServe>();
        serve.AssetPKGPath = "game.pkg";
        serve.BindObjects = new[] { new GameObject("hero") };
        Run("");
        // The serve starts its script on a later frame, so wait until S exists.
        Until(() => Lua("return S") != null);
        // The answer begins with on_init's output from startup. It then prints the synchronous
        // asset as data, the first six characters of main, and a second on_init from
        // InitFromCSharep. The async load's result only appears on the later Run.
        Assert.Equal("init serve serve hero data S = {} init serve serve hero 2 dbg true x.pkg entry (serve,hero)", Run(@"
        s:LoadAssetAsync('data.txt', 'UnityEngine.TextAsset', function(t, a) put(t == S, a) end, S)
        put(s:LoadAsset('data.txt', 'UnityEngine.TextAsset'), s:LoadScript('main'):sub(1, 6))
        s:InitFromCSharep() s:GC()
        s.RunIndex, s.DebugBuildFolder, s.UsedDebugMode, s.AssetPKGPath = 2, 'dbg', true, 'x.pkg'
        s.EntryScriptName, s.BindObjects = 'entry', {S.gameObject, S.hero}
        put(s.RunIndex, s.DebugBuildFolder, s.UsedDebugMode, s.AssetPKGPath, s.EntryScriptName, s.BindObjects)"));
        Frames(2);
        // The async callback got S as self, so t == S is true, and the asset prints as data.
        Assert.Equal("true data", Run(""));
    }

    [Fact]
    public void LuaSceneLoaderDownloadsAndLoadsFromLua()
    {
        Zip(Application.dataPath + "/s.pkg", "S.unity", "scene");
        SceneManager.RegisterScene("S", () => new GameObject("built"));
        using (var server = new HttpServer(Application.dataPath))
        {
            server.Start();
            // Each event gets a plain handler and then {'+=', fn}, which adds a second one, so
            // both r[k] and r[k .. 2] fill in.
            Run("f = {{url = '" + server.baseUrl + @"/s.pkg', saveFile = 's.pkg'}}
            L, r, ks = LuaSceneLoader, {}, {'DownProgress', 'LoadProgress', 'DownFinish', 'LoadFinish'}
            for _, k in ipairs(ks) do L['on' .. k] = function(v) r[k] = v end L['on' .. k] = {'+=', function(v) r[k .. 2] = v end} end
            L.allowSceneActivation = false
            L.DownAndLoad(f, 'S')");
            Until(() => Run("put(r.LoadFinish)") == "0");
            // All progress values reach 1 and both finish values are 0 while activation is still
            // held off. Setting allowSceneActivation true at the end lets the scene build.
            Assert.Equal("false 1 1 1 1 0 0 0 0", Run("put(L.allowSceneActivation) for _, k in ipairs(ks) do put(r[k], r[k .. 2]) end L.allowSceneActivation = true"));
            Until(() => GameObject.Find("built"));
            // Load accepts plain save names as well as tables with saveFile; the table form called
            // with false finishes with -2.
            Run("r = {} L.Load({'s.pkg'}, 'S', true)");
            Until(() => Run("put(r.LoadFinish)") == "0");
            Run("r = {} L.Load({{saveFile = 's.pkg'}}, 'S', false)");
            Until(() => Run("put(r.LoadFinish)") == "-2");
            Run("L.Down(f)");
            Until(() => Run("put(r.DownFinish)") == "0");
            Run("for _, k in ipairs(ks) do L['on' .. k] = nil end");
        }
    }
}
