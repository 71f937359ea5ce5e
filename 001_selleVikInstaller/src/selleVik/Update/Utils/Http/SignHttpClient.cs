/*
 * An HttpClient whose handler signs every outgoing request. Before each send, the handler
 * refreshes its clock from a remote Date header once an hour has passed. It then signs the method,
 * URL path and current Unix seconds with HMAC-SHA1 and the app key, and sets the Authorization,
 * Date and app id headers. The clock holds the fetched time plus the local ticks elapsed since, so
 * signatures follow network time even when the local clock is off.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace selleVik.Update.Utils.Http
{
    /// <summary>
    /// 签名 HttpClient
    /// </summary>
    public class SignHttpClient : HttpClient
    {
        /// <summary>
        /// 初始化 签名Http客户端
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="appKey"></param>
        public SignHttpClient(string appId, string appKey) : base(new SignClientHandler(appId, appKey))
        {
        }

        /// <summary>
        /// 初始化 签名Http客户端
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="appKey"></param>
        /// <param name="timeout"></param>
        public SignHttpClient(string appId, string appKey, TimeSpan timeout) : this(appId, appKey)
        {
            Timeout = timeout;
        }
    }

    /// <summary>
    /// 安全的Http处理程序
    /// </summary>
    class SignClientHandler : HttpClientHandler
    {
        // 网络时间
        public DateTime Now { get => _now.Add(TimeSpan.FromMilliseconds((DateTime.Now.Ticks - _ticks) / TimeSpan.TicksPerMillisecond)); set { _now = value; _ticks = DateTime.Now.Ticks; } }

        string _appId;
        string _appKey;
        /// <summary>
        /// A separate plain client for time lookups, so fetching the time does not pass back
        /// through this signing handler.
        /// </summary>
        HttpClient _httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };
        DateTime _now = DateTime.Now;
        /// <summary>
        /// Local tick count at the moment _now was set; Now adds the local time elapsed since then,
        /// so a value set 10 s ago reads as _now plus 10 s.
        /// </summary>
        long _ticks = DateTime.Now.Ticks;
        /// <summary>
        /// Local ticks at the last time fetch; its starting value of zero makes the first send
        /// fetch.
        /// </summary>
        long _setticks = 0;

        public SignClientHandler(string appId, string appKey)
        {
            _appId = appId;
            _appKey = appKey;
            // Responses compressed with gzip or deflate are decompressed before the caller reads
            // them.
            AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Must run before Now is read so the signature uses the refreshed time.
            await SetDatetimeAsync(cancellationToken);

            var dt = Now;
            var unixtime = dt.ToUnixSeconds();
            // 签名验证              
            var strToSign = $"{request.Method.ToString().ToUpper()}{request.RequestUri.AbsolutePath}{unixtime}";
            // The signed string is method, path and seconds run together: GET on /files/list at
            // 1000 gives "GET/files/list1000"; the query string is not included.
            var authStr = Sign(_appKey, strToSign);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("SelleVik", authStr);
            // Date carries the same instant as the signed seconds.
            request.Headers.Date = dt;
            request.Headers.TryAddWithoutValidation("X-SelleVik-Id", _appId);

            return await base.SendAsync(request, cancellationToken);
        }
        /// <summary>
        /// 加签
        /// </summary>
        /// <param name="appKey"></param>
        /// <param name="signStr"></param>
        /// <returns></returns>
        private string Sign(string appKey, string signStr)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(appKey)))
            {
                var signature = hmac.ComputeHash(Encoding.UTF8.GetBytes(signStr));
                return Convert.ToBase64String(signature);
            }
        }


        // 设置网络时间
        private async Task SetDatetimeAsync(CancellationToken token = default)
        {
            // Refreshes once more than an hour of local time has passed since the last fetch.
            if (DateTime.Now.Ticks - _setticks > TimeSpan.TicksPerHour)
            {
                Now = await GetNetworkTimeAsync(token);
                _setticks = DateTime.Now.Ticks;
            }
        }

        private async Task<DateTime> GetNetworkTimeAsync(CancellationToken token)
        {
            try
            {
                // Two hosts are tried in turn; each failure is logged as a warning and falls
                // through to the next.
                return await GetNetworkTimeAsync("http://time.example", token);
            }
            catch (Exception ex)
            {
                Log.Warn($"从 http://time.example 获取时间失败，将从baidu.com获取，{ex.Message}");
            }
            try
            {
                return await GetNetworkTimeAsync("http://www.baidu.com", token);
            }
            catch (Exception ex)
            {
                Log.Warn($"从 http://www.baidu.com 获取时间失败，将获取电脑时间，{ex.Message}");
            }
            // When both hosts fail, the local clock is used.
            return DateTime.Now;
        }

        private async Task<DateTime> GetNetworkTimeAsync(string url, CancellationToken token)
        {
            // HEAD fetches headers only; a missing Date header makes .Value throw, which the
            // caller handles like any failed fetch.
            using (var request = new HttpRequestMessage(HttpMethod.Head, url))
            using (var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                return (response.Headers.Date?.UtcDateTime).Value;
        }
    }
}
