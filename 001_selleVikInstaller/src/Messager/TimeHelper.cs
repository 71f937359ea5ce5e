/*
 * Supplies a clock anchored to a network time that is fetched at most once an hour. The fetched
 * value is stored and a stopwatch is restarted, and callers get that value plus the elapsed
 * milliseconds. GetNetworkTimeAsync refreshes under an async lock when no value exists or the hour
 * has passed. Now never fetches and returns the local clock until a first fetch succeeds. Reset
 * clears the value, so the next async call fetches again.
 */
using selleVik.Installer.Helper;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace selleVik.Installer.Messager
{
    public class TimeHelper
    {
        private static DateTime? _now;
        private static Stopwatch _stopwatch = new Stopwatch();
        private static AsyncLock _asyncLock = new AsyncLock();
        public static async Task<DateTime> GetNetworkTimeAsync()
        {
            using (await _asyncLock.LockAsync())
            {
                if (!_now.HasValue || _stopwatch.ElapsedMilliseconds > 3600000)//1小时更新一次
                {
                    _now = await _GetNetworkTimeAsync();
                    _stopwatch.Restart();
                }
                return _now.Value.AddMilliseconds(_stopwatch.ElapsedMilliseconds);
            }
        }

        public static DateTime Now
        {
            get
            {
                return _now is null ? DateTime.Now : _now.Value.AddMilliseconds(_stopwatch.ElapsedMilliseconds);
            }
        }


        /// <summary>
        /// 清理_now，重新从互联网更新时间
        /// </summary>
        public static async void Reset()
        {
            using (await _asyncLock.LockAsync())
            {
                _now = null;
            }
        }
        /// <summary>
        /// 从网络获取时间（虽然可能不精准但验证尚可满足）
        /// </summary>
        /// <returns></returns>
        private static async Task<DateTime> _GetNetworkTimeAsync(System.Threading.CancellationToken token = default)
        {
            try
            {
                //增加系统稳定性，先访问一次获取时间响应较慢（2秒），无影响
                return await _GetNetworkTimeAsync("http://www.baidu.com", token);
            }
            catch (Exception ex)
            {
                Log.Warn($"TimeHelper 从 http://www.baidu.com 获取时间失败，将从time-service.example获取，{ex.Message}");
                try
                {
                    return await _GetNetworkTimeAsync("http://time-service.example", token);
                }
                catch (Exception ex2)
                {
                    Log.Warn($"TimeHelper 从 http://www.baidu.com 获取时间失败，将获取电脑时间，{ex2.Message}");
                    // When both requests fail, this value is returned to GetNetworkTimeAsync. The
                    // caller stores it and restarts the stopwatch, so a local-clock reading stays
                    // cached for the next hour.
                    return _now is null ? DateTime.Now : _now.Value.AddMilliseconds(_stopwatch.ElapsedMilliseconds);
                }
            }
        }

        private static async Task<DateTime> _GetNetworkTimeAsync(string url, System.Threading.CancellationToken token = default)
        {
            using (var httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) })
            using (var request = new HttpRequestMessage(HttpMethod.Head, url))
            using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))//ResponseHeadersRead 快 0.1s
                return response.Headers.Date.Value.LocalDateTime;
        }

    }
}
