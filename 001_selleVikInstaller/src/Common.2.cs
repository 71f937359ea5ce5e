using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using selleVik.Installer.Helper;
using selleVik.Installer.Model;
using selleVik.Update.Utils.DataExtensions;
using selleVik.Update.Utils.Http;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;

namespace selleVik.Installer
{
    public static class HttpFunctions
    {
        public const string AppId = "YOUR_APP_ID";
        public const string AppKey = "YOUR_APP_KEY";

        /// <summary>
        /// A single static signed client is shared by all requests. Its 20-second timeout applies
        /// to each call, on top of any cancellation token passed in.
        /// </summary>
        private static readonly SignHttpClient _signHttpClient = new SignHttpClient(AppId, AppKey, TimeSpan.FromSeconds(20));

        /// <summary>
        /// This is one shared instance, so sockets are reused across the installer's lifetime
        /// instead of being opened per request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(20)
        };

        public static async Task<VersionInfo> GetLatestVersionAsync(System.Threading.CancellationToken token)
        {
            var url = App.UrlPrefix.UrlCombine("update/Manage/GetLatestVersion");
            var str = await _signHttpClient.GetAsync<string>(App.UrlPrefix.UrlCombine("update/Manage/GetLatestVersion"), token);

            // JObject.Parse throws on invalid JSON or on a top-level array, so a malformed
            // response surfaces as an exception rather than a null.
            var jObject = JObject.Parse(str);

            // Success is only the string "0" in "result". A numeric 0 still matches because
            // Value<string> converts it, but a missing field gives null and throws. The "info"
            // text is carried into the exception message.
            if (jObject.Value<string>("result") != "0")
            {
                throw new Exception("获取最新版本失败，msg:" + jObject.Value<string>("info"));
            }

            // A response with no "data" token returns null instead of throwing, so callers must
            // handle a null VersionInfo.
            var versionInfo = jObject.SelectToken("data")?.ToObject<VersionInfo>();
            return versionInfo;


        }

        /// <summary>
        /// The body must be a JSON object. Any non-object response throws from JObject.Parse.
        /// </summary>
        public static async Task<JObject> GetHttpRequest(string url,System.Threading.CancellationToken token=default)
        {
          var str = await _signHttpClient.GetAsync<string>(url, token);

            return JObject.Parse(str);
        }

