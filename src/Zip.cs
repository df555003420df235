/*
 * Wraps SharpZipLib to write a single file or a whole directory tree into a zip archive, and to
 * extract archives from disk or from memory. Each public method reports failure by logging through
 * Debug.LogError and returning false rather than throwing. CompressDir gets its file list and
 * timestamps from GetAllFiles. Both extractors pass every entry's target path through IsInsideDir
 * before writing and skip entries that resolve outside the target folder. Entry paths are joined
 * to the target directory by plain string concatenation.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using SLua;

[CustomLuaClass]
public class Zip
{

    public static bool CompressFile(string FileToZip, string ZipedFile, int CompressionLevel)
    {
        if (!File.Exists(FileToZip))
        {
            Debug.LogError("文件：" + FileToZip + " 没有找到！");
            return false;
        }
        // An empty target yields "<source name without extension>.zip" relative to the working
        // directory. Any other name without a .zip extension gets one appended, so "out/data"
        // becomes "out/data.zip".
        if (ZipedFile == string.Empty)
        {
            ZipedFile = Path.GetFileNameWithoutExtension(FileToZip) + ".zip";
        }
        if (Path.GetExtension(ZipedFile) != ".zip")
        {
            ZipedFile += ".zip";
        }
        int zipPathEnd = ZipedFile.LastIndexOfAny(new char[] { '\\', '/' });
        // Only a separator after index 0 triggers creation, so "out/data.zip" creates "out" while
        // "/a.zip" creates nothing.
        if (zipPathEnd > 0)
        {
            string zipPath = ZipedFile.Substring(0, zipPathEnd);
            if (!Directory.Exists(zipPath))
            {
                Directory.CreateDirectory(zipPath);
            }
        }

        // The entry name is the part after the last slash or backslash; with neither,
        // LastIndexOfAny gives -1 and the whole string is used.
        string fileName = FileToZip.Substring(FileToZip.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        FileStream fs = new FileStream(FileToZip, FileMode.Open, FileAccess.Read);
        FileStream zip;
        try
        {
            zip = File.Create(ZipedFile);
        }
        catch (Exception ex)
        {
            fs.Close();
            Debug.LogError(ex.Message);
            return false;
        }

        ZipOutputStream zop = new ZipOutputStream(zip);
        ZipEntry entry = new ZipEntry(fileName);  
        zop.PutNextEntry(entry);
        // The level is set after the entry is opened and before any data is written.
        zop.SetLevel(CompressionLevel);
        byte[] buffer = new byte[2048];
        // The first 2048-byte chunk is written before the loop, which runs until the running byte
        // count reaches the file length; a 5000-byte file takes reads of 2048, 2048 and 904.
        int read = fs.Read(buffer, 0, buffer.Length);
        zop.Write(buffer, 0, read);
        try
        {
            while (read < fs.Length)
            {
                int n = fs.Read(buffer, 0, buffer.Length);
                zop.Write(buffer, 0, n);
                read += n;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
            return false;
        }
        finally
        {
            // Finish writes the archive's central directory; Close then closes the underlying zip
            // file stream as well.
            zop.Finish();
            zop.Close();
            fs.Close();
        }
        return true;
    }

    public static bool CompressDir(string DirToZip, string ZipedFile, int CompressionLevel)
    {

        if (!Directory.Exists(DirToZip))
        {
            Debug.LogError("目录：" + DirToZip + " 没有找到！");
            return false;
        }
        if (ZipedFile == string.Empty)
        {
            // With no target given, the zip is written beside the folder as "<folder>.zip".
            ZipedFile = DirToZip.TrimEnd('\\', '/') + ".zip";
        }
        try
        {
            // Disposing the ZipOutputStream at the end of the using block completes the archive.
            using (ZipOutputStream s = new ZipOutputStream(File.Create(ZipedFile)))
            {
                s.SetLevel(CompressionLevel);
                Crc32 crc = new Crc32();
                Hashtable filesTable = GetAllFiles(DirToZip);
                foreach (DictionaryEntry d in filesTable)
                {
                    // Each file is read whole into a buffer of its own length.
                    FileStream fs = File.OpenRead(d.Key.ToString());
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    string fileName = d.Key.ToString();
                    // Entry names are the full path with the first DirToZip.Length characters
                    // removed, so with DirToZip "/data/pack" the file "/data/pack/sub/a.txt" is
                    // stored as "/sub/a.txt".
                    fileName = fileName.Substring(DirToZip.Length);
                    ZipEntry entry = new ZipEntry(fileName);
                    entry.DateTime = (DateTime)d.Value;
                    entry.Size = fs.Length;
                    fs.Close();
                    // Reset clears the previous file's checksum; the CRC and size are set on the
                    // entry before PutNextEntry.
                    crc.Reset();
                    crc.Update(buffer);
                    entry.Crc = crc.Value;
                    s.PutNextEntry(entry);
                    s.Write(buffer, 0, buffer.Length);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
            return false;
        }
        return true;

    }
    public static bool UncompressFile(string zipFilePath, string unZipDir)
    {
        // 如果解压后的目录为空, 则默认解压到与zip文件同名的目录
        if (string.IsNullOrEmpty(zipFilePath))
        {
            Debug.LogError("压缩文件不能为空！");
            return false;
        }
        if (!File.Exists(zipFilePath))
        {
            Debug.LogError("压缩文件不存在！");
            return false;
        }
        if (string.IsNullOrEmpty(unZipDir))
        {
            // For example "/d/pkg.zip" gives "/d/pkg".
            unZipDir = zipFilePath.Replace(Path.GetFileName(zipFilePath), Path.GetFileNameWithoutExtension(zipFilePath));
        }
        // The trailing slash lets entry names be appended directly and gives IsInsideDir a root
        // ending in a separator, so a sibling such as "/d/pkg2/x" fails the prefix test for
        // "/d/pkg/".
        if (!unZipDir.EndsWith("/"))
            unZipDir += "/";
        if (!Directory.Exists(unZipDir))
        {
            Directory.CreateDirectory(unZipDir);
        }

        try
        {
            using (ZipInputStream zipInput = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                ZipEntry zipEntry;
                while ((zipEntry = zipInput.GetNextEntry()) != null)
                {
                    // An escaping entry is logged and skipped; extraction continues with the next
                    // entry.
                    if (!IsInsideDir(unZipDir, unZipDir + zipEntry.Name))
                    {
                        Debug.LogError("zip entry outside target directory: " + zipEntry.Name);
                        continue;
                    }
                    string directory = Path.GetDirectoryName(zipEntry.Name);
                    string fileName = Path.GetFileName(zipEntry.Name);
                    if (directory.Length > 0)
                    {
                        Directory.CreateDirectory(unZipDir + directory);
                    }
                    // Entries with an empty file name are directory entries and only produce the
                    // folder created above.
                    if (fileName != string.Empty)
                    {
                        string filePath = unZipDir +zipEntry.Name;
                        using (FileStream streamWriter = File.Create(filePath))
                        {
                            int size = 2048;
                            byte[] bytes = new byte[2048];
                            while (true)
                            {
                                // Read returns 0 at the end of the current entry, not of the whole
                                // archive, so each loop copies exactly one entry.
                                size = zipInput.Read(bytes, 0, bytes.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(bytes, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
            return false;
        }
        return true;

    }


    /// <summary>
    /// Unlike UncompressFile, this method neither creates unZipDir nor adds a trailing slash to it.
    /// Callers must pass a folder path ending in a separator for the joined paths to land inside
    /// it.
    /// </summary>
    public static bool UncompressBytes(byte[] buffer, string unZipDir)
    {
        try
        {
            MemoryStream ms = new MemoryStream(buffer);
            using (ZipInputStream zipInput = new ZipInputStream(ms))
            {
                ZipEntry zipEntry;
                while ((zipEntry = zipInput.GetNextEntry()) != null)
                {
                    if (!IsInsideDir(unZipDir, unZipDir + zipEntry.Name))
                    {
                        Debug.LogError("zip entry outside target directory: " + zipEntry.Name);
                        continue;
                    }
                    string directory = Path.GetDirectoryName(zipEntry.Name);
                    string fileName = Path.GetFileName(zipEntry.Name);
                    if (directory.Length > 0)
                    {
                        Directory.CreateDirectory(unZipDir + directory);
                    }
                    if (!directory.EndsWith("/"))
                        directory += "/";
                    if (fileName != string.Empty)
                    {
                        using (FileStream streamWriter = File.Create(unZipDir + zipEntry.Name))
                        {
                            int size = 2048;
                            byte[] bytes = new byte[2048];
                            while (true)
                            {
                                size = zipInput.Read(bytes, 0, bytes.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(bytes, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
            return false;
        }
        return true;
    }


    private static bool IsInsideDir(string baseDir, string path)
    {
        // An empty base resolves to the working directory plus a separator; otherwise the full
        // path is used as given, trailing separator included.
        string root = string.IsNullOrEmpty(baseDir)
            ? Path.GetFullPath(".") + Path.DirectorySeparatorChar
            : Path.GetFullPath(baseDir);
        // This is an ordinal prefix test on resolved paths: with base "/out/", entry "../x"
        // resolves to "/x" and is rejected.
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    private static Hashtable GetAllFiles(string dir)
    {
        Hashtable filesTable = new Hashtable();
        DirectoryInfo fileDire = new DirectoryInfo(dir);
        // A missing directory throws; inside CompressDir that exception is logged and turned into
        // false.
        if (!fileDire.Exists)
        {
            throw new System.IO.FileNotFoundException("目录:" + fileDire.FullName + "没有找到!");
        }
        // Keys are full paths and values are last-write times, and .meta files are left out.
        // Hashtable order is unspecified, so entries are not written in directory order.
        foreach (var file in fileDire.GetFiles("*.*", SearchOption.AllDirectories))
        {
            if (file.FullName.EndsWith(".meta"))
                continue;
            filesTable.Add(file.FullName, file.LastWriteTime);

        }
        return filesTable;
    }

}
