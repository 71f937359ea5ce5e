/*
 * Sends HTTP requests and streams downloads through HttpClient. PostAsync and GetAsync build a
 * message and hand it to RequestAsync, which reads the body as a string or byte array, checks the
 * status only after that, and logs the request body together with any answer when something fails.
 * The two download methods copy the response body into a caller's stream. When a length is known
 * and a callback is given, they report progress through a private copy loop that counts the bytes
 * written.
 */
using selleVik;

using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
    internal static class HttpClientExtensions
    {

        /// <summary>
        /// 读取Content的字符串
        /// </summary>
        public static async Task<string> ReadContentStringAsync(this HttpContent httpContent)
        {
            // Only these two content types are read, so the log never consumes a streamed body. A
            // null content, as on requests built by GetAsync, fails both tests and gives an empty
            // string.
            if (httpContent is StringContent || httpContent is FormUrlEncodedContent)
            {
                return await httpContent.ReadAsStringAsync();
            }

            return string.Empty;
        }

        /// <summary>
        /// 发起请求
        /// </summary>
        public static async Task<T> RequestAsync<T>(this HttpClient httpClient, HttpRequestMessage requestMessage, CancellationToken token = default)
        {

            HttpResponseMessage response = null;
            T result = default;
            // The request body is read before sending so that it is at hand for the error log.
            string requestContent = await requestMessage.Content.ReadContentStringAsync();
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, and the body is read
                // by the branches below.
                response = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, token);

                // For any T other than string or byte[], the body is not read and the result stays
                // default.
                if (typeof(T) == typeof(string))
                {
                    result = (T)(object)await response?.Content.ReadAsStringAsync();
                }
                else if (typeof(T) == typeof(byte[]))
                {
                    result = (T)(object)await response?.Content.ReadAsByteArrayAsync();
                }
                // Checked after the body is read, so a failure logs what the server answered.
                response.EnsureSuccessStatusCode();
            }
            catch (TaskCanceledException)
            {
                // Cancellation and HttpClient timeouts both surface as TaskCanceledException, so
                // they are logged as information rather than errors and then rethrown.
                Log<Default>.Info($"[请求已取消] {requestMessage.RequestUri}");
                throw;
            }
            catch (Exception exc)
            {
                // The answer is rebuilt for the log: a string result as it is, a byte array
                // decoded as UTF-8, and otherwise null. It is also null when the failure came
                // before the body was read.
                string respStr = typeof(T) == typeof(string) ? result as string : result is byte[] resultBytes ? Encoding.UTF8.GetString(resultBytes) : null;
                Log<Default>.Error($"{requestMessage.Method.Method.ToUpper()} {requestMessage.RequestUri}  {requestContent}\r\n Response:{respStr}\r\n{exc}");
                throw;
            }
            finally
            {
                // The response is null here when SendAsync itself threw.
                response?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Post请求
        /// </summary>
        public static async Task<T> PostAsync<T>(this HttpClient httpClient, string url, string content, CancellationToken token = default)
        {
            // The body is sent as UTF-8 JSON.
            var reqMsg = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };

            return await httpClient.RequestAsync<T>(reqMsg, token);
        }

        /// <summary>
        /// GET请求
        /// </summary>
        public static async Task<T> GetAsync<T>(this HttpClient httpClient, string url, CancellationToken token = default)
        {
            var reqMsg = new HttpRequestMessage(HttpMethod.Get, url);
            return await httpClient.RequestAsync<T>(reqMsg, token);
        }

        /// <summary>
        /// Throws on a non-success status before reading, and disposes both the content and the
        /// response once the text is read.
        /// </summary>
        private static async Task<string> ReadAsStringAsync(this HttpResponseMessage response)
        {
            using (response)
            {
                using (var responseContent = response.EnsureSuccessStatusCode().Content)
                {

                    return await responseContent.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// 分片下载
        /// </summary>
        public static async Task SliceDownloadAsync(this HttpClient client, string requestUrl, long from, long to, Stream destination, Action<long,long> action, CancellationToken cancellationToken = default)
        {
            // A client that has sent a request refuses a new Timeout, so it is set only once.
            if (client.Timeout != Threading.Timeout.InfiniteTimeSpan) client.Timeout = Threading.Timeout.InfiniteTimeSpan;

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUrl);
            // A negative from sends no Range header, so the whole resource is requested. With from
            // 0 and to 1023, the inclusive range asks for the first 1024 bytes.
            if (from >= 0)
            {
                requestMessage.Headers.Range = new Headers.RangeHeaderValue(from, to);                
            }

            using var response = await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            // For a ranged request this is the length of the slice, not of the whole file.
            var contentLength = response.Content.Headers.ContentLength;
            using var download = await response.Content.ReadAsStreamAsync();

            // 如果传进来的进度条是 null 或者当前数据流无法报告进度
            if (action is null || !contentLength.HasValue)
            {
                await download.CopyToAsync(destination);
                return;
            }

            // The first call passes the slice start. Later calls pass the bytes copied so far in
            // this response, counted from zero and not offset by from, with the slice length as
            // the second argument.
            action.Invoke(from, contentLength.Value);

            // 否则就是当前数据流可以报告进度
            // 使用 IProgress 封装一个进度
            var progressWrapper = new Progress<long>(totalBytesRead => action.Invoke(totalBytesRead, contentLength.Value));

            // 释出封装后的进度
            await CopyToAsync(download, destination, 81920, progressWrapper, cancellationToken);
        }

        /// <summary>
        /// 普通下载
        /// </summary>
        public static async Task DownloadDataAsync(this HttpClient client, string requestUrl, Stream destination, IProgress<float> progress = null, CancellationToken cancellationToken = default)
        {
            // 超时时间拉满
            if (client.Timeout != Threading.Timeout.InfiniteTimeSpan) client.Timeout = Threading.Timeout.InfiniteTimeSpan;

            // This is HttpClient's own overload, so the token is not passed here. It takes effect
            // only in the progress copy loop below.
            using var response = await client.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            var contentLength = response.Content.Headers.ContentLength;

            using var download = await response.Content.ReadAsStreamAsync();

            // 如果传进来的进度条是 null 或者当前数据流无法报告进度
            if (progress is null || !contentLength.HasValue)
            {
                await download.CopyToAsync(destination);
                return;
            }

            // 否则就是当前数据流可以报告进度
            // 使用 IProgress 封装一个进度
            var progressWrapper = new Progress<long>(totalBytesRead => progress.Report(GetProgressPercentage(totalBytesRead, contentLength.Value)));

            // 释出封装后的进度
            await CopyToAsync(download, destination, 81920, progressWrapper, cancellationToken);
        }

        /// <summary>
        /// Divides the first argument by the second: 1500 and 3000 give 0.5.
        /// </summary>
        private static float GetProgressPercentage(float totalBytes, float currentBytes) => (float)totalBytes / currentBytes;


        private static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long> progress = null, CancellationToken cancellationToken = default)
        {
            if (bufferSize < 0)
                throw new ArgumentOutOfRangeException(nameof(bufferSize));
            if (source is null)
                throw new ArgumentNullException(nameof(source));
            if (!source.CanRead)
                throw new InvalidOperationException($"'{nameof(source)}' is not readable.");
            if (destination is null)
                throw new ArgumentNullException(nameof(destination));
            if (!destination.CanWrite)
                throw new InvalidOperationException($"'{nameof(destination)}' is not writable.");

            var buffer = new byte[bufferSize];
            long totalBytesRead = 0;
            int bytesRead;
            // A read of 0 marks the end of the stream. Progress is reported as a running total
            // after each write, and ConfigureAwait(false) lets the loop continue without the
            // captured context.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) is not 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;
                progress?.Report(totalBytesRead);
            }
        }
    }
}
