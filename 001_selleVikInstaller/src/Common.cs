/*
 * Holds the installer's shared state as static members: file names, fixed paths, the service list,
 * the selected panel groups, and school and device identifiers. The identity and install
 * properties read and write through RegHelper on every access and hold nothing in memory.
 * MachineID and MachineName create and store a value on their first read when the registry lacks
 * one, while DeviceRole falls back to "0" without writing anything.
 */
using System;
using selleVik.Installer.Helper;
using selleVik.Installer.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace selleVik.Installer
{
    public static class Common
    {
        public static string IgnoreGroupName;

        #region 卸载

        /// <summary>
        /// 卸载需要
        /// </summary>
        public const string InstallerWindowsPath = @"C:\Windows\Installer\{F0AF1060-CAE3-464E-81FD-D53C3A6D2AAC}";

        /// <summary>
        /// 卸载需要
        /// </summary>
        public const string InstallerInstallShieldPath = @"C:\Program Files (x86)\InstallShield Installation Information\{F0AF1060-CAE3-464E-81FD-D53C3A6D2AAC}";

        /// <summary>
        /// 卸载需要
        /// </summary>
        public const string InstallerProductionNumber = @"0601FA0F3EACE46418DF5DC3A3D6A2CA";

        /// <summary>
        /// 应用程序图标的文件
        /// </summary>
        public static string IconFile;

        /// <summary>
        /// HistoryUnInstallerFile
        /// </summary>
        public static string HistoryUnInstallerFile;

        /// <summary>
        /// 学生版卸载 Handle.exe 部署工具
        /// </summary>
        public static string UnInstallerFile;

        /// <summary>
        /// 教室版 Office 插件
        /// </summary>
        public static string VstoFile;

        /// <summary>
        /// Vsto 下载地址
        /// </summary>
        public static string VstoUrl;

        /// <summary>
        /// Vsto 文件MD5
        /// </summary>
        public static string VstoFileMD5;

        /// <summary>
        /// Handle 工具包，使用此工具对应用程序进行劫持
        /// </summary>
        public static string HandleFile;

        /// <summary>
        /// 安装配置文件
        /// </summary>
        public static string ConfigFile;

        /// <summary>
        /// 配置功能面板的文件
        /// </summary>
        public static string PanelGroupFile = "PanelGroup.json";

        /// <summary>
        /// 支持的应用程序介绍信息文件
        /// </summary>
        public const string RTFFile = "License.rtf";

        public const string AreaFile = "area.json";

        /// <summary>
        /// 数据正在文件夹
        /// </summary>
        public const string DataPath = "D:\\ApplicationData\\";

        /// <summary>
        /// 存储配置文件的文件夹
        /// </summary>
        public const string ConfigFolder = "Config";

        /// <summary>
        /// 学生版卸载的服务列表
        /// </summary>
        public static List<WinService> ServicesList = new List<WinService>
        {
            new WinService { Name = "selleVik BehaviorLoggingService", FileFullName = @"Service\selleVik.BehaviorLoggingService.exe" },
            new WinService { Name = "selleVik DownloadPatchService", FileFullName = @"Service\selleVik.DownloadPatchService.exe" },
            new WinService { Name = "selleVik LogAndMsgService", FileFullName = @"Service\selleVik.LogAndMsgService.exe" },
            new WinService { Name = "selleVik MonitoringService", FileFullName = @"Service\selleVik.MonitoringService.exe" },
        };

        /// <summary>
        /// 过滤360绑架劫持 Explorer.exe
        /// </summary>
        public static string[] SpecifySecuritySoftware = { "金山毒霸", "360 杀毒", "360 安全卫士" };

        /// <summary>
        /// 写入防火墙的命令
        /// </summary>
        public static string FirewallInstruction;

        /// <summary>
        /// 默认组播地址
        /// </summary>
        public static string DefaultMuticastChannel = "224.138.1.106";

        /// <summary>
        /// 配置的组播地址
        /// </summary>
        public static string MuticastChannel = DefaultMuticastChannel;
        #endregion

        /// <summary>
        /// 过滤应用程序列表
        /// </summary>
        public static List<string> IgnoreAppList { get; set; } = new List<string>();

        /// <summary>
        /// 过滤显示应用程序图片以雷公软件
        /// </summary>
        public static List<string> IgnoreIconAppList { get; set; }

        /// <summary>
        /// 默认支持的应用程序名称
        /// </summary>
        public static List<string> DefaultAppList { get; set; } = new List<string> { "师大易教", "课件播放" };

        /// <summary>
        /// 已勾选的功能面板组
        /// </summary>
        public static ObservableCollection<FunctionPanelGroupsModel> SelectedPanelGroupsList
        {
            // Made on first use, so Common itself loads without the WPF types the apps carry.
            get => _selectedPanelGroupsList ?? (_selectedPanelGroupsList = new ObservableCollection<FunctionPanelGroupsModel>());
            // Null may be assigned; the getter then creates a fresh empty collection on the next
            // read.
            set => _selectedPanelGroupsList = value;
        }
        /// <summary>
        /// Stays null until SelectedPanelGroupsList is first read.
        /// </summary>
        private static ObservableCollection<FunctionPanelGroupsModel> _selectedPanelGroupsList;

        /// <summary>
        /// 学校ID
        /// </summary>
        public static string SchoolId { get; set; }

        /// <summary>
        /// 学校ID
        /// </summary>
        public static string RecordSchoolId { get; set; }

        /// <summary>
        /// 注册到学校的设备ID
        /// </summary>
        public static string DeviceId { get; set; }

        /// <summary>
        /// 安装包的临时文件夹，用于存放从在线安装器里下载的安装器
        /// </summary>
        public static string InstallerTempPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selleVik.Installer").CreateFolderIfNotExist();

        /// <summary>
        /// 安装包文件路径
        /// </summary>
        public static string InstallerPath { get; set; }

        /// <summary>
        /// 更新工具包文件路径
        /// </summary>
        public static string UpdaterPath { get; set; }

        /// <summary>
        /// 更新工具包文件夹
        /// </summary>
        public static string UpdaterFolder { get; set; } = "Updater";

        /// <summary>
        /// 卸载包文件路径
        /// </summary>
        public static string UninstallPath { get; set; }

        /// <summary>
        /// 教室学生版的垃圾清理版本号
        /// </summary>
        public static string TrashVersion
        {
            get
            {
                // Read from the registry on every access; no value is kept in memory.
                return RegHelper.GetRegistry("selleVik.TrashVersion");
            }
            set
            {
                RegHelper.WriteRegistry("selleVik.TrashVersion", value);
            }
        }

        /// <summary>
        /// 是否已删除过垃圾清理
        /// </summary>
        public static bool IsDeletedTrashVersion
        {
            get
            {
                // A missing or unparsable registry value reads as false.
                if (bool.TryParse(RegHelper.GetRegistry("selleVik.IsDeletedTrashVersion"), out bool value))
                    return value;
                else
                    return false;
            }
            set
            {
                // bool.ToString writes "True" or "False", which bool.TryParse in the getter reads
                // back.
                RegHelper.WriteRegistry("selleVik.IsDeletedTrashVersion", value.ToString());
            }
        }

        /// <summary>
        /// 客户端ID
        /// </summary>
        public static string MachineID
        {
            get
            {
                var id = RegHelper.GetRegistry("MachineID");
                // A whitespace-only value counts as missing, the same as null.
                if (id != null && !string.IsNullOrWhiteSpace(id))
                {
                    return id;
                }
                else
                {
                    // A new GUID is created and written under the same key the getter reads, so
                    // later reads return it rather than another one. The silent-install report
                    // uses this value when no device ID is set.
                    id = Guid.NewGuid().ToString();
                    RegHelper.WriteRegistry("MachineID", id);
                    return id;
                }
            }
            set
            {
                RegHelper.WriteRegistry("MachineID", value);
            }
        }

        /// <summary>
        /// 教室主讲设备角色：0主讲设备，1辅助讲台
        /// </summary>
        public static string DeviceRole
        {
            get
            {
                var id = RegHelper.GetRegistry("PrimaryScreen.DeviceRole");
                if (id != null && !string.IsNullOrWhiteSpace(id))
                    return id;

                // A missing or blank role reads as "0", the main device per the summary. It is not
                // written back, so the registry stays empty until the setter runs.
                return "0";
            }
            set
            {
                RegHelper.WriteRegistry("PrimaryScreen.DeviceRole", value);
            }
        }

        /// <summary>
        /// 客户端的机器名称
        /// </summary>
        public static string MachineName
        {
            get
            {
                var name = RegHelper.GetRegistry("MachineName");

                if (name != null && !string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
                else
                {
                    // The OS computer name is the fallback, then "pc_" plus a GUID when that is
                    // blank; whichever is chosen is saved under the same key.
                    name = System.Environment.MachineName;
                    if (string.IsNullOrWhiteSpace(name))
                        name = "pc_" + Guid.NewGuid().ToString();
                    RegHelper.WriteRegistry("MachineName", name);
                    return name;
                }
            }
            set
            {
                RegHelper.WriteRegistry("MachineName", value);
            }
        }

        /// <summary>
        /// 程序ID
        /// </summary>
        public static string ApplicationIDRegistryKey
        {
            get
            {
                // No default is applied; whatever GetRegistry returns is passed through.
                return RegHelper.GetRegistry("selleVik.ApplicationID");
            }
            set
            {
                RegHelper.WriteRegistry("selleVik.ApplicationID", value);
            }
        }

        /// <summary>
        /// 获取安装包的产品名称
        /// </summary>
        public static string RegInstallerProductName
        {
            get
            {
                // Read through GetInstallerRegistry rather than GetRegistry. App treats any
                // non-empty value as a sign the product is installed, and offers repair or
                // uninstall, or runs the configuration-only silent update.
                return RegHelper.GetInstallerRegistry("ProductName");
            }
        }

        /// <summary>
        /// 已安装的路径
        /// </summary>
        public static string RegInstalledPath
        {
            get
            {
                // App preselects this folder only when it exists on disk, and passes it to the
                // silent configuration update.
                return RegHelper.GetRegistry("path");
            }
            set
            {
                RegHelper.WriteRegistry("path", value);
            }
        }

        /// <summary>
        /// 传统安装版卸载程序路径
        /// </summary>
        public static string InstallerShieldUninstaller
        {
            // Read-only, taken from the "UninstallString" value that GetInstallShieldRegistry
            // returns.
            get { return RegHelper.GetInstallShieldRegistry("UninstallString"); }
        }

        /// <summary>
        /// 退出安装的提醒消息
        /// </summary>
        /// <returns></returns>
        public static MessageBoxResult CloseingMessage()
        {
            // No owner window is passed, and the YesNo buttons limit the result to Yes or No.
            return MessageBox.Show("当前操作尚未完成，确定要退出安装程序吗？", "退出安装", MessageBoxButton.YesNo);
        }
    }
}
