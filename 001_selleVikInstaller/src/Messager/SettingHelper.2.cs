using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using selleVik.Installer.Helper;
using selleVik.Installer.Model;
using selleVik.Update.Utils.Http;

namespace selleVik.Installer.Messager
{
    public class SettingHelper
    {
        /// <summary>
        ///     查询 Setting 的初始化任务，在SetBasicInfoAsync()方法里初始化
        /// </summary>
        public static Task InitTask { get; private set; } = Task.FromResult(true);


        private const string AppId = "YOUR_APP_ID";
        private const string AppKey = "YOUR_APP_KEY";
        private const string PrefixUrl = "https://service.example";
        private static readonly SignHttpClient _signHttpClient = new SignHttpClient(AppId, AppKey, TimeSpan.FromSeconds(5));
        private static AsyncLock _asyncLock = new AsyncLock();
        
        private static bool _isFirstGetSetting = true;

        /// <summary>
        ///     旧 Setting.json
        /// </summary>
        public static string SettingPath => StringExtensions.PathCombine(
            StringExtensions.CreateFolderIfNotExist(
                StringExtensions.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Application")),
            "settting.json");

        /// <summary>
        ///     新 Setting.json
        /// </summary>
        public static string NewSettingPath => StringExtensions.PathCombine(ConfigHelper.RootFolder, "settingv1.json");


        /// <summary>
        /// 获取配置文件
        /// </summary>
        public static async Task<SettingModel> GetSettingAsync()
        {
            return await Task.Run(async () =>
            {
                using (await _asyncLock.LockAsync())
                {
                    if (File.Exists(NewSettingPath))
                    {
                        try
                        {
                            var localSetting = await GetLocalSettingAsync();
                            if (_isFirstGetSetting)
                            {
                                if (localSetting == null)
                                {
                                    throw new Exception("获取本机配置为空");
                                }

                                _isFirstGetSetting = false;

                                var (isSuccess, remoteSettting) = await GetRemoteSettingAsync(localSetting.Id);
                                if (!isSuccess)
                                {
                                    Log.Warn("获取远程配置发生异常，返回");
                                    return localSetting;
                                }

                                if (localSetting.Version > remoteSettting.Version)
                                {
                                    var _ = Task.Run(() => SaveToRemoteAsync(localSetting));
                                    return localSetting;
                                }

                                if (localSetting.Version < remoteSettting.Version)
                                {
                                    _ = SaveToLocalAsync(remoteSettting);
                                    return remoteSettting;
                                }

                                //检查自身信息的正确性
                                _ = Task.Run(async () =>
                                {
                                    var (id, _) = await MacHelper.GetUniqueId();
                                    if (id != localSetting.Id
                                        || Environment.MachineName != localSetting.ComputerName
                                        || GetAppVersion() != localSetting.AppVersion)
                                    {
                                        localSetting.Version++;
                                        await SaveToRemoteAsync(localSetting);
                                    }
                                });
                                return localSetting;
                            }

                            return localSetting;
                        }
                        catch (Exception e)
                        {
                            Log.Warn($"反序列化本机配置发生异常, 将获取远程配置, 异常信息：{e.Message}");
                        }
                    }

                    //第一次获取配置，且存在旧的 Setting.json, 获取仅一次
                    if (!_isFirstGetSetting)
                    {
                        Log.Info("非第一次获取Setting，返回null");
                        return null;
                    }

                    var (hardwareId, hardwareRaw) = await MacHelper.GetUniqueId();
                    var (token, remoteSetting) = await GetRemoteSettingAsync(hardwareId);

                    SettingModel setting;
                    if (remoteSetting == null)
                    {
                        setting = await GetOldSettingAsync(); //获取旧配置（20年11月-21年4月使用）
                        if (setting != null)
                        {
                            setting.Id = hardwareId;
                            setting.HardwareRaw = hardwareRaw;

                            //上传到云端
                            var _ = Task.Run(() => { return SaveToRemoteAsync(setting); });
                        }
                    }
                    else
                    {
                        setting = remoteSetting;
                        await SaveToLocalAsync(setting);
                    }
                    _isFirstGetSetting = false;

                    return setting;
                }
            });
        }

        /// <summary>
        ///     获取旧配置，兼容
        /// </summary>
        private static async Task<SettingModel> GetOldSettingAsync()
        {
            return await Task.Run(() =>
            {
                if (!File.Exists(SettingPath))
                {
                    return null;
                }

                try
                {
                    var machineId = GetDalmerenValue("MachineID");
                    if (machineId == null)
                    {
                        machineId = Guid.NewGuid().ToString();
                    }

                    var deviceRole = GetDalmerenValue("PrimaryScreen.DeviceRole") ?? "0";
                    var muticastChannel = GetDalmerenValue("selleVik.MuticastChannel") ?? "224.138.1.106";
                    var machineName = GetDalmerenValue("MachineName") ?? Environment.MachineName;

                    var setting = JsonConvert.DeserializeObject<SettingModel>(File.ReadAllText(SettingPath, Encoding.UTF8));

                    Log.Info("成功读取旧配置");
                    setting.MachineID = machineId;
                    setting.DeviceRole = deviceRole;
                    setting.MuticastChannel = muticastChannel;
                    setting.MachineName = machineName;
                    setting.ComputerName = Environment.MachineName;
                    setting.AppVersion = GetAppVersion();

                    return setting;
                }
                catch (Exception e)
                {
                    Log.Error($"GetOldSettingAsync(), 读取旧配置失败：'{SettingPath}' -> '{NewSettingPath}', 异常：{e.Message}");
                    return null;
                }
            });
        }

        /// <summary>
        /// 返回指定会议室版本号，-999表示获取时发生异常
        /// </summary>
        private static async Task<long> GetVersionByIdAsync(string id)
        {
            try
            {
                var url = StringExtensions.UrlCombine(PrefixUrl, "/cmp/Setting/GetVersionById");

                var getJson = await _signHttpClient.GetAsync<string>(url + "?id=" + id);
                var jObject = JObject.Parse(getJson);
                var result = jObject.Value<string>("result");
                if (result == "0")
                {
                    var data = jObject.Value<long>("data");
                    return data;
                }

                Log.Error($"GetVersionByIdAsync返回结果不正确：{getJson}");
                throw new Exception($"GetVersionByIdAsync返回结果不正确：{getJson}");
            }
            catch (Exception e)
            {
                Log.Error($"GetVersionByIdAsync 发生异常：{e.Message}");
                return -999;
            }
        }


        /// <summary>
        ///     获取指定会议室配置
        /// </summary>
        private static async Task<(bool, SettingModel)> GetRemoteSettingAsync(string id)
        {
            try
            {
                var url = StringExtensions.UrlCombine(PrefixUrl, "/cmp/Setting/Get");

                var getJson = await _signHttpClient.GetAsync<string>(url + "?id=" + id);
                var jObject = JObject.Parse(getJson);
                var result = jObject.Value<string>("result");
                if (result == "0")
                {
                    var data = jObject.SelectToken("data")?.ToObject<SettingModel>();
                    return (true, data);
                }

                Log.Error($"获取本机信息失败，返回结果：{getJson}");
            }
            catch (Exception e)
            {
                Log.Error($"GetRemoteSettingAsync() => 获取本机信息发生异常：{e}");
            }

            return (false, null);
        }

        /// <summary>
        /// 保存到服务器
        ///     1. 用于控制台：计算机名、会议室名称的保存
        /// </summary>
        private static async Task<bool> SaveToRemoteAsync(SettingModel setting)
        {
            try
            {
                //更新基本数据
                var (id, hardwareRaw) = await MacHelper.GetUniqueId();
                setting.Id = id;
                setting.HardwareRaw = hardwareRaw;
                setting.ComputerName = Environment.MachineName;
                setting.AppVersion = GetAppVersion();

                //发送保存信息消息
                var jsonString = JsonConvert.SerializeObject(setting);
                var url = StringExtensions.UrlCombine(PrefixUrl, "/cmp/Setting/Save");
                
                var postJson = await _signHttpClient.PostAsync<string>(url, jsonString);

                var result = JObject.Parse(postJson).Value<string>("result");
                if (result == "0")
                {
                    await SaveToLocalAsync(setting);
                    return true;
                }

                Log.Error($"SaveToRemoteIfNeedAsync 保存本机信息到远程失败，返回结果：{postJson}");
            }
            catch (Exception e)
            {
                Log.Error($"保存本机信息到远程发生异常：{e.Message}");
            }

            return false;
        }

        public static async Task SaveToLocalAsync(SettingModel setting)
        {
            if (setting == null)
            {
                Log.Warn($"保存本地配置信息失败：setting = null");
                return;
            }

            var timeout = 0;
            for (; timeout < 50; timeout++)
            {
                try
                {
                    setting.UpdateTime = await TimeHelper.GetNetworkTimeAsync();
                    using (var fs = new FileStream(NewSettingPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var writer = new StreamWriter(fs, Encoding.UTF8))
                    {
                        await writer.WriteAsync(JsonConvert.SerializeObject(setting));
                    }

                    IpcUdp.FireEvent("SettingChanged");
                    break;
                }
                catch (IOException e)
                {
                    Log.Error($"保存配置文件发生IOException异常：{e.Message}");
                }
                catch (Exception e)
                {
                    Log.Error($"保存配置文件发生异常：{e.Message}");
                }

                await Task.Delay(100);
            }

            if (timeout >= 50)
            {
                Log.Error($"保存配置文件失败：超时5秒");
                return;
            }
        }

        /// <summary>
        /// 只从本地获取，失败再从远程
        /// </summary>
        public static async Task<SettingModel> GetFastSettingAsync()
        {
            var localSetting = await GetLocalSettingAsync();
            if (localSetting != null)
            {
                return localSetting;
            }

            return await GetSettingAsync();
        }
        
        private static async Task<SettingModel> GetLocalSettingAsync()
        {
            if (!File.Exists(NewSettingPath))
            {
                Log.Warn($"获取本地配置信息失败：文件不存在");
                return null;
            }

            for (var timeout = 0; timeout < 50; timeout++)
            {
                try
                {
                    using (var fs = new FileStream(NewSettingPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = new StreamReader(fs, Encoding.UTF8))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<SettingModel>(await reader.ReadToEndAsync());
                        }
                        catch (Exception e)
                        {
                            Log.Warn($"反序列化配置文件发生异常：{e}");
                            return null;
                        }
                    }
                }
                catch (IOException e)
                {
                    Log.Error($"读取配置文件发生IOException异常：{e.Message}");
                }
                catch (Exception e)
                {
                    Log.Error($"读取配置文件发生异常：{e.Message}");
                }

                await Task.Delay(100);
            }

            return null;
        }

        public static async Task SaveToLocalAndRemote(SettingModel setting)
        {
            var remoteVersion = await GetVersionByIdAsync(setting.Id);
            if (remoteVersion == -999) //获取远程版本失败
            {
                Log.Warn("获取远程版本发生异常，只保存到本地");
                _ = SaveToLocalAsync(setting);
                return;
            }

            if (setting.Version <= remoteVersion)
            {
                setting.Version = remoteVersion + 1;
            }

            await SaveToRemoteAsync(setting);
            _ = SaveToLocalAsync(setting);
        }

        //1和2使用可能存在版本不对导致获取错误，需要强制覆盖
        public static async Task GetRemoteSettingToLocal()
        {
            Log.Info("获取远程配置替换到本地");
            var (id, _) = await MacHelper.GetUniqueId();
            var (isSuccess, setting) = await GetRemoteSettingAsync(id);
            if (setting != null && isSuccess && setting != null)
            {
                _ = SaveToLocalAsync(setting);
            }
        }

        private static string GetAppVersion()
        {
            if (!string.IsNullOrWhiteSpace(Common.InstallerPath))
            {
                return new Version(9999, 0, 0, 0).ToString();
            }
            Log.Error($"GetAppVersion(), 程序目录 '{ConfigHelper.SelleVikFolder}' 不存在");
            return null;
        }

        public static async void SetValue(string key, string value)
        {
            var setting = await GetSettingAsync();
            if (setting != null)
            {
                var isHandled = true;
                switch (key)
                {
                    case nameof(SettingModel.MuticastChannel):
                        setting.MuticastChannel = value;
                        break;
                    case nameof(SettingModel.DeviceRole):
                        setting.DeviceRole = value;
                        break;
                    default:
                        isHandled = false;
                        break;
                }

                if (isHandled)
                {
                    setting.Version++;
                    await SaveToLocalAndRemote(setting);
                }
            }
        }

        private static string GetDalmerenValue(string name)
        {
            try
            {
                using (var regeditKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalmeren.selleVik", false))
                {
                    var value = regeditKey?.GetValue(name)?.ToString()?.Trim();
                    if (value != null && !string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }

                    return null;
                }
            }
            catch (Exception e)
            {
                Log.Error($"SOFTWARE\\Dalmeren.selleVik\\{name} 注册表访问异常：{e.Message}");
                return null;
            }
        }

    }
}
