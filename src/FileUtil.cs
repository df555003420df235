using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using System.IO.IsolatedStorage;
using SLua;
using System.Diagnostics;

#if UNITY_EDITOR
using UnityEditor;
#endif

[CustomLuaClass]
public class FileUtil : ScriptableObject
{
    public static byte[] ReadFile (string fullPath)
    {
        if (!File.Exists(fullPath))
        {
            return null;
        }

        using (FileStream bridgeFileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
        {
            // 读取到内存二进制数据
            byte[] bridgeFileBody = new byte[bridgeFileStream.Length];
            bridgeFileStream.Read(bridgeFileBody, 0, bridgeFileBody.Length);

            bridgeFileStream.Close();

            return bridgeFileBody;
        }
    }

    public static void WriteFile(byte[] bytes, string fullPath)
    {
        MakeDir(fullPath);
        using (FileStream bridgeFileStream = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.Write))
        {
            bridgeFileStream.Seek(0, SeekOrigin.Begin);
            bridgeFileStream.SetLength(bytes.Length);
            bridgeFileStream.Write(bytes, 0, bytes.Length);
            bridgeFileStream.Close();
        }
    }

    public static bool ExistsFile(string szPath)
    {
        return File.Exists(szPath);
    }

    public static bool ExistsDir(string szPath)
    {
        return Directory.Exists(szPath);
    }

    public static bool MakeDir(string szPath)
    {
        if (string.IsNullOrEmpty(szPath))
        {
            return false;
        }
        try
        {
            // 是传文件名
            szPath = Path.GetDirectoryName(szPath);

            if (!Directory.Exists(szPath))
            {
                Directory.CreateDirectory(szPath);
            }
        }
        catch (Exception)
        {
            UnityEngine.Debug.LogError("can not make directory from path: " + szPath);
            return false;
        }
        return true;
    }

    public static string GetFileMD5(string fullPath)
    {
        if (!File.Exists(fullPath))
        {
            return string.Empty;
        }

        try
        {
            Stream fileStream = File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);

            MD5CryptoServiceProvider md5Prv = new MD5CryptoServiceProvider();
            
            int BufferBlock = 1024 * 1024;
            byte[] buffer = new byte[BufferBlock];
            byte[] bOut = new byte[BufferBlock];
            int count = 0;
            while ((count = fileStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                md5Prv.TransformBlock(buffer, 0, count, bOut, 0);
            }
            md5Prv.TransformFinalBlock(buffer, 0, 0);

            string sResultMd5 = BitConverter.ToString(md5Prv.Hash);
            md5Prv.Clear();
            fileStream.Close();

            sResultMd5 = sResultMd5.Replace("-", string.Empty).ToLower();
            return sResultMd5;
        }
        catch (Exception)
        {
            Console.WriteLine("get file md5 failed !");
            return string.Empty;
        }
    }

    public static string FileToBase64(string fullPath)
    {
        if(!File.Exists(fullPath))
        {
            UnityEngine.Debug.LogError("file not exists ");
            return string.Empty;
        }

        FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
        byte[] bytes = new byte[fs.Length];
        fs.Seek(0, SeekOrigin.Begin);
        fs.Read(bytes, 0, bytes.Length);
        fs.Close();
        fs.Dispose();

        string base64 = Convert.ToBase64String(bytes);
        return base64;
    }

