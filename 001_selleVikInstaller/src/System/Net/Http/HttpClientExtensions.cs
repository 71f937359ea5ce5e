/*
 * HttpClient helpers for JSON requests and streamed downloads. GetAsync and PostAsync build a
 * request and pass it to RequestAsync, which reads the body as string or byte[] according to T,
 * throws on a non-success status, and logs a failed call with its request and response text.
 * SliceDownloadAsync resumes from a byte offset and DownloadDataAsync fetches a whole body. Both
 * switch the client to no timeout and read headers first. When a callback and a Content-Length are
 * both present, they copy through the private CopyToAsync, which reports the running byte total
 * after each read of up to 81920 bytes.
 */
using Microsoft.Win32;
using selleVik.Installer;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
    public static class HttpClientExtensions
    {

        #region 获取请求文本

        /// <summary>
        /// 获取请求文本
        /// </summary>
        /// <param name="httpContent"></param>
        /// <returns></returns>
        public static async Task<string> ReadContentStringAsync(this HttpContent httpContent)
        {
            // Other content types and null content, as on a GET, give an empty string, since null
            // matches no type pattern.
            switch (httpContent)
            {
                case StringContent _:
                case FormUrlEncodedContent _:
                    return await httpContent.ReadAsStringAsync();
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region 发起请求并获取数据

        /// <summary>
        /// 发起请求并返回数据（失败抛异常）
        /// </summary>
        /// <typeparam name="T">返回数据类型</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestMessage"></param>
        /// <param name="token">异步取消令牌</param>
        /// <returns></returns>
        public static async Task<T> RequestAsync<T>(this HttpClient httpClient, HttpRequestMessage requestMessage, CancellationToken token = default)
        {
            HttpResponseMessage response = null;
            var result = default(T);
            // Read before sending so the request body is still at hand for the error log.
            var requestContent = await requestMessage.Content.ReadContentStringAsync();
            try
            {
                // ResponseHeadersRead returns once headers arrive; the branch matching T then
                // reads the body in full.
                response = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, token);

                // Only string and byte[] are handled; any other T leaves result at its default,
                // which is returned on success.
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
                return result;
            }
            catch (TaskCanceledException)
            {
                // Both cancellation and HttpClient timeouts surface as TaskCanceledException, so
                // they are logged at Info without a body and rethrown.
                Log.Info($"[请求已取消] {requestMessage.RequestUri}");
                throw;
            }
            catch (Exception exc)
            {
                // Recovers the body that was read before EnsureSuccessStatusCode threw; if the
                // send itself failed, result is still default and the log shows an empty response.
                var respStr = typeof(T) == typeof(string) ? result as string : typeof(T) == typeof(byte[]) ? (result as byte[]).ToUTF8String() : null;
                Log.Error($"{requestMessage.Method.Method.ToUpper()} {requestMessage.RequestUri}  {requestContent}\r\n Response:{respStr}\r\n{exc}");
                throw;
            }
            finally
            {
                // Runs on every path, which also releases the connection that ResponseHeadersRead
                // keeps open.
                response?.Dispose();
            }
        }

        /// <summary>
        /// POST请求并返回数据（失败抛异常）
        /// </summary>
        /// <typeparam name="T">返回数据类型</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="url">请求url</param>
        /// <param name="content"></param>
        /// <param name="token">异步取消令牌</param>
        /// <returns></returns>
        public static async Task<T> PostAsync<T>(this HttpClient httpClient, string url, string content, CancellationToken token = default)
        {
            // Sends content as a UTF-8 JSON body.
            return await httpClient.RequestAsync<T>(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(content, Encoding.UTF8, "application/json") }, token);
        }

        /// <summary>
        /// GET请求并返回数据（失败抛异常）
        /// </summary>
        /// <typeparam name="T">返回数据类型</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="url">请求url</param>
        /// <param name="token">异步取消令牌</param>
        /// <returns></returns>
        public static async Task<T> GetAsync<T>(this HttpClient httpClient, string url, CancellationToken token = default)
        {
            return await httpClient.RequestAsync<T>(new HttpRequestMessage(HttpMethod.Get, url), token);
        }

        /// <summary>
        /// Throws HttpRequestException on a non-success status before reading anything, and
        /// disposes both the response and its content afterwards.
        /// </summary>
        private static async Task<string> ReadAsStringAsync(this HttpResponseMessage response)
        {
            using (response)
            using (var content = response.EnsureSuccessStatusCode().Content)
            {
                return await content.ReadAsStringAsync();
            }
        }

        #endregion

        // 分片下载
        public static async Task SliceDownloadAsync(this HttpClient client, string requestUrl, long from, long to, Stream destination
            , Action<long, long> action
            , CancellationToken cancellationToken = default(CancellationToken))
        {
            // A client that has sent a request refuses a new Timeout, so it is set only once.
            if (client.Timeout != System.Threading.Timeout.InfiniteTimeSpan) client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            using (var request = new HttpRequestMessage(HttpMethod.Get, requestUrl))
            {
                // A positive from asks for the bytes from that offset to the end; from 0 sends a
                // plain GET for the whole resource.
                if (from > 0) request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(from, null);
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();

                    // A server that ignores Range answers 200 with the full body, and appending
                    // that after existing bytes would duplicate data; a resume therefore demands
                    // 206 with a Content-Range starting exactly at from.
                    if (from > 0 && (response.StatusCode != HttpStatusCode.PartialContent || response.Content.Headers.ContentRange?.From != from))
                        throw new HttpRequestException("服务器未按请求的字节位置返回断点数据");

                    // For a range response this is the remaining length: from 1000 of a 5000-byte
                    // file gives 4000, so progress counts only this slice.
                    var contentLength = response.Content.Headers.ContentLength;
                    using (var download = await response.Content.ReadAsStreamAsync())
                    {
                        if (action == null || !contentLength.HasValue)
                        {
                            await download.CopyToAsync(destination);
                        }
                        else
                        {
                            // Reports zero first so the callback knows the total before the first
                            // chunk arrives.
                            action?.Invoke(0, contentLength.Value);
#pragma warning disable CS0618 // 类型或成员已过时
                            // Progress<T> posts each report to the synchronization context
                            // captured here, so when built on the UI thread the callback runs
                            // there and may trail the copy.
                            var progressWrapper = new Progress<long>(totalBytesRead => action?.Invoke(totalBytesRead, contentLength.Value));
#pragma warning restore CS0618 // 类型或成员已过时
                            await CopyToAsync(download, destination, 81920, progressWrapper, cancellationToken);
                        }
                    }
                }
            }
        }


        // 下载数据
        public static async Task DownloadDataAsync(this HttpClient client, string requestUrl, Stream destination,
            IProgress<float> progress = null,
        CancellationToken cancellationToken = default(CancellationToken))
        {
            // Get the http headers first to examine the content length
            // A client that has sent a request refuses a new Timeout, so it is set only once.
            if (client.Timeout != System.Threading.Timeout.InfiniteTimeSpan) client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            // ResponseHeadersRead lets Content-Length be checked before the body is pulled.
            using (var response = await client.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                var contentLength = response.Content.Headers.ContentLength;
                using (var download = await response.Content.ReadAsStreamAsync())
                {
                    // Without a progress sink or a known length no fraction can be computed, so
                    // the stream is copied plainly.
                    if (progress == null || !contentLength.HasValue)
                    {
                        await download.CopyToAsync(destination);
                        return;
                    }
#pragma warning disable CS0618 // 类型或成员已过时
                    // Reports bytes read divided by total, a fraction from 0 to 1: 40960 of 81920
                    // reports 0.5.
                    var progressWrapper = new Progress<long>(totalBytesRead => progress.Report(GetProgressPercentage(totalBytesRead, contentLength.Value)));
#pragma warning restore CS0618 // 类型或成员已过时
                    await CopyToAsync(download, destination, 81920, progressWrapper, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Callers pass bytes read first and total length second, whatever the parameter names say.
        /// </summary>
        static float GetProgressPercentage(float totalBytes, float currentBytes) => totalBytes / currentBytes;

        private static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (bufferSize < 0)
                throw new ArgumentOutOfRangeException("bufferSize");
            if (source == null)
                throw new ArgumentNullException("source");
            if (!source.CanRead)
                throw new InvalidOperationException("'source' is not readable.");
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (!destination.CanWrite)
                throw new InvalidOperationException("'destination' is not writable.");

            var buffer = new byte[bufferSize];
            long totalBytesRead = 0;
            int bytesRead;
            // A read of zero marks the end of the stream; each pass writes exactly the bytes read,
            // so a short final read is not padded.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;
                // Reports the running total, not the size of this chunk.
                progress?.Report(totalBytesRead);
            }
        }
    }
}