        public static async Task<JObject> PostHttpRequest(string url, string reqStr, System.Threading.CancellationToken token = default)
        {
            var str = await _signHttpClient.PostAsync<string>(url, reqStr, token);

            return JObject.Parse(str);
        }

    }
    public static class Common
    {
        public static string IgnoreGroupName;

        public const string InstallerWindowsPath = @"C:\Windows\Installer\{F0AF1060-CAE3-464E-81FD-D53C3A6D2AAC}";
        public const string InstallerInstallShieldPath = @"C:\Program Files (x86)\InstallShield Installation Information\{F0AF1060-CAE3-464E-81FD-D53C3A6D2AAC}";
        public const string InstallerProductionNumber = "0601FA0F3EACE46418DF5DC3A3D6A2CA";

        public static List<string> IgnoreAppList
        {
            get;
            set;
        }
        public static List<string> IgnoreIconAppList { get; set; }

        public static List<string> DefaultAppList { get; set; }

        public static ObservableCollection<FunctionPanelGroupsModel> SelectedPanelGroupsList
        {
            get; set;
        }


        #region 注册机器信息
        public static string SchoolId { get; set; }
        public static string RecordSchoolId { get; set; }
        public static string DeviceId {get;set; }
        public static string InstallerTempPath
        {
            get;
            set;
        }
        public static string InstallerPath
        {
            get;
            set;
        }
        public static string UpdaterPath
        {
            get; set;
        }

        public static string UpdaterFolder
        {
            get;
            set;
        }
        public static string UninstallPath
        {
            get;
            set;
        }

        public static string IconFile;

        public static string HistoryUnInstallerFile;

        public static string UnInstallerFile;

        /// <summary>
        /// There is no caching. Every get and set goes straight to the registry, so reads see
        /// writes made by other processes.
        /// </summary>
        public static string TrashVersion
        {
            get
            {
                return RegHelper.GetRegistry("selleVik.TrashVersion");
            }
            set
            {
                RegHelper.WriteRegistry("selleVik.TrashVersion",value);
            }
        }
        /// <summary>
        /// A missing or unparseable value reads as false. The setter stores bool.ToString(), which
        /// is "True" or "False", and bool.TryParse accepts either case, so round-trips hold.
        /// </summary>
        public static bool IsDeletedTrashVersion
        {
            get
            {
                var result = bool.TryParse(RegHelper.GetRegistry("selleVik.IsDeletedTrashVersion"), out var r);
                if (result)
                {
                    return r;
                }
                return false;
            }
            set
            {
                RegHelper.WriteRegistry("selleVik.IsDeletedTrashVersion",value.ToString());
            }
        }


        /// <summary>
        /// Reading this property has a side effect. When the registry value is missing or
        /// whitespace, a new GUID is generated and written back, so the first read fixes the ID for
        /// later runs. Writing an empty value makes the next read generate a fresh ID.
        /// </summary>
        public static string MachineID
        {
            get
            {
                var machineID = RegHelper.GetRegistry("MachineID");
                // The null check is already covered by IsNullOrWhiteSpace. Both paths treat
                // whitespace the same as a missing value.
                if (machineID != null && !string.IsNullOrWhiteSpace(machineID))
                {
                    return machineID;
                }
               

                var id = Guid.NewGuid().ToString();

                RegHelper.WriteRegistry("MachineID",id);
                return id;
            }
            set
            {
                RegHelper.WriteRegistry("MachineID", value);
            }
        }

        /// <summary>
        /// Unlike MachineID, a missing or whitespace role is not persisted. The getter returns "0"
        /// on every read until something assigns a value.
        /// </summary>
        public static string DeviceRole
        {
            get
            {
                var machineID = RegHelper.GetRegistry("PrimaryScreen.DeviceRole");
                if (machineID != null && !string.IsNullOrWhiteSpace(machineID))
                {
                    return machineID;
                }


                return "0";
            }
            set
            {
                RegHelper.WriteRegistry("PrimaryScreen.DeviceRole", value);
            }
        }

        /// <summary>
        /// Resolution order is stored value, then Environment.MachineName, then "pc_" plus a new
        /// GUID. Whichever value wins is written to the registry, so later renaming the computer
        /// does not change the result.
        /// </summary>
        public static string MachineName
        {
            get
            {
                var machineName = RegHelper.GetRegistry("MachineName");

                if (machineName != null && !string.IsNullOrWhiteSpace(machineName))
                {
                    return machineName;
                }

                machineName = System.Environment.MachineName;

                if (string.IsNullOrWhiteSpace(machineName))
                {
                    machineName = "pc_" + Guid.NewGuid().ToString();
                }

                RegHelper.WriteRegistry("MachineName", machineName);

                return machineName;
            }
            set
            {
                RegHelper.WriteRegistry("MachineName", value);

            }
        }




        public static string ApplicationIDRegistryKey
        {
            get
            {
                return RegHelper.GetRegistry("selleVik.ApplicationID");
            }
            set
            {
                RegHelper.WriteRegistry("selleVik.ApplicationID", value);
            }
        }
        #endregion


        public static string RegInstallerProductName
        {
            get
            {
                return RegHelper.GetInstallerRegistry("ProductName");
            }
        }

        public static string RegInstalledPath
        {
            get
            {
                return RegHelper.GetRegistry("path");
            }

            set
            {
                RegHelper.WriteRegistry("path", value);
            }
        }

        public static string InstallerShieldUninstaller
        {
            get
            {
                return RegHelper.GetInstallShieldRegistry("UninstallString");
            }
        }

        public static string VstoFile;
        public static string VstoUrl;
        public static string VstoFileMD5;
        public static string HandleFile;


        public const string ConfigFolder = "Config";

        public static string ConfigFile;

        public static string PanelGroupFile;

        public const string RTFFile = "License.rtf";

        #region IOS文件路径

        public const string AreaFile = "area.json";

        public const string DataPath = @"D:\ApplicationData\";

        #endregion

        public static List<WinService> ServicesList;

        /// <summary>
        /// These display names are compared as plain strings, so they must match the installed
        /// products' names exactly.
        /// </summary>
        public static string[] SpecifySecuritySoftware = { "金山毒霸", "360 杀毒", "360 安全卫士" };

        public static string FirewallInstruction;

        /// <summary>
        /// This returns Yes when the user confirms quitting. Callers cancel the close on No.
        /// </summary>
        public static MessageBoxResult CloseingMessage()
        {
            return MessageBox.Show("安装没有完成，真要退出安装程序吗?", "退出安装", MessageBoxButton.YesNo);
        }

        #region 组播

        public static string DefaultMuticastChannel;
        public static string MuticastChannel;
        #endregion



   
    }

    /// <summary>
    /// This pairs a service name with its executable's full path, as held in ServicesList.
    /// </summary>
    public class WinService
    {
        public string Name { get; set; }

        public string FileFullName { get; set; }

       
    }

 
}
