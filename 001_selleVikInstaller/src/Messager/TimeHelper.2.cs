using selleVik.Installer.Helper;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace selleVik.Installer.Messager
{
    public class TimeHelper
    {
        private static Stopwatch _stopwatch = new Stopwatch();
        private static DateTime? _now;
        private static AsyncLock _asyncLock = new AsyncLock();

        /// <summary>
        /// 直接获取网络时间，每小时刷新一次网络时间（后续时间基于电脑时钟，以百度为准）
        /// </summary>
        public static async Task<DateTime> GetNetworkTimeAsync()
        {
            using (await _asyncLock.LockAsync())
            {
                if (_now == null || _stopwatch.ElapsedMilliseconds > 3600 * 1000)
                {
                    _now = await _GetNetworkTimeAsync();
                    _stopwatch.Restart();
                }

                return _now.Value.AddMilliseconds(_stopwatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// 获取网络时间，未获取过网络时间时返回电脑时间（后续时间基于电脑时钟，以百度为准）
        /// </summary>
        public static DateTime Now => _now == null ? DateTime.Now : _now.Value.AddMilliseconds(_stopwatch.ElapsedMilliseconds);

        /// <summary>
        /// 重置时间
        /// </summary>
        public static async void Reset()
        {
            using (await _asyncLock.LockAsync())
            {
                _now = null;
            }
        }


        private static async Task<DateTime> _GetNetworkTimeAsync(System.Threading.CancellationToken token = default)
        {
            try
            {
                return await _GetNetworkTimeAsync("http://www.baidu.com", token);
            }
            catch (Exception ex)
            {
                Log.Warn("TimeHelper 从 http://www.baidu.com 获取时间失败，将从service.example获取，" + ex.Message);
                try
                {
                    return await _GetNetworkTimeAsync("http://service.example", token);
                }
                catch (Exception exx)
                {
                    Log.Warn("TimeHelper 从 http://www.baidu.com 获取时间失败，将获取电脑时间，" + exx.Message);
                    return _now == null ? DateTime.Now : _now.Value.AddMilliseconds(_stopwatch.ElapsedMilliseconds);
                }
            }
        }

        private static async Task<DateTime> _GetNetworkTimeAsync(string url,
            System.Threading.CancellationToken token = default)
        {
            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(5);

            var request = new HttpRequestMessage(HttpMethod.Head, url);
            var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);

            return response.Headers.Date.Value.LocalDateTime;
        }
    }
}
