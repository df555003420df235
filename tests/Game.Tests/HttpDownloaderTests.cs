/*
 * Starts a local HTTP server over a folder holding two package files and drives
 * HttpDownloader.DownloadArray against it. The first run expects result 0, progress 1, and both
 * files saved where GetDownloadedFile and GetDownloadPath find them. The second run changes
 * a.pkg's save name and expected checksum, then expects -1 with nothing recorded under the new
 * name.
 */
using System.IO;
using Servers;
using UnityEngine;
using Xunit;

public class HttpDownloaderTests : WorldTest
{
    [Fact]
    public void DownloadsVerifiesAndFindsPackages()
    {
        string folder = Path.Combine(Application.dataPath, "server");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "a.pkg"), "first");
        File.WriteAllText(Path.Combine(folder, "b.pkg"), "second");
        using (var server = new HttpServer(folder))
        {
            server.Start();
            var files = new[]
            {
                new HttpFileInfo { url = server.baseUrl + "/a.pkg", saveFile = "Main/a.pkg", verifyMD5 = "8B04D5E3775D298E78455EFC5CA404D5" },
                new HttpFileInfo { url = server.baseUrl + "/b.pkg", saveFile = "Main/b.pkg" },
            };
            float progress = 0;
            // Result starts at 1, which the finish callback is not expected to send, so Until
            // waits for 0 or -1.
            int result = 1;
            HttpDownloader.Instance().DownloadArray(files, p => progress = p, r => result = r);
            Until(() => result != 1);
            Assert.Equal(0, result);
            Assert.Equal(1f, progress);
            Assert.Equal("second", File.ReadAllText(UnityUtil.GetDownloadPath("Main/b.pkg")));

            string path;
            Assert.True(HttpDownloader.GetDownloadedFile("Main/a.pkg", out path));
            Assert.Equal("first", File.ReadAllText(path));

            // Only the first entry changes; b.pkg is fetched again unchanged, yet the whole run
            // must still report -1.
            files[0].saveFile = "Main/c.pkg";
            files[0].verifyMD5 = "00000000000000000000000000000000";
            result = 1;
            HttpDownloader.Instance().DownloadArray(files, null, r => result = r);
            Until(() => result != 1);
            Assert.Equal(-1, result);
            Assert.False(HttpDownloader.GetDownloadedFile("Main/c.pkg", out path));
        }
    }
}