    public static bool Base64ToFile(string base64, string fullPath)
    {
        if (string.IsNullOrEmpty(base64) || string.IsNullOrEmpty(fullPath))
        {
            UnityEngine.Debug.LogError("can not write file from null base64 data or null path");
            return false;
        }
        try
        {
            byte[] bytes = Convert.FromBase64String(base64);
            using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush();
                fs.Close();
                fs.Dispose();
            }
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogError(e.Message);
            return false;
        }
        return true;
    }

    public static string ImageToBase64(string fullPath)
    {
        if (!File.Exists(fullPath))
        {
            UnityEngine.Debug.LogError("file not exists ");
            return string.Empty;
        }

        FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
        byte[] bytes = new byte[fs.Length];
        fs.Seek(0, SeekOrigin.Begin);
        fs.Read(bytes, 0, bytes.Length);
        fs.Close();
        fs.Dispose();

        string base64 = Convert.ToBase64String(bytes);
        return base64;
    }

    // 获取文件夹的字节大小
    // ###此方法会非常占用cpu资源时间###
    public static long GetDirByteSize(string dirPath)
    {
        if (!Directory.Exists(dirPath))
        {
            return 0;
        }
        long byteSize = 0;
        DirectoryInfo d = new DirectoryInfo(dirPath);
        // 目录下的所有文件
        foreach (FileInfo fi in d.GetFiles())
        {
            byteSize += fi.Length;
        }
        // 子目录文件
        DirectoryInfo[] dis = d.GetDirectories();
        if (dis.Length > 0)
        {
            for (int i = 0; i < dis.Length; i++)
            {
                byteSize += GetDirByteSize(dis[i].FullName);
            }
        }
        return byteSize;
    }

    public static bool ForeachDir(string dirPath, Action<string, long> onFound, Action onFinish)
    {
        if (!Directory.Exists(dirPath))
        {
            if(onFinish != null)
            {
                onFinish();
            }
            return false;
        }
        long byteSize = 0;
        DirectoryInfo d = new DirectoryInfo(dirPath);
        // 目录下的所有文件
        foreach (FileInfo fi in d.GetFiles())
        {
            byteSize += fi.Length;
            if(onFound != null)
            {
                onFound(fi.Name, fi.Length);
            }
        }
        // 子目录文件
        DirectoryInfo[] dis = d.GetDirectories();
        if (dis.Length > 0)
        {
            for (int i = 0; i < dis.Length; i++)
            {
                ForeachDir(dis[i].FullName, onFound, null);
            }
        }

        if(onFinish != null)
        {
            onFinish();
        }

        return true;
    }

    /// <summary>
    /// 清空文件
    /// </summary>
    /// <param name="dirPath">文件夹路径</param>
    public static bool CleanDir(string dirPath)
    {
        if (!Directory.Exists(dirPath))
        {
            return false;
        }

        try
        {
            DirectoryInfo d = new DirectoryInfo(dirPath);
            FileSystemInfo[] fileInfos = d.GetFileSystemInfos();
            foreach (FileSystemInfo fileInfo in fileInfos)
            {
                if (fileInfo is DirectoryInfo)
                {
                    // 删除文件夹
                    DirectoryInfo dir = new DirectoryInfo(fileInfo.FullName);
                    dir.Delete(true);
                }
                else
                {
                    // 删除文件
                    File.Delete(fileInfo.FullName);
                }
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex.Message);
            return false;
        }
        return true;
    }

    //删除文件夹及其下的文件
    public static bool DeleteDir(string dirPath)
    {
        if (!Directory.Exists(dirPath))
        {
            return false;
        }
        try
        {
            DirectoryInfo d = new DirectoryInfo(dirPath);
            d.Delete(true);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex.Message);
            return false;
        }
        return true;
    }

    //删除单个文件
    public static bool DeleteFile(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            File.Delete(path);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex.Message);
            return false;
        }

        return true;
    }

    // 获得上一级文件夹的名称等
    public static string GetLastFolderFormPath(string path)
    {
        if(string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }
        // 取得倒数第二个/的索引
        int start = path.LastIndexOf("/");
        if (start < 0)
        {
            return string.Empty;
        }
        // 倒数字符串
        string right1 = path.Substring(0, start);
        // 取得倒数第三个/的索引
        int start2 = right1.LastIndexOf("/") + 1;
        // 路径
        string path2 = right1.Substring(start2, start - start2);
        return path2;
    }
}
