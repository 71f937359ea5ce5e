using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using selleVik.Installer.Extensions;

namespace selleVik.Installer.Messager
{
    /// <summary>
    /// 基于UDP的进程间通信
    /// </summary>
    public class IpcUdp
    {
        /// <summary>
        /// 本地回路，进程间通信
        /// </summary>
        private const int Port = 52120;

        /// <summary>
        /// 接收UDP数据报
        /// </summary>
        private static UdpClient _udpClient;

        /// <summary>
        /// 消息最大长度：1M
        /// </summary>
        private const int MaxMessageSize = 1024*1024;

        /// <summary>
        /// 观察者字典，命令 -> 命令并发处理集合
        /// </summary>
        private static ConcurrentDictionary<string, List<(WeakReference WeakReference, MethodInfo MethodInfo)>>
            _observerDic = new ConcurrentDictionary<string, List<(WeakReference, MethodInfo)>>();

        private static byte[] _AesKey { get; set; }

        static IpcUdp()
        {
            try
            {
                _udpClient = new UdpClient();
                _udpClient.Client.EnableBroadcast = true;
                _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _udpClient.Client.Bind(new IPEndPoint(IPAddress.Loopback, Port));
                
                _AesKey = _GenerateAesKey();
                
                Task.Factory.StartNew(LoopRun, new CancellationTokenSource().Token,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (Exception e)
            {
                Log.Error("IpcUdp 初始化失败：" + e);
                try
                {
                    _udpClient?.Close();
                }
                catch
                {
                    //ignore
                }

                _udpClient = null;
            }
        }

        private static byte[] _GenerateAesKey()
        {
            var appGuid = new Guid("00000000-0000-0000-0000-000000000000");
            var appGuidBytes = appGuid.ToByteArray();
            
            for (var i = 1; i < appGuidBytes.Length; i++)
            {
                appGuidBytes[i] = (byte)(appGuidBytes[i - 1] | (appGuidBytes[i] >> 1) ^ appGuidBytes[i]);
                if (i%2 == 0)
                {
                    appGuidBytes[i] = (byte)((appGuidBytes[i] >> 1) ^ (appGuidBytes[i] << 1));
                }
            }
            return appGuidBytes.ToSHA256Bytes();
        }

        /// <summary>
        /// 接收进程间消息的循环
        /// </summary>
        private static async void LoopRun()
        {
            var endPoint = new IPEndPoint(0, 0);
            var lastWarnTick = DateTime.Now.Ticks;
            
            while (true)
            {
                try
                {
                    var msg = _udpClient.Receive(ref endPoint);
                    HandleReceivedMessage(msg);
                }
                catch (Exception e)
                {
                    if (DateTime.Now.Ticks - lastWarnTick > TimeSpan.TicksPerMinute * 3)
                    {
                        Log.Error("IpcUdp -> LoopRun发生异常：" + e.Message);
                        lastWarnTick = DateTime.Now.Ticks;
                    }

                    await Task.Delay(500);
                }
            }
        }

        /// <summary>
        /// 处理收到的消息
        /// </summary>
        /// <param name="encryptBytes">收到的消息</param>
        private static void HandleReceivedMessage(byte[] encryptBytes)
        {
            Task.Run(() =>
            {
                //解密消息内容
                var decryptBytes = encryptBytes.ToAESDecryptBytes(_AesKey);
                if (decryptBytes.Length < 4)
                {
                    Log.Error($"接收数据长度 {decryptBytes.Length} 小于4，返回");
                    return;
                }

                if (decryptBytes.Length > MaxMessageSize)
                {
                    Log.Error($"接收数据长度 {decryptBytes.Length} 大于 {MaxMessageSize}，返回");
                    return;
                }

                using (var stream = new MemoryStream(decryptBytes))
                {
                    //读取消息ID、协议内容和消息内容
                    var id = stream.ReadString1();
                    var command = stream.ReadString2();
                    var msgBytes = stream.ReadBytes4();

                    //观察者模式分发消息
                    if (_observerDic.ContainsKey(command))
                    {
                        Log.Info("接收数据 <- ID:" + id + "，协议：【" + command + "】，数据：" + (msgBytes == null ? "空" : msgBytes.ToUTF8String()));

                        List<(WeakReference WeakReference, MethodInfo MethodInfo)> observerList = _observerDic[command];
                        lock (observerList)
                        {
                            observerList.ForEach(item =>
                            {
                                Task.Run(() =>
                                {
                                    var (weakRefence, methodInfo) = item;
                                    if (methodInfo.IsStatic)
                                    {
                                        methodInfo.Invoke(null, new object[] {msgBytes});
                                    }
                                    else
                                    {
                                        if (weakRefence.Target != null)
                                        {
                                            methodInfo.Invoke(weakRefence.Target, new object[] {msgBytes});
                                        }
                                    }
                                });
                            });
                        }
                    }
                }
            });
        }

        /// <summary>
        ///     广播命令
        /// </summary>
        /// <param name="command">业务协议号，请使用const</param>
        /// <param name="msgBytes">消息内容</param>
        public static bool FireEvent(string command, byte[] msgBytes = null)
        {
            if (_udpClient == null)
            {
                Log.Error("IpcUdp 初始化失败，返回");
                return false;
            }

            if (msgBytes != null && msgBytes.Length > MaxMessageSize)
            {
                Log.Error("发送数据长度不能超过1M，返回");
                return false;
            }

            //生成ID号并写入消息
            var id = Guid.NewGuid().ToString("N");
            var stream = new MemoryStream();
            stream.WriteString1(id);

            //写入协议内容
            stream.WriteString2(command);

            //写入消息
            stream.WriteBytes4(msgBytes);
            var bytes = stream.ToArray();
            
            try
            {
                var encryptBytes = bytes.ToAESEncryptBytes(_AesKey);
                //消息加密之后再广播
                _udpClient.Send(encryptBytes,
                    encryptBytes.Length, new IPEndPoint(IPAddress.Broadcast, Port));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        ///     订阅的方式响应收到的消息
        /// </summary>
        /// <param name="command">业务协议号，请使用const</param>
        public static void On(string command, Action<byte[]> action)
        {
            if (_observerDic.ContainsKey(command))
            {
                var observerList = _observerDic[command];
                lock (observerList)
                {
                    var (exitsItem, _) = observerList.FirstOrDefault(item =>
                        item.WeakReference.Target == action.Target && item.MethodInfo == action.Method);

                    if (exitsItem != null)
                    {
                        return;
                    }

                    observerList.Add((new WeakReference(action.Target), action.Method));
                }
            }
            else
            {
                _observerDic.TryAdd(command, new List<(WeakReference WeakReference, MethodInfo MethodInfo)>
                {
                    (new WeakReference(action.Target), action.Method)
                });
            }
        }

        /// <summary>
        ///     取消订阅收到的消息
        /// </summary>
        /// <param name="command">业务协议号，请使用const</param>
        public static void Un(string command, object subscriber)
        {
            if (!_observerDic.ContainsKey(command))
            {
                return;
            }

            _observerDic[command].RemoveAll(sub => !sub.WeakReference.IsAlive || sub.WeakReference.Target == subscriber);
            if (!_observerDic[command].Any())
            {
                _observerDic.TryRemove(command, out _);
            }
        }
    }
}
