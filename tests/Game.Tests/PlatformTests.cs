/*
 * Drives AppUtil, WxSdk, AliSdk, JPushSdk and StatusBarManager against the AndroidDevice host. The
 * host records each plugin call with its arguments, answers from a per-method table or throws a
 * set failure, and delivers messages through UnityPlayer.UnitySendMessage. AppUtil and AliSdk are
 * called from Lua through the Lua helper and the rest from C#. Results are checked as recorded
 * call strings, callback output, logged error counts and device fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.unity3d.player;
using UnityEngine;
using Xunit;

public class PlatformTests : WorldTest
{
    /// <summary>
    /// Lua prelude that defines a global log and rec(...). rec turns every argument to a string,
    /// including nils, because select('#') counts them, joins them with ':' and appends the result
    /// to log.
    /// </summary>
    const string Log = "log = {} function rec(...) local t = {} for i = 1, select('#', ...) do t[i] = tostring((select(i, ...))) end log[#log + 1] = table.concat(t, ':') end ";

    static string Lua(string code)
    {
        // Init runs before every snippet, and the AliSdk test relies on log and rec from one call
        // surviving into the next.
        LuaMgr.Instance().Init(null, null);
        return (string)SLua.LuaSvr.mainState.doString(code);
    }

    static string Calls(string plugin)
    {
        // Each recorded call prints as its method name with its arguments in brackets, as in
        // "Init(wx01)".
        return string.Join(" ", AndroidDevice.Plugin(plugin).calls);
    }

    [Fact]
    public void AppUtilReadsTheDeviceAndOpensApps()
    {
        AndroidDevice.Install("com.tencent.mm", "8.0", true);
        AndroidDevice.Install("com.service", "1.0", false);
        AndroidDevice.deviceId = "86001";
        string r = Lua(@"local a = AppUtil
            a.OpenMarket('com.tencent.mm')
            return table.concat({ tostring(rawequal(a.GetUnityActivity(), a.GetUnityActivity())),
                tostring(a.OpenApp('com.tencent.mm')), tostring(a.OpenApp('com.none')),
                a.GetPackageName(), a.GetAppVersion(), a.GetDeviceId(),
                tostring(a.IsInstalled('com.service')), tostring(a.IsInstalled('com.none')) }, ' ')");
        Assert.Equal("true true false com.elnotor.hxhh 1.0 86001 true false", r);
        Assert.Equal(new[] { "com.tencent.mm" }, AndroidDevice.startedActivities);
        Assert.Equal("market://details?id=com.tencent.mm", Application.openedURL);

        // When reading the phone's id fails, GetDeviceId falls back to Unity's own device
        // identifier.
        AndroidDevice.telephonyFailure = "READ_PHONE_STATE denied";
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, Lua("return AppUtil.GetDeviceId()"));
    }

    [Fact]
    public void WxSdkSignsInAndShares()
    {
        var results = new List<string>();
        WxSdk.Init("wx01", "secret");
        WxSdk.OAuth((ok, code) => results.Add(ok + ":" + code));
        UnityPlayer.UnitySendMessage("WxSdk", "onAgree", "code7");
        // calls[0] is Init, so calls[1] is OAuth, whose first argument is the state: a four-digit
        // number from 1000 to 9999.
        string state = (string)AndroidDevice.Plugin("com.elnotor.hxhh.WxSdk").calls[1].args[0];
        Assert.Matches("^[1-9][0-9]{3}$", state);

        WxSdk.SendTextToChat("title", "text", "tag");
        WxSdk.SendImageToMoment("/a.png");
        var tex = new Texture2D(4, 4);
        // The texture is encoded to a file in the persistent folder, and that path goes out
        // through SendImageToChat, as the call list below shows.
        WxSdk.SendTextureToChat(tex);
        string path = Application.persistentDataPath + "/tmp_share_to_wx.jpg";
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(path)[..2]);
        // This writes the same file again and passes the url, the path, 32, the title and the
        // description; the callback answers onShareToWx.
        WxSdk.SendWebToMoment(tex, "http://a", "t", "c", ok => results.Add("share:" + ok));
        UnityPlayer.UnitySendMessage("WxSdk", "onShareToWx", "true");
        AndroidDevice.Plugin("com.elnotor.hxhh.WxSdk").answers["GetPhoneNumber"] = "13800000000";
        Assert.Equal("13800000000", WxSdk.GetPhoneNumber());

        Assert.Equal("True:code7 share:True", string.Join(" ", results));
        Assert.Equal("Init(wx01) OAuth(" + state + ") SendTextToChat(title, text, tag) SendImageToMoment(/a.png, 32) " +
            "SendImageToChat(" + path + ", 32) SendWebToMoment(http://a, " + path + ", 32, t, c) GetPhoneNumber()",
            Calls("com.elnotor.hxhh.WxSdk"));
    }

    [Fact]
    public void WxSdkReportsFailedSignInsSharesAndJavaFailures()
    {
        var results = new List<string>();
        WxSdk.OAuth((ok, code) => results.Add(ok + ":" + code));
        // One OAuth callback answers all three messages: an empty code counts as failure, and the
        // refuse and onCanel messages pass their text with false.
        UnityPlayer.UnitySendMessage("WxSdk", "onAgree", "");
        UnityPlayer.UnitySendMessage("WxSdk", "onRefuse", "refused");
        UnityPlayer.UnitySendMessage("WxSdk", "onCanel", "cancelled");
        WxSdk.SendWebToChat(new Texture2D(2, 2), "http://a", "t", "c", ok => results.Add("share:" + ok));
        // Only "true" counts as a successful share, so "1" gives False.
        UnityPlayer.UnitySendMessage("WxSdk", "onShareToWx", "1");
        Assert.Equal("False: False:refused False:cancelled share:False", string.Join(" ", results));

        int sent = AndroidDevice.Plugin("com.elnotor.hxhh.WxSdk").calls.Count;
        Debug.errors.Clear();
        // Null textures are logged and nothing reaches the plugin: the two calls log three errors
        // between them, and the call count stays the same.
        WxSdk.SendTextureToMoment(null);
        WxSdk.SendWebToChat(null, "http://a", "t", "c", ok => results.Add("share:" + ok));
        Assert.Equal(3, Debug.errors.Count);
        Assert.Equal(sent, AndroidDevice.Plugin("com.elnotor.hxhh.WxSdk").calls.Count);

        // With the plugin throwing, each of the four calls logs one error, taking the count from 3
        // to 7, and GetPhoneNumber answers null.
        AndroidDevice.Plugin("com.elnotor.hxhh.WxSdk").failure = "java.lang.IllegalStateException";
        WxSdk.Init("wx01", "secret");
        WxSdk.OAuth(null);
        WxSdk.SendImageToChat("/a.png");
        Assert.Null(WxSdk.GetPhoneNumber());
        Assert.Equal(7, Debug.errors.Count);
    }

    [Fact]
    public void AliSdkBridgesTaobaoAndAnswersItsCallbacks()
    {
        AndroidDevice.Plugin("com.elnotor.hxhh.AliSdk").answers["GetNickName"] = "nick";
        // Init keeps key, zone and pid on AliSdk but passes only the key to the plugin, while the
        // two page calls add zone and pid to their arguments.
        Lua(Log + @"AliSdk.Init('key', 'zone', 'mm_1', rec)
            AliSdk.ShowDetailPage('item9') AliSdk.ShowUrlPage('http://t')
            AliSdk.OAuth(rec) AliSdk.OAuth2('key2', 'game', rec)");
        // Success messages reach rec as true with the message name, failures as false, and
        // onOAuth2 passes its text alone, so it shows no prefix.
        Send("AliSdk", "onInitSuccess", "onLoginSuccess", "onOAuth2", "onInitFailure", "onLoginFailure");
        Lua("AliSdk.Logout(rec) AliSdk.CheckSessionValid(rec)");
        Send("AliSdk", "onLogoutSuccess", "onSessionValid", "onLogoutFailure", "onSessionInvalid");
        Assert.Equal("true:onInitSuccess true:onLoginSuccess onOAuth2 false:onInitFailure false:onLoginFailure " +
            "true:onLogoutSuccess true:onSessionValid false:onLogoutFailure false:onSessionInvalid nick",
            Lua("log[#log + 1] = AliSdk.GetNickName() return table.concat(log, ' ')"));
        Assert.Equal("key zone mm_1", Lua("return AliSdk.appKey .. ' ' .. AliSdk.adzoneId .. ' ' .. AliSdk.pid"));
        Assert.Equal("Init(key) ShowDetailPage(item9, zone, mm_1) ShowUrlPage(http://t, zone, mm_1) OAuth() OAuth2(key2, game) " +
            "Logout() CheckSessionValid() GetNickName()", Calls("com.elnotor.hxhh.AliSdk"));
    }

    [Fact]
    public void AliSdkLogsJavaFailuresAndAnswersNil()
    {
        AndroidDevice.Plugin("com.elnotor.hxhh.AliSdk").failure = "java.lang.NoClassDefFoundError";
        // OAuth and the six getters each log one error, seven in all, and every getter answers
        // nil.
        Assert.Equal("nil nil nil nil nil nil", Lua(@"AliSdk.OAuth(print)
            return table.concat({ tostring(AliSdk.GetOpenId()), tostring(AliSdk.GetUserId()), tostring(AliSdk.GetNickName()),
                tostring(AliSdk.GetAvatarUrl()), tostring(AliSdk.GetAuthCode()), tostring(AliSdk.GetAccessToken()) }, ' ')"));
        Assert.Equal(7, Debug.errors.Count);
    }

    [Fact]
    public void JPushSdkDeliversMessagesIdsAndNotifications()
    {
        var got = new List<string>();
        JPushSdk.Init(m => got.Add("msg:" + m));
        // The second Init replaces the listener, so only msg2 records the message, and it still
        // arrives after the scene change below.
        JPushSdk.Init(m => got.Add("msg2:" + m));
        UnityEngine.SceneManagement.SceneManager.RegisterScene("next", () => { });
        UnityUtil.LoadScene("next");
        Frames(1);
        UnityPlayer.UnitySendMessage("JPushSdk", "OnReceiveMessage", "{\"a\":1}");
        JPushSdk.RequestRegistrationId(id => got.Add("id:" + id));
        // The first request gets no plugin answer, so it waits for OnGetRegistrationId, which is
        // sent twice but delivered once. The second request, after the plugin has an answer, calls
        // back inside the call.
        Send("JPushSdk", "OnGetRegistrationId", "OnGetRegistrationId");
        AndroidDevice.Plugin("JPush.JPushBinding").answers["GetRegistrationId"] = "reg1";
        JPushSdk.RequestRegistrationId(id => got.Add("id:" + id));

        // An empty title or body sends nothing and never calls back, so the plugin sees four calls
        // in all.
        JPushSdk.SendLocalNotification("", "body", null, n => got.Add("empty"));
        JPushSdk.SendLocalNotification("title", "", null, n => got.Add("empty"));
        DateTime now = DateTime.Now;
        JPushSdk.SendLocalNotification("title", "body", null, n => got.Add("open:" + n));
        Send("JPushSdk", "OnOpenNotification", "OnOpenNotification");

        Assert.Equal("msg2:{\"a\":1} id:OnGetRegistrationId id:reg1 open:OnOpenNotification", string.Join(" ", got));
        var calls = AndroidDevice.Plugin("JPush.JPushBinding").calls;
        Assert.Equal("Init(JPushSdk) GetRegistrationId() GetRegistrationId()", string.Join(" ", calls.GetRange(0, 3)));
        object[] a = calls[3].args;
        Assert.Equal(4, calls.Count);
        // Arguments 0 to 3 are 0, body, title and 1. Arguments 4 to 9 are the year, month, day,
        // hour, minute and second of the send, within two seconds of now. Argument 10 is empty.
        Assert.Equal(new object[] { 0, "body", "title", 1 }, a[..4]);
        Assert.Equal("", a[10]);
        var at = new DateTime((int)a[4], (int)a[5], (int)a[6], (int)a[7], (int)a[8], (int)a[9]);
        Assert.InRange((at - now).TotalSeconds, -2, 2);
    }

    [Fact]
    public void StatusBarHidesShowsAndStyles()
    {
        // Hiding sets the window flags; showing clears them, sets the given visibility and sets
        // the status bar color. BarStyle replaces only the visibility.
        StatusBarManager.Show(false, 0);
        Assert.Equal(0x400, AndroidDevice.windowFlags);
        StatusBarManager.Show(true, 0x2000);
        Assert.Equal(0, AndroidDevice.windowFlags);
        Assert.Equal(0x2000, AndroidDevice.systemUiVisibility);
        Assert.Equal(0xffffff, AndroidDevice.statusBarColor);
        StatusBarManager.BarStyle(0x10);
        Assert.Equal(0x10, AndroidDevice.systemUiVisibility);
    }

    /// <summary>The host answers each method with its own name as the result.</summary>
    static void Send(string obj, params string[] methods)
    {
        foreach (string m in methods)
            UnityPlayer.UnitySendMessage(obj, m, m);
    }
}
