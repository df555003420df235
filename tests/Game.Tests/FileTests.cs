/*
 * Tests the FileUtil and Zip helpers in Application.persistentDataPath. The first case writes,
 * hashes, encodes, walks, sizes and removes a small tree, then checks that each helper returns
 * null, empty or false once that tree is gone. The zip cases cover compression levels, default
 * output names, extraction into derived folders, skipping of .meta files and of entries that climb
 * out of the target, and refusal of missing sources.
 */
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;
using static FileUtil;
using static Zip;

public class FileTests : WorldTest
{
    static string P(string name) { return Path.Combine(Application.persistentDataPath, name); }

    [Fact]
    public void FileUtilWritesReadsMeasuresAndCleansFiles()
    {
        string a = P("d/sub/a.txt"), b = P("d/b.txt");
        WriteFile(new byte[5], a);
        // The second write replaces the first rather than appending, so a.txt holds 2 bytes; the
        // first write also creates d/sub.
        WriteFile(new byte[2], a);
        Assert.Equal(2, ReadFile(a).Length);
        Assert.True(ExistsFile(a) && MakeDir(P("e/x")) && ExistsDir(P("e")));
        File.WriteAllText(b, "abc");
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", GetFileMD5(b));
        // Both helpers give the base64 of the raw bytes, and the two results are concatenated.
        Assert.Equal("YWJjYWJj", FileToBase64(b) + ImageToBase64(b));
        // The eight-character input with two pad signs decodes to 4 bytes, so d holds 2 + 3 + 4 =
        // 9 bytes.
        Assert.True(Base64ToFile("aGV5IQ==", P("d/c.txt")));
        long found = 0;
        string ends = "";
        // The per-file callback adds each size and the end callback runs once, after all files,
        // recording 9.
        Assert.True(ForeachDir(P("d"), (n, s) => found += s, () => ends += found + ";"));
        Assert.Equal((9L, 9L, "9;"), (found, GetDirByteSize(P("d")), ends));
        Assert.Equal("sub", GetLastFolderFormPath(a));
        Assert.True(DeleteFile(a) && !ExistsFile(a));
        Assert.True(CleanDir(P("d")) && Directory.GetFileSystemEntries(P("d")).Length == 0);
        Assert.True(DeleteDir(P("d")) && !ExistsDir(P("d")));

        bool finished = false;
        Assert.Null(ReadFile(a));
        Assert.Equal("", GetFileMD5(a) + FileToBase64(a) + ImageToBase64(a) + GetLastFolderFormPath(""));
        // ForeachDir on a missing folder returns false but still runs the end callback, and a null
        // per-file callback is accepted.
        Assert.False(GetDirByteSize(P("d")) != 0 || ForeachDir(P("d"), null, () => finished = true) || !finished);
        Assert.False(MakeDir("") || CleanDir(P("d")) || DeleteDir(P("d")) || DeleteFile(a));
        Assert.False(Base64ToFile("no base64!", b) || Base64ToFile("", b) || File.Exists(b));
    }

    [Fact]
    public void ZipCompressesFilesAndFoldersAndExtractsThem()
    {
        string old = Directory.GetCurrentDirectory();
        // The relative names below resolve against the current folder, which finally restores.
        Directory.SetCurrentDirectory(Application.persistentDataPath);
        try
        {
            File.WriteAllText("a.txt", new string('x', 10000));
            // An empty name makes a.zip beside the source and "b" makes b.zip; level 0 stores the
            // data, so it exceeds 10000 bytes, while level 9 fits in 500.
            Assert.True(CompressFile("a.txt", "", 9) && CompressFile("a.txt", "b", 0));
            Assert.True(new FileInfo("a.zip").Length < 500 && new FileInfo("b.zip").Length > 10000);
            // A null destination extracts into a folder named after the archive.
            Assert.True(UncompressFile("a.zip", null) && new FileInfo("a/a.txt").Length == 10000);
        }
        finally
        {
            Directory.SetCurrentDirectory(old);
        }
        WriteFile(new byte[3], P("d/sub/y"));
        File.WriteAllText(P("d/x.meta"), "m");
        Assert.True(CompressDir(P("d"), P("pack.zip"), 5) && UncompressFile(P("pack.zip"), ""));
        // CompressDir leaves out .meta files, and the empty destination extracts into pack beside
        // pack.zip.
        Assert.True(File.Exists(P("pack/sub/y")) && !File.Exists(P("pack/x.meta")));
        Assert.True(UncompressBytes(File.ReadAllBytes(P("pack.zip")), P("a/")) && File.Exists(P("a/sub/y")));
        // An empty output name gives d.zip next to the folder.
        Assert.True(CompressDir(P("d"), "", 5) && File.Exists(P("d.zip")));
        File.WriteAllText(P("notes.txt"), "n");
        // The missing folder new is created for the archive.
        Assert.True(CompressFile(P("notes.txt"), P("new/n.zip"), 5) && UncompressFile(P("new/n.zip"), P("out")));
        Assert.True(File.Exists(P("out/notes.txt")));
    }

    [Fact]
    public void ZipSkipsEntriesThatClimbOutAndRefusesMissingSources()
    {
        using (var zip = ZipFile.Open(P("evil.zip"), ZipArchiveMode.Create))
        {
            zip.CreateEntry("../evil.txt");
            zip.CreateEntry("ok.txt");
        }
        // The entry ../evil.txt is skipped without failing the whole extraction.
        Assert.True(UncompressFile(P("evil.zip"), P("t")) && File.Exists(P("t/ok.txt")) && !File.Exists(P("evil.txt")));
        Assert.False(CompressFile(P("no"), P("n"), 5) || CompressDir(P("no"), P("n.zip"), 5));
        Directory.CreateDirectory(P("busy.zip"));
        // A folder standing at the output path makes compression fail.
        Assert.False(CompressFile(P("evil.zip"), P("busy.zip"), 5));
        Assert.False(UncompressFile(P("no.zip"), null) || UncompressFile(null, null));
    }
}
