// Stand-in for Unity's Application, PlayerPrefs, clipboard, JsonUtility, SystemInfo and Android
// permissions: folders under a temporary root, settings and user answers held in memory for the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android
    }

    [Flags]
    public enum UserAuthorization
    {
        WebCam = 1
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        static string s_root;
        static string s_dataPath;
        static string s_streamingAssetsPath;
        static string s_persistentDataPath;

        /// <summary>Default folders: Assets, Assets/StreamingAssets and Persistent under a fresh
        /// temporary root; the host may set any of them.</summary>
        public static string dataPath
        {
            get { return s_dataPath ?? Default("Assets"); }
            set { s_dataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return s_streamingAssetsPath ?? Default("Assets/StreamingAssets"); }
            set { s_streamingAssetsPath = value; }
        }

        public static string persistentDataPath
        {
            get { return s_persistentDataPath ?? Default("Persistent"); }
            set { s_persistentDataPath = value; }
        }

        /// <summary>
        /// This is Android whatever the host runs on, and isPlaying below is always true, unlike
        /// Unity, which reports the real platform and play state.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// Starts at 0 and goes back to 0 on Reset, where Unity starts at -1.
        /// </summary>
        public static int targetFrameRate { get; set; }

        /// <summary>Host hook: the address last given to OpenURL.</summary>
        public static string openedURL { get; private set; }

        /// <summary>Host hook: what the user grants when asked for authorisation.</summary>
        public static UserAuthorization userAuthorization { get; set; }

        /// <summary>Set by the host.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url)
        {
            openedURL = url;
        }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            // Shows nothing and ignores mode; HasUserAuthorization later reports only what the
            // host put in userAuthorization.
            return new FrameOperation();
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return (userAuthorization & mode) == mode;
        }

        public static void LoadLevel(string name)
        {
            SceneManager.LoadScene(name);
        }

        static string Default(string folder)
        {
            if (s_root == null)
            {
                // Unlike Unity's fixed folders, the default ones are made on first read under a
                // fresh temporary folder, which is deleted at process exit.
                s_root = Path.Combine(Path.GetTempPath(), "unity-" + Guid.NewGuid().ToString("N"));
                string root = s_root;
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Delete(root);
            }
            string path = Path.Combine(s_root, folder);
            Directory.CreateDirectory(path);
            return path;
        }

        static void Delete(string root)
        {
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Clears the state of the application, networking, asset and scene stand-ins.</summary>
        internal static void Reset()
        {
            if (s_root != null)
                Delete(s_root);
            s_root = s_dataPath = s_streamingAssetsPath = s_persistentDataPath = null;
            targetFrameRate = 0;
            openedURL = null;
            userAuthorization = 0;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.s_values.Clear();
            GUIUtility.systemCopyBuffer = null;
            Android.Permission.s_granted.Clear();
            UnityWebRequest.ResetHosts();
            Resources.s_registered.Clear();
            SceneManager.s_scenes.Clear();
        }
    }

    /// <summary>An operation that is done on the next frame.</summary>
    internal sealed class FrameOperation : AsyncOperation
    {
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for this process, where Unity saves them to disk.
        /// </summary>
        internal static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static void SetString(string key, string value) { s_values[key] = value; }
        public static void SetInt(string key, int value) { s_values[key] = value; }
        public static void SetFloat(string key, float value) { s_values[key] = value; }

        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return s_values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain property, not the system clipboard that Unity reads and writes.
        /// </summary>
        public static string systemCopyBuffer { get; set; }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, s_options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>A hex id derived from the machine name, stable across runs.</summary>
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
        }
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        internal static readonly HashSet<string> s_granted = new HashSet<string>();

        public static bool HasUserAuthorizedPermission(string permission)
        {
            return s_granted.Contains(permission);
        }

        /// <summary>The user grants every request.</summary>
        public static void RequestUserPermission(string permission)
        {
            s_granted.Add(permission);
        }
    }
}
