// Stand-ins for the Android Java classes that the C# code reaches: UnityPlayer, the activity,
// package manager, intents, telephony, window and view. Their state is AndroidDevice's.
using System.Collections.Generic;
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayer : JavaObject
    {
        public static JavaObject currentActivity { get { return android.app.Activity.s_current; } }

        /// <summary>How Java answers C#: GameObject.Find(obj).SendMessage(method, arg).</summary>
        public static void UnitySendMessage(string obj, string method, string arg)
        {
            // Unity queues a message from Java and delivers it on the main thread later; this stub
            // finds the object and calls SendMessage at once, on the calling thread.
            GameObject go = GameObject.Find(obj);
            if (go == null)
                Debug.LogError("SendMessage: object " + obj + " not found!");
            else
                go.SendMessage(method, arg);
        }
    }
}

namespace android.app
{
    using android.content;
    using android.content.pm;

    internal class Activity : JavaObject
    {
        internal static readonly Activity s_current = new Activity();
        public const string TELEPHONY_SERVICE = "phone";

        public PackageManager getPackageManager() { return new PackageManager(); }
        public string getPackageName() { return AndroidDevice.packageName; }
        public void startActivity(Intent intent) { AndroidDevice.startedActivities.Add(intent.m_package); }
        public android.view.Window getWindow() { return new android.view.Window(); }

        [System.ThreadStatic] static bool t_onUiThread;

        /// <summary>Runs the action as the UI thread: the window and its views refuse changes made elsewhere.</summary>
        public void runOnUiThread(AndroidJavaRunnable action)
        {
            // Android posts the action to the UI thread when called from another thread; here it
            // runs at once on the caller, which counts as the UI thread only until it returns.
            bool was = t_onUiThread;
            t_onUiThread = true;
            try
            {
                action();
            }
            finally
            {
                t_onUiThread = was;
            }
        }

        internal static void CheckUiThread()
        {
            if (!t_onUiThread)
                throw new AndroidJavaException("android.view.ViewRootImpl$CalledFromWrongThreadException: Only the original thread that created a view hierarchy can touch its views.");
        }

        public object getSystemService(string name)
        {
            // Any name but "phone" gives null here, where Android returns the matching system
            // service.
            return name == TELEPHONY_SERVICE ? new android.telephony.TelephonyManager() : null;
        }
    }
}

namespace android.content
{
    internal class Intent : JavaObject
    {
        internal string m_package;
    }
}

namespace android.content.pm
{
    internal class PackageInfo : JavaObject
    {
        public string packageName;
        public string versionName;
        internal bool m_launcher;
    }

    internal class PackageManager : JavaObject
    {
        public Intent getLaunchIntentForPackage(string packageName)
        {
            PackageInfo p = AndroidDevice.Find(packageName);
            return p != null && p.m_launcher ? new Intent { m_package = packageName } : null;
        }

        public PackageInfo getPackageInfo(string packageName, int flags)
        {
            PackageInfo p = AndroidDevice.Find(packageName);
            if (p == null)
                throw new AndroidJavaException("android.content.pm.PackageManager$NameNotFoundException: " + packageName);
            return p;
        }

        public java.util.ArrayList getInstalledPackages(int flags)
        {
            return new java.util.ArrayList(AndroidDevice.s_packages.ToArray());
        }
    }
}

namespace android.telephony
{
    internal class TelephonyManager : JavaObject
    {
        public string getDeviceId()
        {
            if (AndroidDevice.telephonyFailure != null)
                throw new AndroidJavaException("java.lang.SecurityException: " + AndroidDevice.telephonyFailure);
            return AndroidDevice.deviceId;
        }
    }
}

namespace android.view
{
    internal class Window : JavaObject
    {
        public void addFlags(int flags) { android.app.Activity.CheckUiThread(); AndroidDevice.windowFlags |= flags; }
        public void clearFlags(int flags) { android.app.Activity.CheckUiThread(); AndroidDevice.windowFlags &= ~flags; }
        public void setStatusBarColor(int color) { android.app.Activity.CheckUiThread(); AndroidDevice.statusBarColor = color; }
        public View getDecorView() { return new View(); }
    }

    internal class View : JavaObject
    {
        public void setSystemUiVisibility(int visibility) { android.app.Activity.CheckUiThread(); AndroidDevice.systemUiVisibility = visibility; }
    }
}

namespace java.util
{
    internal class ArrayList : JavaObject
    {
        readonly object[] m_items;

        internal ArrayList(object[] items)
        {
            m_items = items;
        }

        public int size() { return m_items.Length; }

        public object get(int index)
        {
            if (index < 0 || index >= m_items.Length)
                throw new AndroidJavaException("java.lang.IndexOutOfBoundsException: Index: " + index + ", Size: " + m_items.Length);
            return m_items[index];
        }
    }
}
