/*
 * Obtains the uninstaller's SettingModel, first from the local JSON file and, if that fails, from
 * a cloud lookup keyed by a hash of this machine's hardware. GetSettingAsync reads only the local
 * file, on a thread-pool thread and under a static AsyncLock, so concurrent callers read one at a
 * time. GetFastSettingAsync reads locally without the lock and falls back to the remote query. A
 * single static signing HTTP client is shared by the remote calls. Registry values read through
 * GetDalmerenValue override fields of the older settings file.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using selleVik.Uninstaller.Helper;
using selleVik.Uninstaller.Model;
using selleVik.Update.Utils.Http;

namespace selleVik.Uninstaller.Messager
{
    public class SettingHelper
    {
        const string AppId = "YOUR_APP_ID";
        const string AppKey = "YOUR_APP_KEY";
        const string PrefixUrl = "https://sellevik.example";
        internal const string TestPrefixUrl = "https://sellevik-test.example";

        /// <summary>
        /// One client is shared by every request here, each limited to a five-second timeout.
        /// </summary>
        static SignHttpClient _signHttpClient = new SignHttpClient(AppId, AppKey, TimeSpan.FromSeconds(5));
        static bool _isFirstGetSetting = true;
        static AsyncLock _asyncLock = new AsyncLock();

        /// <summary>
        /// Starts as an already-completed task, so awaiting it returns at once unless it is
        /// reassigned.
        /// </summary>
        public static Task InitTask { get; private set; } = Task.FromResult<bool>(true);

        public static string SettingPath { get => Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Application").CreateFolderIfNotExist(), "settting.json"); }

        //应用程序配置文件路径
        public static string NewSettingPath { get => ConfigHelper.RootFolder.PathCombine("settingv1.json"); }

        public static async Task<SettingModel> GetSettingAsync()
        {
            // The lock is held for the whole local read. The method returns null both when the
            // file is missing and when reading fails; it makes no remote lookup.
            return await Task.Run(async () =>
            {
                using (await _asyncLock.LockAsync())
                {
                    if (File.Exists(SettingHelper.NewSettingPath))
                    {
                        try
                        {
                            //1、获取本机配置信息
                            return await GetLocalSettingAsync();
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"反序列化本机配置发生异常, 将获取远程配置, 异常信息：{ex.Message}");
                        }
                    }

                    Log.Warn("未获取到本地设置文件");

                    return null;
                }
            });
        }

        static Task<SettingModel> GetOldSettingAsync()
        {
            return Task.Run(() =>
            {
                // Registry values, or their fixed defaults, overwrite the matching fields read
                // from the file. For example, when MachineID is absent from the registry, every
                // call generates a new GUID.
                if (File.Exists(SettingHelper.SettingPath))
                {
                    try
                    {
                        var machineIDReg = GetDalmerenValue("MachineID");
                        var machineID = machineIDReg ?? Guid.NewGuid().ToString();

                        var deviceRoleReg = GetDalmerenValue("PrimaryScreen.DeviceRole");
                        var deviceRole = deviceRoleReg ?? "0";

                        var muticastChannelReg = GetDalmerenValue("selleVik.MuticastChannel");
                        var muticastChannel = muticastChannelReg ?? "238.138.1.106";

                        var machineNameReg = GetDalmerenValue("MachineName");
                        var machineName = machineNameReg ?? Environment.MachineName;

                        var fileContent = File.ReadAllText(SettingHelper.SettingPath, Encoding.UTF8);
                        // If the file deserializes to null, for example when it contains "null",
                        // the next assignment throws and the catch returns null.
                        var setting = JsonConvert.DeserializeObject<SettingModel>(fileContent);
                        Log.Info("成功读取旧配置");
                        setting.MachineID = machineID;
                        setting.DeviceRole = deviceRole;
                        setting.MuticastChannel = muticastChannel;
                        setting.MachineName = machineName;
                        // ComputerName always comes from the OS, while MachineName prefers the
                        // registry value.
                        setting.ComputerName = Environment.MachineName;
                        setting.AppVersion = GetAppVersion();

                        return setting;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"GetOldSettingAsync(), 读取旧配置失败：'{SettingHelper.SettingPath}' -> '{SettingHelper.NewSettingPath}', 异常：{ex.Message}");
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            });
        }

        private async static Task<long> GetVersionByIdAsync(string id)
        {
            try
            {
                var url = PrefixUrl.UrlCombine("/cmp/Setting/GetVersionById");
                string resStr = await _signHttpClient.GetAsync<string>($"{url}?id={id}");

                var resObj = JObject.Parse(resStr);
                // Only a "result" of "0" counts as success. The exception thrown otherwise is
                // caught by the catch below, so every failure ends in the -999 return rather than
                // propagating.
                if (resObj.Value<string>("result") == "0")
                {
                    return resObj.Value<long>("data");
                }
                else
                {
                    Log.Error($"GetVersionByIdAsync返回结果不正确：{resStr}");
                    throw new Exception($"GetVersionByIdAsync返回结果不正确：{resStr}");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetVersionByIdAsync 发生异常：{ex.Message}");
            }

            return -999;
        }

        public static async Task<SettingModel> GetFastSettingAsync()
        {
            // Unlike GetSettingAsync, this read takes no lock and is not moved to Task.Run.
            var setting = await GetLocalSettingAsync();
            if (setting != null)
            {
                return setting;
            }

            Log.Warn("本地配置不可用，开始从云端恢复卸载配置");
            return await GetRemoteSettingByHardwareAsync();
        }

        internal static async Task<SettingModel> GetLocalSettingAsync()
        {
            if (!File.Exists(NewSettingPath))
            {
                Log.Warn("获取本地配置信息失败：文件不存在");
                return null;
            }

            // Up to 50 attempts, 100 ms apart, give about five seconds of retrying on read errors.
            // A JSON failure returns at once without retrying.
            const int retryTimes = 50;
            for (int i = 0; i < retryTimes; ++i)
            {
                try
                {
                    // FileShare.Read makes the open fail while another process holds the file for
                    // writing; that IOException leads to a retry.
                    using (FileStream fs = new FileStream(NewSettingPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                        {
                            var json = await reader.ReadToEndAsync();

                            try
                            {
                                // A JSON body of "null" yields null, which callers treat the same
                                // as a missing file.
                                return JsonConvert.DeserializeObject<SettingModel>(json);
                            }
                            catch (Exception ex)
                            {
                                Log.Warn($"反序列化配置文件发生异常：{ex.ToString()}");
                                return null;
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    Log.Error($"读取配置文件发生IOException异常：{ex.Message}");
                }
                catch (Exception ex)
                {
                    Log.Error($"读取配置文件发生异常：{ex.Message}");
                }

                // Only reached after an exception, so a successful read never waits.
                await Task.Delay(100);
            }

            return null;
        }

        static string GetAppVersion()
        {
            if (!string.IsNullOrWhiteSpace(Common.InstallerPath))
            {
                // Any non-blank Common.InstallerPath produces the fixed string "9999.0.0.0";
                // otherwise the result is null.
                return new Version(9999, 0, 0, 0).ToString();
            }
            else
            {
                Log.Error($"GetAppVersion(), 程序目录 '{ConfigHelper.SelleVikFolder}' 不存在");
                return null;
            }
        }

        private static string GetDalmerenValue(string name)
        {
            try
            {
                // Opened read-only under HKLM. A missing key makes registryKey null, and a blank
                // or whitespace value also yields null, so the callers' ?? defaults apply.
                using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegHelper.SelleVikKey, false))
                {
                    var result = registryKey?.GetValue(name)?.ToString()?.Trim();
                    return !string.IsNullOrWhiteSpace(result) ? result : null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($@"SOFTWARE\Dalmeren.selleVik\{name} 注册表访问异常：{ex.Message}");
                return null;
            }
        }

        private static async Task<SettingModel> GetRemoteSettingByHardwareAsync()
        {
            try
            {
                var hardwareId = await GetHardwareIdAsync();
                if (string.IsNullOrWhiteSpace(hardwareId))
                {
                    Log.Warn("无法生成硬件标识，跳过云端配置恢复");
                    return null;
                }

                // App.UrlPrefix takes priority. Otherwise the presence of a file named "t" in the
                // installed bin folder selects the test server.
                var prefixUrl = App.UrlPrefix;
                if (string.IsNullOrWhiteSpace(prefixUrl))
                {
                    var isTestSetting = File.Exists(Path.Combine(Common.InstalledPath, "bin", "t"));
                    prefixUrl = isTestSetting ? TestPrefixUrl : PrefixUrl;
                }

                var url = prefixUrl.TrimEnd('/').UrlCombine("/cmp/Setting/Get");
                var response = await _signHttpClient.GetAsync<string>($"{url}?id={hardwareId}");
                var result = JObject.Parse(response);
                if (result.Value<string>("result") == "0")
                {
                    // A success reply without "data" gives a null setting, which is logged as not
                    // found.
                    var setting = result.SelectToken("data")?.ToObject<SettingModel>();
                    Log.Info(setting != null ? "已从云端恢复本机卸载配置" : "云端未找到本机卸载配置");
                    return setting;
                }

                // A non-"0" result, or any network or parse exception, ends in null so the
                // uninstall can continue with local data.
                Log.Warn($"云端配置查询未返回有效配置：{response}");
            }
            catch (Exception ex)
            {
                Log.Warn($"云端配置恢复失败，将继续本地卸载：{ex.Message}");
            }

            return null;
        }

        private static async Task<string> GetHardwareIdAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    var cpuId = string.Empty;
                    using (var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                    {
                        foreach (var item in searcher.Get())
                        {
                            // Uses the first processor reporting a non-blank ProcessorId.
                            cpuId = item["ProcessorId"]?.ToString();
                            if (!string.IsNullOrWhiteSpace(cpuId))
                            {
                                break;
                            }
                        }
                    }

                    var diskSerials = new List<string>();
                    using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber, InterfaceType, MediaType FROM Win32_DiskDrive"))
                    {
                        foreach (var item in searcher.Get())
                        {
                            var interfaceType = item["InterfaceType"]?.ToString();
                            // USB drives are skipped so attaching or removing one does not change
                            // the identifier.
                            if (string.Equals(interfaceType, "USB", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            var serial = item["SerialNumber"]?.ToString();
                            if (!string.IsNullOrWhiteSpace(serial))
                            {
                                diskSerials.Add(serial.Trim());
                            }
                        }
                    }

                    var macAddresses = new List<string>();
                    using (var searcher = new ManagementObjectSearcher("SELECT MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=True"))
                    {
                        foreach (var item in searcher.Get())
                        {
                            var macAddress = item["MACAddress"]?.ToString();
                            if (!string.IsNullOrWhiteSpace(macAddress))
                            {
                                macAddresses.Add(macAddress.Trim());
                            }
                        }
                    }

                    // Sorting makes the string independent of WMI enumeration order. Example: CPU
                    // "ABC", disks S2 and S1, no MAC addresses gives "ABC;S1,S2;".
                    var source = $"{cpuId};{string.Join(",", diskSerials.OrderBy(x => x))};{string.Join(",", macAddresses.OrderBy(x => x))}";
                    // When every part is empty the source is just ";;", and there is nothing to
                    // hash.
                    if (string.IsNullOrWhiteSpace(source.Replace(";", string.Empty).Replace(",", string.Empty)))
                    {
                        return null;
                    }

                    using (var md5 = MD5.Create())
                    {
                        // MD5 yields 16 bytes; BitConverter formats them as "AB-CD-…", and the
                        // hyphens are removed and the letters lowercased to give 32 hex
                        // characters.
                        return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", string.Empty).ToLowerInvariant();
                    }
                }
                catch (Exception ex)
                {
                    // Any WMI failure yields null, which GetRemoteSettingByHardwareAsync treats as
                    // a reason to skip the cloud lookup.
                    Log.Warn($"获取硬件标识失败：{ex.Message}");
                    return null;
                }
            });
        }
    }
}
