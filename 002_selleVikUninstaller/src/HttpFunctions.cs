/*
 * Sends signed GET requests through one shared client, built once from the app id and key and a
 * span of 20 seconds, and parses each response body as a JSON object.
 */
using Newtonsoft.Json.Linq;
using selleVik.Update.Utils.Http;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace selleVik.Uninstaller
{
    public static class HttpFunctions
    {
        public const string AppId = "YOUR_APP_ID";

        public const string AppKey = "YOUR_APP_KEY";

        private static readonly SignHttpClient _signHttpClient = new SignHttpClient(AppId, AppKey, TimeSpan.FromSeconds(20));

        /// <summary>
        /// A signed GET whose body is parsed as a JSON object.
        /// </summary>
        public static async Task<JObject> GetHttpRequest(string url, CancellationToken token = default)
        {
            var resStr = await _signHttpClient.GetAsync<string>(url, token);
            // Throws if the body is not a JSON object, for example an array or empty text.
            return JObject.Parse(resStr);
        }
    }
}
