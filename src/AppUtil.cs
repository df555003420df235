/*
 * Static helpers, exposed to Lua through SLua, that reach the Android activity through Unity's
 * Java bridge to launch other apps, read this app's package name and version, get a device
 * identifier and check installed packages. Each method except OpenMarket works through the current
 * Unity activity, and all but IsInstalled get it from the lazily filled static cache. OpenApp,
 * GetDeviceId and IsInstalled turn Java-side exceptions into false or a fallback value, while the
 * package-name and version getters let exceptions propagate.
 */
using UnityEngine;
using SLua;
using System;

[CustomLuaClass]
public class AppUtil
{
    /// <summary>
    /// Filled on the first GetUnityActivity call and never reset, so every later call returns the
    /// same activity object.
    /// </summary>
    static AndroidJavaObject m_UnityActivity = null;

    public static AndroidJavaObject GetUnityActivity()
    {
        if (m_UnityActivity == null)
        {
            AndroidJavaClass playerclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_UnityActivity = playerclass.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return m_UnityActivity;
    }

    public static bool OpenApp(string packageName)
    {
        AndroidJavaObject curActivity = GetUnityActivity();
        AndroidJavaObject packageManager = curActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject launchIntent = null;
        try
        {
            launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", packageName);//报空
        }
        catch (Exception e)
        {
            return false;
        }
        // getLaunchIntentForPackage yields null for a package that is not installed or has no
        // launchable entry, and that case ends as false.
        if (launchIntent != null)
        {
            try
            {
                curActivity.Call("startActivity", launchIntent);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        return false;
    }

    // get package name
    public static string GetPackageName()
    {
        return GetUnityActivity().Call<string>("getPackageName");
    }

    //获取版本名
    public static string GetAppVersion()
    {
        AndroidJavaObject curActivity = GetUnityActivity();
        AndroidJavaObject packageManager = curActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", GetPackageName(), 0);
        return packageInfo.Get<string>("versionName");
    }

    //获取设备标识
    public static string GetDeviceId()
    {
        try
        {
            AndroidJavaObject curActivity = GetUnityActivity();
            // Reads the TELEPHONY_SERVICE constant through the activity and asks for that system
            // service; any Java exception, or a null service reached by the next call, falls to
            // the catch.
            string id = curActivity.GetStatic<string>("TELEPHONY_SERVICE");
            AndroidJavaObject TelephonyManager = curActivity.Call<AndroidJavaObject>("getSystemService", id);
            string devicesId = TelephonyManager.Call<string>("getDeviceId");
            return devicesId;
        }
        catch (Exception e)
        {
            return UnityEngine.SystemInfo.deviceUniqueIdentifier; //唯一Id
        }
    }

    // check if application is installed with pakcage name
    public static bool IsInstalled(string appPackageName)
    {
        try
        {
            AndroidJavaClass playerclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = playerclass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject getPackagesInfo = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
            int size = getPackagesInfo.Call<int>("size");
            for (int i = 0; i < size; i++)
            {
                AndroidJavaObject jo = getPackagesInfo.Call<AndroidJavaObject>("get", i);
                string packageName = jo.Get<string>("packageName");
                // The first installed package whose name matches returns true; an empty list or no
                // match returns false.
                if (packageName.CompareTo(appPackageName) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    //根据APPID打开APP官网
    public static void OpenMarket(string appID)
    {
        Application.OpenURL("market://details?id=" + appID);
    }
}
