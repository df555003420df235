// Stand-in for the JPush push SDK's Unity binding: each request is recorded in
// AndroidDevice.Plugin("JPush.JPushBinding"); the host answers through UnityPlayer.UnitySendMessage
// to the object named in Init, as the SDK would.
using UnityEngine;

namespace JPush
{
    public static class JPushBinding
    {
        public static void Init(string gameObjectName) { Record("Init", gameObjectName); }

        /// <summary>The host-set answer, or null before the device is registered.</summary>
        public static string GetRegistrationId() { return Record("GetRegistrationId"); }

        public static void AddLocalNotificationByDate(int builderId, string content, string title, int notificationId,
            int year, int month, int day, int hour, int minute, int second, string extras)
        {
            Record("AddLocalNotificationByDate", builderId, content, title, notificationId, year, month, day, hour, minute, second, extras);
        }

        static string Record(string method, params object[] args)
        {
            return AndroidDevice.Plugin(typeof(JPushBinding).FullName).Record(method, args);
        }
    }
}
