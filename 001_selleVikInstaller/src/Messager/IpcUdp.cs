/*
 * Provides publish/subscribe messaging over a UDP socket bound to the loopback address. FireEvent
 * packs an id, a command and a payload into one frame, encrypts it with an AES key built once at
 * type initialization, and sends it to the same loopback port the socket listens on. A
 * long-running receive loop decrypts each datagram, parses the frame and starts every handler
 * registered with On for that command, each on the thread pool. Handlers are kept per command as a
 * weak reference to the target plus its MethodInfo, and Un removes one subscriber's entries. If
 * socket setup fails the client stays null and FireEvent returns false.
 */
using selleVik.Installer.Extensions;
using selleVik.Installer.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace selleVik.Installer.Messager
{
    /// <summary>
    /// 应用内IPC通信
    /// </summary>
    public class IpcUdp
    {
        private const int Port = 52120;
        private static UdpClient _udpClient;
        private static byte[] _AesKey { get; set; }
        const int MaxMessageSize = 1024 * 1024;//单次发送最大1M

        /// <summary>
        /// 命令->委托
        /// </summary>
        private static ConcurrentDictionary<string, List<(WeakReference, MethodInfo)>> _observerDic = new ConcurrentDictionary<string, List<(WeakReference, MethodInfo)>>();

        static IpcUdp()
        {
            try
            {
                _udpClient = new UdpClient();
                _udpClient.Client.EnableBroadcast = true;
                // ReuseAddress has to be set before Bind to take effect; it lets more than one
                // socket bind this loopback port.
                _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);  // 允许地址重用
                _udpClient.Client.Bind(new IPEndPoint(IPAddress.Loopback, Port));
                // The key is assigned before the receive loop starts, so decryption never runs
                // against a null key.
                _AesKey = _GenerateAesKey();
                // 启动接收消息的线程
                Task.Factory.StartNew(LoopRun, default, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (System.Exception ex)
            {
                Log.Error($"IpcUdp 初始化失败：{ex.ToString()}");
                try
                {
                    _udpClient?.Close();
                }
                catch
                {
                }
                // A null client is the signal FireEvent checks to refuse sending after a failed
                // setup.
                _udpClient = null;
            }
        }

        //注意此方法与starET.ScreenMsg 中保持一致
        private static byte[] _GenerateAesKey()
        {
            var uid = new Guid("00000000-0000-0000-0000-000000000000");
            var bytes = uid.ToByteArray();
            // Starting at index 1, each byte is mixed with the already-mixed byte before it, so a
            // change spreads forward through the array. Precedence makes the line prev | ((b >> 1)
            // ^ b). Even indices then get one more shift-and-xor pass. The result is hashed before
            // use.
            for (int i = 1; i < bytes.Length; i++) //生成动态key
            {
                bytes[i] = (byte)(bytes[i - 1] | bytes[i] >> 1 ^ bytes[i]);
                if (i % 2 == 0) bytes[i] = (byte)(bytes[i] >> 1 ^ bytes[i] << 1);//对 ^ 计算有微弱重复，叠加 ^ 前后向计算
            }
            return bytes.ToSHA256Bytes();
        }

        private async static void LoopRun()
        {
            // Receive overwrites this endpoint with the sender's address. Any with port 0 only
            // gives it a starting value.
            var Ip = new IPEndPoint(IPAddress.Any, 0);
            var now = DateTime.Now.Ticks;
            while (true)
            {
                byte[] encryptBytes = null;
                try
                {
                    encryptBytes = _udpClient.Receive(ref Ip); // 阻塞直到接收到消息
                    // Dispatch is handed to the thread pool, so the loop returns to Receive right
                    // away, even if a handler is slow.
                    HandleReceivedMessage(encryptBytes);
                    encryptBytes = null;
                }
                catch (Exception ex)
                {
                    // The error is logged at most once every 30 minutes (30 × 60 × TicksPerSecond
                    // = 18,000,000,000 ticks), and the 500 ms delay keeps a repeating failure from
                    // spinning the loop.
                    if (DateTime.Now.Ticks - now > 30 * 60 * TimeSpan.TicksPerSecond)//30分钟
                    {
                        Log.Error($"IpcUdp -> LoopRun发生异常：{ex.Message}");
                        now = DateTime.Now.Ticks;
                    }
                    await Task.Delay(500);
                }
            }
        }

        private static void HandleReceivedMessage(byte[] encryptBytes) => Task.Run(() =>
        {
            var msgBytes = encryptBytes.ToAESDecryptBytes(_AesKey);
            // Both size checks apply to the decrypted frame, not to the encrypted datagram.
            if (msgBytes.Length < 4)
            {
                Log.Error($"接收数据长度 {msgBytes.Length} 小于4，返回");
                return;
            }
            if (msgBytes.Length > MaxMessageSize)
            {
                Log.Error($"接收数据长度 {msgBytes.Length} 大于 {MaxMessageSize}，返回");
                return;
            }
            using (var stream = new System.IO.MemoryStream(msgBytes))
            {
                // Fields are read in the order FireEvent writes them: id, then command, then
                // payload. The payload replaces msgBytes, so handlers receive only the payload.
                var id = stream.ReadString1();
                var command = stream.ReadString2();
                msgBytes = stream.ReadBytes4();
                // A frame whose command has no subscribers is dropped without logging.
                if (_observerDic.ContainsKey(command))
                {
                    Log.Info($"接收数据 <- ID:{id}，协议：【{command}】，数据：" + (msgBytes == null ? "空" : msgBytes.ToUTF8String()));
                    var ms = _observerDic[command];
                    // On and Un lock this same list, so enumeration never overlaps Add or
                    // RemoveAll. The lock covers only scheduling, because each handler runs as its
                    // own task, concurrently and in no fixed order.
                    lock (ms)
                    {
                        ms.ForEach(item => Task.Run(() =>
                        {
                            var (target, method) = item;
                            // Static handlers are invoked with no target. An instance handler
                            // whose target has been collected is skipped, but its entry stays in
                            // the list until Un removes it.
                            if (method.IsStatic)
                            {
                                method.Invoke(null, new object[] { msgBytes });
                            }
                            else if (target.Target != null)
                            {
                                method.Invoke(target.Target, new object[] { msgBytes });
                            }
                        }));
                    }
                }
            }
        });

        public static bool FireEvent(string command, byte[] msgBytes = null)
        {
            if (_udpClient == null)
            {
                Log.Error("IpcUdp 初始化失败，返回");
                return false;
            }
            // Only the payload is measured here. The frame adds the id and the command, and the
            // receiver checks its own 1 MB limit against the whole decrypted frame.
            if (msgBytes?.Length > MaxMessageSize)
            {
                Log.Error("发送数据长度不能超过1M，返回");
                return false;
            }
            // A fresh id is made for each message. The receiver uses it only in its log line.
            var id = Guid.NewGuid().ToString("N");

            var stream = new System.IO.MemoryStream();
            stream.WriteString1(id);
            stream.WriteString2(command);
            stream.WriteBytes4(msgBytes);
            var bytes = stream.ToArray();
            try
            {
                var encryptBytes = bytes.ToAESEncryptBytes(_AesKey);
                _udpClient.Send(encryptBytes, encryptBytes.Length, new IPEndPoint(IPAddress.Loopback, Port));
                // True means Send completed, not that any subscriber received the message.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 注意通知发布端和订阅端的command需要预约义
        /// </summary>
        /// <param name="command"></param>
        /// <param name="action"></param>
        public static void On(string command, Action<byte[]> action)
        {
            if (_observerDic.ContainsKey(command))
            {
                var items = _observerDic[command];
                lock (items)
                {
                    // FirstOrDefault on a value tuple returns (null, null) when nothing matches.
                    // That is why the test below checks both fields. The same target and method
                    // pair is therefore stored only once.
                    var (target, method) = items.FirstOrDefault(item => item.Item1.Target == action.Target && item.Item2 == action.Method);//防止重复
                    if (target == null && method == null)
                    {
                        items.Add((new WeakReference(action.Target), action.Method));
                    }
                }
            }
            else
            {
                // TryAdd fails when another thread added the command first. The recursive call
                // then takes the branch above and appends to that list.
                if (!_observerDic.TryAdd(command, new List<(WeakReference, MethodInfo)>() { (new WeakReference(action.Target), action.Method) }))
                    On(command, action);//并发时已被其他线程添加，加入已有列表
            }
        }

        /// <summary>
        /// 注意通知发布端和订阅端的command需要预约义
        /// </summary>
        /// <param name="command"></param>
        public static void Un(string command, object subscriber)
        {
            var obDic = _observerDic;
            if (!obDic.ContainsKey(command)) return;
            lock (obDic[command])
            {
                // Besides this subscriber's entries, entries whose weak reference is no longer
                // alive are also removed. When the list ends up empty, the command key is removed.
                obDic[command].RemoveAll(sub => !sub.Item1.IsAlive || sub.Item1.Target == subscriber);
                if (!obDic[command].Any())//如果没有订阅对象，删除
                {
                    obDic.TryRemove(command, out _);
                }
            }
        }
    }
}
