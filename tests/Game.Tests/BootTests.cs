/*
 * Boots ExampleGame in local-package and network-package modes and checks that it either reaches
 * Main or stops with a message in AppInit's log while Main stays unentered. The network cases
 * write the packages and a config.xml of their MD5 digests into a folder under
 * Application.dataPath, serve it with HttpServer, and map the package host name to that server.
 * Cases that boot from local packages write them to streamingAssetsPath first.
 */
using System.IO;
using Servers;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class BootTests : WorldTest
{
    static string Local { get { return Application.streamingAssetsPath; } }

    /// <summary>
    /// Starts the game, runs one frame so the boot scene exists, then returns the AppInit found in
    /// it.
    /// </summary>
    static AppInit Boot(DebugPackage mode)
    {
        ExampleGame.Start(mode);
        Frames(1);
        return Object.FindObjectOfType<AppInit>();
    }

    /// <summary>AppInit's log once it has one; Main must not have been entered.</summary>
    static string Failure(AppInit app)
    {
        Until(() => app.Log.text != string.Empty);
        // The thirty extra frames give the boot code room to go on into Main by mistake before the
        // assertion checks that it did not.
        Frames(30);
        Assert.False(ExampleGame.MainStarted());
        return app.Log.text;
    }

    static bool Downloaded(string pkg)
    {
        return HttpDownloader.GetDownloadedFile("Main/" + pkg, out _);
    }

    /// <summary>The package server at www.appserver.example: the packages and their config.xml,
    /// where sceneMd5 (if given) replaces scene.pkg's MD5.</summary>
    static HttpServer Server(string sceneMd5 = null)
    {
        string root = Path.Combine(Application.dataPath, "server");
        string dir = Path.Combine(root, "download/TBK", ExampleGame.ResVersion, "android");
        ExampleGame.WritePackages(dir);
        dir = Path.Combine(dir, "Main");
        // The listing pairs scene.pkg and asset.pkg with their digests; a sceneMd5 argument makes
        // the listed digest disagree with the served scene.pkg, so the download cannot be
        // verified.
        File.WriteAllText(Path.Combine(dir, "config.xml"), string.Format("<root><file name=\"scene.pkg\" md5=\"{0}\"/><file name=\"asset.pkg\" md5=\"{1}\"/></root>",
            sceneMd5 ?? FileUtil.GetFileMD5(Path.Combine(dir, "scene.pkg")), FileUtil.GetFileMD5(Path.Combine(dir, "asset.pkg"))));
        var server = new HttpServer(root);
        server.Start();
        UnityWebRequest.MapHost("www.appserver.example", server.baseUrl);
        return server;
    }

    [Fact]
    public void BootFromLocalPackagesFillsTheBarAndEntersMain()
    {
        ExampleGame.WritePackages(Local);
        AppInit app = Boot(DebugPackage.LocalPKG);
        float width = 0;
        // The bar width is sampled on every frame while AppInit still exists, because entering
        // Main destroys it; the last sample is the bar's final width.
        Until(() =>
        {
            if (app)
                width = app.LoadingBar.rectTransform.sizeDelta.x;
            return ExampleGame.MainStarted();
        });
        Assert.Equal(600, width);
        Assert.False(app);
        Assert.Null(GameObject.Find("Canvas"));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("not a zip")]
    public void BootWithoutUsableAssetPackageFailsToLoad(string asset)
    {
        ExampleGame.WritePackages(Local);
        string path = Path.Combine(Local, "Main/asset.pkg");
        File.Delete(path);
        if (asset != null)
            File.WriteAllText(path, asset);
        // A missing asset.pkg and one holding plain text must both end in the same load-failure
        // text.
        Assert.Equal("加载失败", Failure(Boot(DebugPackage.LocalPKG)));
    }

    [Fact]
    public void NetworkBootDownloadsVerifiedPackagesAndEntersMain()
    {
        using (Server())
        {
            Boot(DebugPackage.NetworkPKG);
            Until(ExampleGame.MainStarted);
            Assert.True(Downloaded("scene.pkg") && Downloaded("asset.pkg"));
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void NetworkBootLoadsLocalPackagesWhenUpToDateOrServerUnreachable(bool serverUp)
    {
        ExampleGame.WritePackages(Local);
        // A using statement accepts null, so with serverUp false no server runs and the package
        // host has no mapping.
        using (HttpServer server = serverUp ? Server() : null)
        {
            if (serverUp)
                File.Copy(Path.Combine(Application.dataPath, "server/download/TBK", ExampleGame.ResVersion, "android/Main/config.xml"), Path.Combine(Local, "Main/config.xml"));
            Boot(DebugPackage.NetworkPKG);
            Until(ExampleGame.MainStarted);
            Assert.False(Downloaded("scene.pkg") || Downloaded("asset.pkg"));
        }
    }

    [Fact]
    public void NetworkBootWithWrongMd5FailsToUpdate()
    {
        // This fixed digest differs from scene.pkg's, so the update must end in the update-failure
        // text.
        using (Server("0123456789abcdef0123456789abcdef"))
            Assert.Equal("更新失败", Failure(Boot(DebugPackage.NetworkPKG)));
    }
}
