using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace selleVik.Tests
{
    /// <summary>
    /// A one-request HTTP server on 127.0.0.1 that answers with a fixed body and hands back what
    /// it received.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// The signing handler asks outside hosts for the time once an hour; marking the client
        /// of <paramref name="owner"/> (its static _signHttpClient) as just synchronised keeps it
        /// on the local clock, so nothing leaves this machine.
        /// </summary>
        public static void KeepClockLocal(Type owner)
        {
            var client = owner.GetField("_signHttpClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var handler = typeof(HttpMessageInvoker).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .First(f => typeof(HttpMessageHandler).IsAssignableFrom(f.FieldType)).GetValue(client);
            handler.GetType().GetField("_setticks", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(handler, DateTime.Now.Ticks);
        }

        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(string responseBody)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Request = Task.Run(async () =>
            {
                var context = await _listener.GetContextAsync();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var received = (context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers, body);
                var bytes = Encoding.UTF8.GetBytes(responseBody);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return received;
            });
        }

        public string Url { get; }

        public Task<(string Method, string Path, NameValueCollection Headers, string Body)> Request { get; }

        public void Dispose() => _listener.Close();
    }
}
