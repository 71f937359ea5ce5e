/*
 * Loads, reconciles and saves this machine's SettingModel across three stores: the local JSON file
 * at NewSettingPath, a remote settings service reached through a signed HTTP client, and an older
 * JSON file plus registry values used only for migration. GetSettingAsync is the central path. It
 * lets one caller in at a time through a static AsyncLock and, on the first call in a process,
 * compares the integer Version of the local and remote copies so the higher one is kept and copied
 * to the other side. Writers raise Version before saving so the remote side treats their copy as
 * newer. Local writes retry for about five seconds and raise a "SettingChanged" IPC event after
 * each successful write.
 */
using System;
using System.IO;
using System.Net.Http;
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
    /// <summary>
    /// 主要涉及这几个属性：
    /// 机器ID (GUID)
    /// 通道编码 (程序启动时设置一次即可固定，ip:port格式)
    /// 设备角色（主屏/副屏， 服务端/客户端）
    /// </summary>
    public class SettingHelper
    {
        #region 注册表或配置文件中的一些值
        private const string AppId = "YOUR_APP_ID";
        private const string AppKey = "YOUR_APP_KEY";
        /// <summary>
        /// One client is shared by every remote call in this class, and each request gives up after
        /// 5 seconds; the callers turn such failures into a false, null or sentinel result rather
        /// than an exception.
        /// </summary>
        private static SignHttpClient _signHttpClient = new SignHttpClient(AppId, AppKey, TimeSpan.FromSeconds(5));
        #endregion

        public static Task InitTask { get; private set; } = Task.FromResult(true);

        /// <summary>
        /// 旧的配置文件
        /// </summary>
        public static string SettingPath => Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments).PathCombine("Application").CreateFolderIfNotExist().PathCombine("settting.json");

        /// <summary>
        /// 新的配置文件
        /// </summary>
        public static string NewSettingPath => ConfigHelper.RootFolder.PathCombine("settingv1.json");


        private static string PrefixUrl => App.UrlPrefix;

        /// <summary>
        /// Covers the whole body of GetSettingAsync so the first-call reconciliation runs once at a
        /// time; GetFastSettingAsync and the save methods do not take it.
        /// </summary>
        private static AsyncLock _asyncLock = new AsyncLock();
        /// <summary>
        /// Cleared after the first reconciliation or the remote/migration fallback; from then on
        /// GetSettingAsync only returns what the local file yields and never contacts the remote
        /// service or the old file.
        /// </summary>
        private static bool _isFirstGetSetting = true;
        /// <summary>
        /// Runs on the thread pool under _asyncLock. On a later call it returns the local file's
        /// content, which may be null, or null when there is no file; the first call reconciles
        /// with the remote copy, or, without a usable local file, pulls the remote copy or migrates
        /// the old file.
        /// </summary>
        public static async Task<SettingModel> GetSettingAsync()
        {
            return await Task.Run(async () =>
            {
                using (await _asyncLock.LockAsync())
                {
                    // =================== 先从本机读取配置文件 ====================
                    if (File.Exists(NewSettingPath))
                    {
                        try
                        {
                            var localSetting = await GetLocalSettingAsync();

                            #region 如果是第一次获取本机配置文件，就识别一下UUID是否有变化，及主屏或副屏等信息有没有变化，如果有就同步到远程
                            // Later calls skip all syncing, so a null localSetting is returned as
                            // is rather than falling through to the remote section.
                            if (_isFirstGetSetting == false)
                            {
                                return localSetting;
                            }
                            else
                            {
                                // Throwing before the flag is cleared sends control through the
                                // catch into the remote/migration section, which still sees a
                                // first call.
                                if (localSetting == null) throw new Exception("获取本机配置为空");

                                _isFirstGetSetting = false;

                                // The lookup uses the stored Id, not the current hardware id; a
                                // changed hardware id is only noticed in the equal-versions branch
                                // below.
                                var (success, remoteSetting) = await GetRemoteSettingAsync(localSetting.Id);
                                // The request failed or the server did not answer result "0": the
                                // local copy is kept without an upload, and because the flag is
                                // already cleared no later call in this process retries the sync.
                                if (!success)
                                {
                                    Log.Warn("获取远程配置发生异常，返回");
                                    return localSetting;
                                }

                                // A successful answer without data means the service holds no
                                // record for this Id yet.
                                if (remoteSetting == null)
                                {
                                    Log.Info("远程配置不存在，保留并上传本地配置");
                                    _ = Task.Run(() => SaveToRemoteAsync(localSetting));
                                    return localSetting;
                                }

                                // The higher Version wins. For example, local 5 and remote 3
                                // uploads the local copy, while local 2 and remote 4 writes the
                                // remote copy into the local file and returns it. Uploads run in
                                // the background, and a successful one also rewrites the local
                                // file.
                                if (localSetting.Version > remoteSetting.Version)
                                {
                                    // 如果当前版本大于远程版本，以本地为准(信息最新)
                                    _ = Task.Run(() => SaveToRemoteAsync(localSetting));
                                    return localSetting;
                                }
                                else if (localSetting.Version < remoteSetting.Version)
                                {
                                    // 如果当前版本小于远程版本，则替换(信息不是最新)
                                    _ = SaveToLocalAsync(remoteSetting);
                                    return remoteSetting;
                                }
                                else
                                {
                                    // 如果版本相等，则检查硬件ID/计算机名/程序版本是否有变化
                                    _ = Task.Run(async () =>
                                    {
                                        var (hardwareId, hardwareRaw) = await MacHelper.GetUniqueId();
                                        // This runs after localSetting has been returned, so the
                                        // caller's object may later get a Version one higher and
                                        // have Id, HardwareRaw, ComputerName and AppVersion
                                        // overwritten by SaveToRemoteAsync.
                                        if (hardwareId != localSetting.Id || Environment.MachineName != localSetting.ComputerName || GetAppVersion() != localSetting.AppVersion)
                                        {
                                            // Raising Version makes this copy newer than the one
                                            // the service holds, so the changed identity is saved
                                            // as a new Version remotely and, after a successful
                                            // upload, locally.
                                            localSetting.Version++;
                                            await SaveToRemoteAsync(localSetting);
                                        }
                                    });
                                    return localSetting;
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // Also reached when the file exists but yields null on a first call;
                            // control then continues to the remote section below.
                            Log.Warn($"反序列化本机配置发生异常, 将获取远程配置, 异常信息：{ex.Message}");
                        }
                    }

                    #region 远程获取配置文件，及兼容配置文件
                    // Only a first call reaches the remote lookup; a later call without a usable
                    // local file gets null.
                    if (_isFirstGetSetting == false)
                    {
                        Log.Info("非第一次获取Setting，返回null");
                        return null;
                    }

                    // Without a usable local file, the current hardware id becomes the key for the
                    // remote record.
                    var (hardwareId, hardwareRaw) = await MacHelper.GetUniqueId();

                    // A failed request and a missing remote record both leave setting null, so
                    // both cases fall through to migrating the old file.
                    var (isSuccess, setting) = await GetRemoteSettingAsync(hardwareId);

                    if (setting == null)
                    {
                        // If the old file is also absent or unreadable, null is returned and, with
                        // the flag cleared below, later calls return null until a local file
                        // appears.
                        setting = await GetOldSettingAsync();
                        if (setting != null)
                        {
                            // The migrated record takes the current hardware identity and replaces
                            // whatever Id the old JSON held.
                            setting.Id = hardwareId;
                            setting.HardwareRaw = hardwareRaw;
                            // Written locally first, so the migration survives an unreachable remote.
                            await SaveToLocalAsync(setting);
                            _ = Task.Run(() => SaveToRemoteAsync(setting));
                        }
                    }
                    else
                    {
                        // Copies the remote record into the local file so the next call finds it
                        // there.
                        await SaveToLocalAsync(setting);
                    }

                    _isFirstGetSetting = false;
                    return setting;
                    #endregion
                }
            });
        }

        /// <summary>
        /// 从旧配置文件中读取
        /// </summary>
        /// <returns></returns>
        private static async Task<SettingModel> GetOldSettingAsync()
        {
            // Registry values override the matching fields of the old JSON, and each missing or
            // blank value gets a default; MachineID gets a fresh GUID, so with no registry entry
            // each migration attempt produces a different machine id.
            return await Task.Run(() =>
            {
                if (File.Exists(SettingPath))
                {
                    try
                    {
                        var machineID = GetDalmerenValue("MachineID") ?? Guid.NewGuid().ToString();
                        var deviceRole = GetDalmerenValue("PrimaryScreen.DeviceRole") ?? "0";
                        var muticastChannel = GetDalmerenValue("selleVik.MuticastChannel") ?? Common.DefaultMuticastChannel;
                        var machineName = GetDalmerenValue("MachineName") ?? Environment.MachineName;

                        // If the JSON deserializes to null, the assignments below throw and the
                        // catch returns null.
                        var setting = JsonConvert.DeserializeObject<SettingModel>(File.ReadAllText(SettingPath, Encoding.UTF8));
                        Log.Info("成功读取旧配置");
                        setting.MachineID = machineID;
                        setting.DeviceRole = deviceRole;
                        setting.MuticastChannel = muticastChannel;
                        setting.MachineName = machineName;
                        // ComputerName and AppVersion always take the current machine's values,
                        // whereas MachineName prefers the registry value.
                        setting.ComputerName = Environment.MachineName;
                        setting.AppVersion = GetAppVersion();

                        return setting;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"GetOldSettingAsync(), 读取旧配置失败：'{SettingPath}' -> '{NewSettingPath}', 异常：" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Returns the remote Version for id, or -999 when the request fails, the response cannot
        /// be parsed or result is not "0"; the throw below only sends the bad-result case into that
        /// same catch.
        /// </summary>
        private static async Task<long> GetVersionByIdAsync(string id)
        {
            try
            {
                string url = PrefixUrl.UrlCombine("/cmp/Setting/GetVersionById");
                string resStr = await _signHttpClient.GetAsync<string>(url + "?id=" + id);
                var resObj = JObject.Parse(resStr);
                if (resObj.Value<string>("result") == "0")
                {
                    return resObj.Value<long>("data");
                }
                else
                {
                    Log.Error("GetVersionByIdAsync返回结果不正确：" + resStr);
                    throw new Exception("GetVersionByIdAsync返回结果不正确：" + resStr);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetVersionByIdAsync 发生异常：" + ex.Message);
                return -999;
            }
        }

        /// <summary>
        /// 获取远程设置
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private static async Task<(bool, SettingModel)> GetRemoteSettingAsync(string id)
        {
            // Returns (true, model) on success, (true, null) when the service answers "0" with no
            // data, and (false, null) for a failed request, a non-"0" result or an unparsable
            // response; GetSettingAsync handles the two null cases differently.
            try
            {
                string url = PrefixUrl.UrlCombine("/cmp/Setting/Get");
                string resStr = await _signHttpClient.GetAsync<string>(url + "?id=" + id);
                var resObj = JObject.Parse(resStr);
                if (resObj.Value<string>("result") == "0")
                {
                    return (true, resObj.SelectToken("data")?.ToObject<SettingModel>());
                }
                else
                {
                    Log.Error("获取本机信息失败，返回结果：" + resStr);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRemoteSettingAsync() => 获取本机信息发生异常：" + ex);
            }
            return (false, null);
        }

        /// <summary>
        /// 保存到远程
        /// </summary>
        /// <returns></returns>
        private static async Task<bool> SaveToRemoteAsync(SettingModel setting)
        {
            // Before posting, this overwrites the caller's object with the current hardware id,
            // raw hardware data, machine name and app version. The local file is rewritten only
            // after the server answers result "0".
            try
            {
                var (hardwareId, hardwareRaw) = await MacHelper.GetUniqueId();
                setting.Id = hardwareId;
                setting.HardwareRaw = hardwareRaw;
                setting.ComputerName = Environment.MachineName;
                setting.AppVersion = GetAppVersion();

                string reqStr = JsonConvert.SerializeObject(setting);
                string url = PrefixUrl.UrlCombine("/cmp/Setting/Save");
                string resStr = await _signHttpClient.PostAsync<string>(url, reqStr);
                var resObj = JObject.Parse(resStr);
                if (resObj.Value<string>("result") == "0")
                {
                    // If this local write fails, it throws IOException after its retries, and the
                    // catch below turns that into false even though the remote save succeeded.
                    await SaveToLocalAsync(setting);
                    return true;
                }
                else
                {
                    Log.Error("SaveToRemoteIfNeedAsync 保存本机信息到远程失败，返回结果：" + resStr);
                }
            }
            catch (Exception ex)
            {
                Log.Error("保存本机信息到远程发生异常：" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// 保存到本地
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static async Task SaveToLocalAsync(SettingModel setting)
        {
            if (setting == null)
            {
                Log.Warn("保存本地配置信息失败：setting = null");
                return;
            }

            // Allows up to 50 attempts with a 100 ms pause after each failed one, so giving up
            // takes at least about 5 seconds, which matches the message below; the method then
            // throws IOException to its caller.
            int times = 0;
            bool saved = false;
            while (times < 50)
            {
                try
                {
                    // The network time is fetched on every attempt, so a retry records a fresh
                    // time; a failure here counts as a failed attempt, just like a locked file.
                    setting.UpdateTime = await TimeHelper.GetNetworkTimeAsync();
                    // FileMode.Create truncates any existing file, and FileShare.None keeps other
                    // readers and writers out until disposal; a concurrent GetLocalSettingAsync
                    // then fails to open the file and retries.
                    using (FileStream fs = new FileStream(NewSettingPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                        {
                            await writer.WriteAsync(JsonConvert.SerializeObject(setting));
                        }
                    }
                    // The event is raised only after the file has been closed, so a listener that
                    // rereads the file gets the complete JSON.
                    IpcUdp.FireEvent("SettingChanged", null);
                    saved = true;
                    break;
                }
                catch (IOException ex)
                {
                    Log.Error("保存配置文件发生IOException异常：" + ex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error("保存配置文件发生异常：" + ex.Message);
                }
                finally
                {
                    times++;
                }

                await Task.Delay(100);
            }

            if (!saved)
            {
                Log.Error("保存配置文件失败：超时5秒");
                throw new IOException("保存配置文件失败：超时5秒");
            }
        }

        /// <summary>
        /// 快速获取本地配置信息
        /// </summary>
        /// <returns></returns>
        public static async Task<SettingModel> GetFastSettingAsync()
        {
            // Reads the file without taking _asyncLock and falls back to the locked
            // GetSettingAsync only when the read yields null; on a later call that fallback also
            // returns null.
            var setting = await GetLocalSettingAsync();
            if (setting != null)
            {
                return setting;
            }

            return await GetSettingAsync();
        }

        /// <summary>
        /// 获取本地配置信息
        /// </summary>
        /// <returns></returns>
        private static async Task<SettingModel> GetLocalSettingAsync()
        {
            if (!File.Exists(NewSettingPath))
            {
                Log.Warn("获取本地配置信息失败：文件不存在");
                return null;
            }

            // Only failures to open or read the file are retried, up to 50 times 100 ms apart,
            // after which null is returned; a deserialization error returns null at once because
            // the inner catch handles it inside the loop.
            int times = 0;
            while (times < 50)
            {
                try
                {
                    // FileShare.Read allows other readers but fails while SaveToLocalAsync holds
                    // the file exclusively; such failures go to the IOException branch and are
                    // retried.
                    using (FileStream fs = new FileStream(NewSettingPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                        {
                            try
                            {
                                return JsonConvert.DeserializeObject<SettingModel>(await reader.ReadToEndAsync());
                            }
                            catch (Exception e)
                            {
                                Log.Warn("反序列化配置文件发生异常：" + e);
                                return null;
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    Log.Error("读取配置文件发生IOException异常：" + ex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error("读取配置文件发生异常：" + ex.Message);
                }

                await Task.Delay(100);
            }

            return null;
        }

        /// <summary>
        /// 设置本机配置并保存到远程
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static async Task SaveToLocalAndRemote(SettingModel setting)
        {
            // Asks the service for its current Version so the upload can be made newer; -999 is
            // the value GetVersionByIdAsync returns for any failure.
            long remoteVersion = await GetVersionByIdAsync(setting.Id);
            if (remoteVersion == -999)
            {
                Log.Warn("获取远程版本发生异常，只保存到本地");
                await SaveToLocalAsync(setting);
                return;
            }

            // For example, local 4 and remote 6 gives 7, while local 8 and remote 6 keeps 8.
            if (setting.Version <= remoteVersion)
                setting.Version = remoteVersion + 1;

            // A failed upload is not reported here and the local write still happens. After a
            // successful upload SaveToRemoteAsync has already written the file, so the second
            // write only refreshes UpdateTime and raises SettingChanged again.
            await SaveToRemoteAsync(setting);
            await SaveToLocalAsync(setting);
        }

        /// <summary>
        /// 获取远程配置，并替换到本地
        /// </summary>
        /// <returns></returns>
        public static async Task GetRemoteSettingToLocal()
        {
            Log.Info("获取远程配置替换到本地");
            var (hardwareId, hardwareRaw) = await MacHelper.GetUniqueId();

            // Looks up the record by the current hardware id and writes it locally only when the
            // request succeeded and returned data. Versions are not compared, so a newer local
            // file is overwritten.
            var result = await GetRemoteSettingAsync(hardwareId);
            if (result.Item2 != null && result.Item1 && result.Item2 != null)
            {
                await SaveToLocalAsync(result.Item2);
            }
        }

        /// <summary>
        /// 获取应用的版本
        /// </summary>
        /// <returns></returns>
        private static string GetAppVersion()
        {
            // Returns the fixed string "9999.0.0.0" whenever Common.InstallerPath is not blank,
            // otherwise null; the result is compared with the stored AppVersion and written into
            // every uploaded setting.
            if (!string.IsNullOrWhiteSpace(Common.InstallerPath))
            {
                return new Version(9999, 0, 0, 0).ToString();
            }
            else
            {
                Log.Error($"GetAppVersion(), 程序目录 '{ConfigHelper.SelleVikFolder}' 不存在");
                return null;
            }
        }

        /// <summary>
        /// 设置配置文件
        /// </summary>
        public async static void SetValue(string key, string value)
        {
            // Only the keys "MuticastChannel" and "DeviceRole" change anything, and any other key
            // returns without saving. A null result from GetSettingAsync, such as on a later call
            // with no local file, drops the change without saving anything.
            var setting = await GetSettingAsync();
            if (setting != null)
            {
                bool needSave = true;
                switch (key)
                {
                    case "MuticastChannel":
                        setting.MuticastChannel = value;
                        break;
                    case "DeviceRole":
                        setting.DeviceRole = value;
                        break;
                    default:
                        needSave = false;
                        break;
                }

                if (needSave)
                {
                    // Raised here, and raised again to the remote Version + 1 by
                    // SaveToLocalAndRemote if it is still not above that Version.
                    setting.Version++;
                    try
                    {
                        await SaveToLocalAndRemote(setting);
                    }
                    catch (Exception ex)
                    {
                        // async void: an exception left here would end the process.
                        Log.Error("SetValue 保存配置发生异常：" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 读取注册表。如果打包的时候放到 "SOFTWARE\\WOW6432Node\\Dalmeren.selleVik" 路径下，在64位系统中会自动被重定向注册表路径
        /// </summary>
        private static string GetDalmerenValue(string name)
        {
            try
            {
                // Opens the key under HKLM read-only. A missing key leaves registryKey null, and
                // the null-conditional chain then gives null; values are trimmed and blank ones
                // become null, so callers fall back to their defaults.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(RegHelper.SelleVikKey, false))
                {
                    string value = registryKey?.GetValue(name)?.ToString()?.Trim();
                    if (value == null || string.IsNullOrWhiteSpace(value))
                        return null;
                    return value;
                }
            }
            catch (Exception ex)
            {
                Log.Error($@"SOFTWARE\Dalmeren.selleVik\" + name + " 注册表访问异常：" + ex.Message);
                return null;
            }
        }
    }
}
