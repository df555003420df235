// Stand-ins for the app's Java plugins bridging the WeChat and Taobao (Alibaba) SDKs: each request
// is recorded for the host, which answers through UnityPlayer.UnitySendMessage as the SDK would.
using UnityEngine;

namespace com.elnotor.hxhh
{
    internal class WxSdk : JavaPlugin
    {
        /// <summary>
        /// Every method only hands its name and arguments to Record, and each getter answers
        /// whatever Record returns, so any result comes from the host rather than from an SDK.
        /// </summary>
        public void Init(string appId) { Record("Init", appId); }
        public void OAuth(string state) { Record("OAuth", state); }
        public void SendTextToChat(string title, string text, string tagName) { Record("SendTextToChat", title, text, tagName); }
        public void SendImageToChat(string path, int limitKb) { Record("SendImageToChat", path, limitKb); }
        public void SendImageToMoment(string path, int limitKb) { Record("SendImageToMoment", path, limitKb); }
        public void SendWebToChat(string url, string path, int limitKb, string title, string content) { Record("SendWebToChat", url, path, limitKb, title, content); }
        public void SendWebToMoment(string url, string path, int limitKb, string title, string content) { Record("SendWebToMoment", url, path, limitKb, title, content); }
        public string GetPhoneNumber() { return Record("GetPhoneNumber"); }
    }

    internal class AliSdk : JavaPlugin
    {
        public void Init(string appKey) { Record("Init", appKey); }
        public void ShowDetailPage(string itemId, string adzoneId, string pid) { Record("ShowDetailPage", itemId, adzoneId, pid); }
        public void ShowUrlPage(string url, string adzoneId, string pid) { Record("ShowUrlPage", url, adzoneId, pid); }
        public void OAuth() { Record("OAuth"); }
        public void Logout() { Record("Logout"); }
        public void CheckSessionValid() { Record("CheckSessionValid"); }
        public void OAuth2(string appKey, string appName) { Record("OAuth2", appKey, appName); }
        public string GetOpenId() { return Record("GetOpenId"); }
        public string GetUserId() { return Record("GetUserId"); }
        public string GetNickName() { return Record("GetNickName"); }
        public string GetAvatarUrl() { return Record("GetAvatarUrl"); }
        public string GetAuthCode() { return Record("GetAuthCode"); }
        public string GetAccessToken() { return Record("GetAccessToken"); }
    }
}
