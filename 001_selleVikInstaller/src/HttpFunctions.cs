/*
 * Wraps a shared signing HTTP client, created with its own app credentials and a 20-second
 * TimeSpan, and parses every response body into a JObject. GetLatestVersionAsync builds its
 * address from App.UrlPrefix, so a prefix set in silent mode redirects it too.
 */
using Newtonsoft.Json.Linq;
using selleVik.Installer.Model;
using selleVik.Update.Utils.Http;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace selleVik.Installer
{
    public static class HttpFunctions
    {
        /// <summary>
        /// 在线安装器 AppId
        /// </summary>
        public const string AppId = "YOUR_INSTALLER_APP_ID";

        /// <summary>
        /// 在线安装器 AppKey
        /// </summary>
        public const string AppKey = "YOUR_INSTALLER_APP_KEY";

        private static readonly SignHttpClient _signHttpClient = new SignHttpClient(AppId, AppKey, TimeSpan.FromSeconds(20));

        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public static async Task<VersionInfo> GetLatestVersionAsync(CancellationToken token)
        {
            var url = App.UrlPrefix.UrlCombine("update/Manage/GetLatestVersion");
            Log.Info("获取最新版本地址：" + url);

            var resStr = await _signHttpClient.GetAsync<string>(url, token);
            var resObj = JObject.Parse(resStr);
            // Any result other than "0" throws with the server's info text; on success the "data"
            // token becomes a VersionInfo, or null when data is absent.
            if (resObj.Value<string>("result") != "0")
                throw new Exception("获取最新版本失败，msg:" + resObj.Value<string>("info"));

            return resObj.SelectToken("data")?.ToObject<VersionInfo>();
        }

        public static async Task<JObject> GetHttpRequest(string url, CancellationToken token = default)
        {
            var resStr = await _signHttpClient.GetAsync<string>(url, token);
            // JObject.Parse throws when the body is not a JSON object; the silent-install report
            // catches this.
            return JObject.Parse(resStr);
        }

        public static async Task<JObject> PostHttpRequest(string url, string reqStr, CancellationToken token = default)
        {
            var resStr = await _signHttpClient.PostAsync<string>(url, reqStr, token);
            return JObject.Parse(resStr);
        }
    }
}
