// Stand-in for the Android device behind AndroidJavaObject (host hook): installed packages, own
// package, telephony, window, started activities, and the request logs of the Java plugins.
using System.Collections.Generic;
using android.content.pm;

namespace UnityEngine
{
    public static class AndroidDevice
    {
        /// <summary>The app's own package; Reset installs it, version "1.0", with a launcher.</summary>
        public static string packageName;
        /// <summary>What TelephonyManager.getDeviceId answers.</summary>
        public static string deviceId;
        /// <summary>When set, getDeviceId throws a SecurityException with this message.</summary>
        public static string telephonyFailure;
        public static int windowFlags;
        public static int statusBarColor;
        public static int systemUiVisibility;
        /// <summary>The package of every intent given to startActivity, in order.</summary>
        public static readonly List<string> startedActivities = new List<string>();
        internal static readonly List<PackageInfo> s_packages = new List<PackageInfo>();
        static readonly Dictionary<string, JavaPluginState> s_plugins = new Dictionary<string, JavaPluginState>();

        static AndroidDevice()
        {
            Reset();
        }

        /// <summary>Installs a package, or replaces the one of that name.</summary>
        public static void Install(string package, string versionName, bool hasLauncher)
        {
            s_packages.RemoveAll(p => p.packageName == package);
            s_packages.Add(new PackageInfo { packageName = package, versionName = versionName, m_launcher = hasLauncher });
        }

        /// <summary>The request log, getter answers and failure of a plugin, by class name
        /// ("com.elnotor.hxhh.WxSdk", "com.elnotor.hxhh.AliSdk", "JPush.JPushBinding").</summary>
        public static JavaPluginState Plugin(string className)
        {
            JavaPluginState state;
            if (!s_plugins.TryGetValue(className, out state))
                s_plugins[className] = state = new JavaPluginState();
            return state;
        }

        internal static PackageInfo Find(string package)
        {
            return s_packages.Find(p => p.packageName == package);
        }

        internal static void Reset()
        {
            s_packages.Clear();
            packageName = "com.elnotor.hxhh";
            Install(packageName, "1.0", true);
            deviceId = null;
            telephonyFailure = null;
            windowFlags = statusBarColor = systemUiVisibility = 0;
            startedActivities.Clear();
            s_plugins.Clear();
        }
    }

    public sealed class JavaCall
    {
        public readonly string method;
        public readonly object[] args;

        internal JavaCall(string method, object[] args)
        {
            this.method = method;
            this.args = args;
        }

        public override string ToString()
        {
            return method + "(" + string.Join(", ", args) + ")";
        }
    }

    public sealed class JavaPluginState
    {
        public readonly List<JavaCall> calls = new List<JavaCall>();
        /// <summary>What the plain getters answer, by method name (null when unset).</summary>
        public readonly Dictionary<string, string> answers = new Dictionary<string, string>();
        /// <summary>When set, every call throws an AndroidJavaException with this message.</summary>
        public string failure;

        internal string Record(string method, object[] args)
        {
            if (failure != null)
                throw new AndroidJavaException(failure);
            calls.Add(new JavaCall(method, args));
            string answer;
            answers.TryGetValue(method, out answer);
            return answer;
        }
    }

    /// <summary>The base of the plugin stand-ins: each request goes to its class's state.</summary>
    internal abstract class JavaPlugin : JavaObject
    {
        protected string Record(string method, params object[] args)
        {
            return AndroidDevice.Plugin(GetType().FullName).Record(method, args);
        }
    }
}
