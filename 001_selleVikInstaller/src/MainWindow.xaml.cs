using Microsoft.Win32;
using Newtonsoft.Json;
using selleVik.Installer.Extensions;
using selleVik.Installer.Helper;
using selleVik.Installer.Messager;
using selleVik.Installer.Model;
using selleVik.Installer.Model.ViewModels;
using selleVik.Installer.SettingWindows;
using selleVik.WpfToolkits.Controls;
using selleVik.WpfToolkits.SimpleMVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace selleVik.Installer
{
    /// <summary>
    /// The installer's window: the wizard in <see cref="WindowsType"/> order, and the silent
    /// install and configuration update of command mode, where it shows nothing.
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        #region 退出码
        private const int Success = 0;
        private const int Failed = 1;
        private const int DownloadFailed = 4;
        private const int WriteFailed = 5;
        private const int ServiceFailed = 6;
        #endregion

        private const string ProductName = "师大易教";
        private const string UninstallerFile = "selleVik.Uninstaller.exe";

        #region 绑定数据
        public WindowsType Step { get; set; } = WindowsType.Welcome;
        public int StepIndex => (int)Step;
        public string StepTitle => StepTitles[(int)Step];
        public bool IsBusy { get; set; }
        public bool PreviousIsEnabled => !IsBusy && !new[] { WindowsType.Welcome, WindowsType.SetupApps, WindowsType.EnvironmentDetection, WindowsType.Complete }.Contains(Step);
        public bool NextIsEnabled => !IsBusy && (Step != WindowsType.License || LicenseAccepted) && (Step != WindowsType.Directory || !string.IsNullOrWhiteSpace(SelectedFolder));
        public string NextText => Step == WindowsType.Complete ? "完成" : Step == WindowsType.SetupApps ? "重试" : "下一步";

        public string SelectedFolder { get; set; } = @"C:\Program Files (x86)\selleVik";
        public LicenseType License { get; set; } = LicenseType.不接受;
        public bool LicenseAccepted { get => License == LicenseType.接受; set => License = value ? LicenseType.接受 : LicenseType.不接受; }
        public ObservableCollection<FunctionPanelGroupsModel> SelectedApps { get; set; }
        public int ProcessValue { get; set; }
        public string ProcessText { get; set; }
        public string DetectionText { get; set; }
        public string CompleteText { get; set; }

        public RoleType[] Roles { get; } = (RoleType[])Enum.GetValues(typeof(RoleType));
        public RoleType Role { get; set; } = RoleType.个人电脑;
        public string MuticastChannel { get; set; } = Common.MuticastChannel;

        public CatalogType[] CatalogTypes { get; } = (CatalogType[])Enum.GetValues(typeof(CatalogType));
        public CatalogType CatalogType { get; set; } = CatalogType.小学;
        public string SchoolName { get; set; }
        public string SchoolShortName { get; set; }
        public List<AreaModel> Provinces { get; private set; } = new List<AreaModel>();
        public AreaModel Province { get; set; }
        public AreaModel City { get; set; }
        public AreaModel Area { get; set; }
        public string DeviceLocation { get; set; }
        public string Place { get; set; }
        public string ClassName { get; set; }
        #endregion

        private static readonly string[] StepTitles =
        {
            "欢迎", "许可协议", "选择安装目录", "选择应用", "正在安装", "环境检测", "设置设备角色", "设置学校", "设置基本信息", "安装完成"
        };

        public MainWindow(bool isSilent, bool isInstalled)
        {
            InitializeComponent();
            Title = ProductName + (isInstalled ? " 修复" : " 安装");
            Closing += MainWindow_Closing;
            if (!isSilent)
            {
                Provinces = AreaModel.GetAreaList() ?? new List<AreaModel>();
            }
        }

        #region 命令
        public ICommand PreviousCommand => new RelayCommand(() => Step = Step - 1);

        public ICommand NextCommand => new RelayCommand(async () => await NextAsync());

        public ICommand CancelCommand => new RelayCommand(Close);

        public ICommand OpenLicenseCommand => new RelayCommand(() => new LicenseWindow { Owner = this }.ShowDialog());

        public ICommand BrowseCommand => new RelayCommand(() =>
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SelectedFolder })
            {
                if (dialog.ShowDialog(new WindowWrapper(new WindowInteropHelper(this).Handle)) == System.Windows.Forms.DialogResult.OK)
                    SelectedFolder = dialog.SelectedPath;
            }
        });

        public ICommand SelectAppsCommand => new RelayCommand(() =>
        {
            new SelectAppsWindow { SelectedFolder = SelectedFolder, Owner = this }.ShowDialog();
            SelectedApps = Common.SelectedPanelGroupsList;
        });

        public ICommand ChannelCommand => new RelayCommand(() =>
        {
            new ChannelWindow { Owner = this }.ShowDialog();
            MuticastChannel = Common.MuticastChannel;
        });
        #endregion

        #region 向导
        private async Task NextAsync()
        {
            switch (Step)
            {
                case WindowsType.Complete:
                    Close();
                    return;
                case WindowsType.SelectApps:
                case WindowsType.SetupApps:
                    Step = WindowsType.SetupApps;
                    IsBusy = true;
                    var code = await InstallAsync(SelectedFolder, SelectedApps.ToList(), false);
                    IsBusy = false;
                    if (code != Success)
                    {
                        ProcessText = $"安装失败（错误码 {code}），请检查网络后点击“重试”。";
                        return;
                    }
                    Step = WindowsType.EnvironmentDetection;
                    DetectionText = await Task.Run(() => DetectEnvironment());
                    return;
                case WindowsType.SetBaseInfo:
                    Step = WindowsType.Complete;
                    IsBusy = true;
                    var saved = await SaveSettingAndShortcutsAsync(true);
                    IsBusy = false;
                    CompleteText = saved == Success ? ProductName + "已安装完成，点击“完成”退出安装向导。" : $"{ProductName}已安装，但保存本机配置失败（错误码 {saved}）。";
                    App.IsFinished = true;
                    return;
            }

            Step = Step + 1;
            if (Step == WindowsType.SelectApps && Common.SelectedPanelGroupsList.Count == 0)
                Common.SelectedPanelGroupsList = new ObservableCollection<FunctionPanelGroupsModel>(GetDefaultApps());
            if (Step == WindowsType.SelectApps)
                SelectedApps = Common.SelectedPanelGroupsList;
            if (Step == WindowsType.SetSchool && string.IsNullOrEmpty(SchoolName))
                FillFromConfig();
        }

        private void FillFromConfig()
        {
            var config = new ConfigModel().GetDefaultSetting();
            if (config == null) return;
            SchoolName = config.SchoolName;
            DeviceLocation = config.DeviceLocation;
            if (Enum.TryParse(config.CatalogTypeName, out CatalogType catalogType))
                CatalogType = catalogType;
        }

        private string DetectEnvironment()
        {
            var lines = new List<string>
            {
                PPTCheckHelper.CheckVsto() ? "Office 插件运行环境（VSTO）：已安装" : "Office 插件运行环境（VSTO）：未安装",
            };
            if (PPTCheckHelper.IsWpsInstalled())
                lines.Add(PPTCheckHelper.UpdateWpsReg() ? "WPS：已安装，兼容配置已写入" : "WPS：已安装，兼容配置写入失败");
            else
                lines.Add("WPS：未安装");
            var security = FindSecuritySoftware();
            lines.Add(security.Count == 0 ? "未发现会拦截安装的安全软件" : "发现安全软件：" + string.Join("、", security) + "，如遇拦截请允许师大易教运行");
            return string.Join(Environment.NewLine, lines);
        }

        private static List<string> FindSecuritySoftware()
        {
            var found = new List<string>();
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            foreach (var view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                try
                {
                    using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                    using (var uninstall = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false))
                    {
                        foreach (var name in uninstall?.GetSubKeyNames() ?? new string[0])
                        {
                            using (var app = uninstall.OpenSubKey(name, false))
                            {
                                var displayName = app?.GetValue("DisplayName") as string;
                                found.AddRange(Common.SpecifySecuritySoftware.Where(s => displayName != null && displayName.Contains(s)));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"检测安全软件失败：{hive}/{view}，{ex.Message}");
                }
            }
            return found.Distinct().ToList();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!App.IsFinished && Common.CloseingMessage() != MessageBoxResult.Yes)
                e.Cancel = true;
        }
        #endregion

        #region 卸载
        /// <summary>
        /// Runs the installed uninstaller (the Add/Remove Programs UninstallString, else the one in
        /// the install folder) and waits for it to exit.
        /// </summary>
        public async Task StartUnstaller(bool isUpgrade)
        {
            var uninstaller = Common.InstallerShieldUninstaller?.Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(uninstaller) || !File.Exists(uninstaller))
                uninstaller = Common.RegInstalledPath.PathCombine(UninstallerFile);
            if (string.IsNullOrWhiteSpace(uninstaller) || !File.Exists(uninstaller))
            {
                Log.Error("未找到卸载程序：" + uninstaller);
                MessageBox.Show("未找到卸载程序，请通过控制面板卸载。", "提示");
                return;
            }
            Log.Info($"启动卸载程序：{uninstaller}，升级：{isUpgrade}");
            using (var process = Process.Start(new ProcessStartInfo(uninstaller, isUpgrade ? "upgrade" : string.Empty) { UseShellExecute = true }))
            {
                await Task.Run(() => process?.WaitForExit());
            }
        }
        #endregion

        #region 静默安装
        public async Task<int> RunSilentInstallAsync(SilentInstallRequest request, bool useTestEnvironment)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(request.MachineName))
                    Common.MachineName = request.MachineName;
                Common.SelectedPanelGroupsList = new ObservableCollection<FunctionPanelGroupsModel>(GetDefaultApps());
                var code = await InstallAsync(SelectedFolder, Common.SelectedPanelGroupsList.ToList(), useTestEnvironment);
                return code == Success ? await SaveSettingAndShortcutsAsync(false) : code;
            }
            catch (Exception ex)
            {
                Log.Error("静默安装失败：" + ex);
                return Failed;
            }
        }

        public async Task<int> RunSilentConfigurationUpdateAsync(SilentInstallRequest request, string installedPath, bool useTestEnvironment)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(installedPath) || !Directory.Exists(installedPath))
                {
                    Log.Error("已安装目录不存在：" + installedPath);
                    return Failed;
                }
                try
                {
                    PrepareFolder(installedPath, useTestEnvironment);
                    WriteInstallInfo();
                    if (!string.IsNullOrWhiteSpace(request.MachineName))
                        Common.MachineName = request.MachineName;
                }
                catch (Exception ex)
                {
                    Log.Error("更新本机配置失败：" + ex);
                    return WriteFailed;
                }
                return await Task.Run(() => StartServices(installedPath)) ? Success : ServiceFailed;
            }
            catch (Exception ex)
            {
                Log.Error("静默更新配置失败：" + ex);
                return Failed;
            }
        }
        #endregion

        #region 安装
        private static List<FunctionPanelGroupsModel> GetDefaultApps() =>
            (FunctionPanelGroupsModel.GetPanelGroups() ?? new List<FunctionPanelGroupsModel>())
                .Where(a => Common.DefaultAppList.Contains(a.Name)).ToList();

        /// <summary>
        /// Installs the latest package with the given apps into the folder and registers it.
        /// Returns an exit code; nothing escapes.
        /// </summary>
        private async Task<int> InstallAsync(string folder, List<FunctionPanelGroupsModel> apps, bool useTestEnvironment)
        {
            try
            {
                ProcessValue = 0;
                ProcessText = "正在准备安装目录";
                try
                {
                    PrepareFolder(folder, useTestEnvironment);
                }
                catch (Exception ex)
                {
                    Log.Error("创建安装目录失败：" + ex);
                    return WriteFailed;
                }

                ProcessText = "正在下载安装包";
                VersionInfo version;
                string package;
                try
                {
                    version = await HttpFunctions.GetLatestVersionAsync(CancellationToken.None);
                    package = Path.Combine(Common.InstallerTempPath, $"selleVik_{version.Version}.zip");
                    if (!await DownloadPackageAsync(version, package))
                        return DownloadFailed;
                }
                catch (Exception ex)
                {
                    Log.Error("下载安装包失败：" + ex);
                    return DownloadFailed;
                }

                ProcessText = "正在安装文件";
                ProcessValue = 60;
                try
                {
                    await Task.Run(() =>
                    {
                        StopServices();
                        ExtractPackage(package, folder);
                        WritePanelGroups(apps);
                    });
                    ProcessValue = 75;
                    ProcessText = "正在写入注册表";
                    if (!(RegHelper.WriteRegistry("path", folder)
                        && RegHelper.WriteInstallerRegistry("ProductName", ProductName)
                        && RegHelper.WriteInstallShieldRegistry("DisplayName", ProductName)
                        && RegHelper.WriteInstallShieldRegistry("DisplayVersion", version.Version)
                        && RegHelper.WriteInstallShieldRegistry("InstallLocation", folder)
                        && RegHelper.WriteInstallShieldRegistry("UninstallString", Common.UninstallPath)))
                        return WriteFailed;
                    WriteInstallInfo();
                }
                catch (Exception ex)
                {
                    Log.Error("安装文件失败：" + ex);
                    return WriteFailed;
                }

                ProcessValue = 85;
                ProcessText = "正在注册服务";
                if (!await Task.Run(() => StartServices(folder)))
                    return ServiceFailed;

                ProcessValue = 100;
                ProcessText = "安装完成";
                return Success;
            }
            catch (Exception ex)
            {
                Log.Error("安装失败：" + ex);
                return Failed;
            }
        }

        /// <summary>
        /// Points the installer's paths at the folder; with the test flag, the bin\t marker makes
        /// every part of the product use the test configuration (Config_t).
        /// </summary>
        private static void PrepareFolder(string folder, bool useTestEnvironment)
        {
            folder.CreateFolderIfNotExist();
            Common.InstallerPath = folder;
            Common.UpdaterPath = Path.Combine(folder, Common.UpdaterFolder);
            Common.UninstallPath = Path.Combine(folder, UninstallerFile);
            ConfigHelper.SelleVikFolder = folder;
            var marker = Path.Combine(folder, "bin", "t");
            if (useTestEnvironment)
            {
                Path.GetDirectoryName(marker).CreateFolderIfNotExist();
                File.WriteAllText(marker, string.Empty);
            }
            ConfigHelper.UseTestEnvironment = useTestEnvironment || File.Exists(marker);
        }

        /// <summary>
        /// Downloads the package, resuming a partial file, until its MD5 matches.
        /// </summary>
        private async Task<bool> DownloadPackageAsync(VersionInfo version, string package)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (IsPackageValid(package, version.MD5)) return true;
                long from = File.Exists(package) ? new FileInfo(package).Length : 0;
                try
                {
                    using (var client = new HttpClient())
                    using (var file = new FileStream(package, FileMode.Append, FileAccess.Write))
                    {
                        await client.SliceDownloadAsync(version.PackageUrl, from, 0, file,
                            (read, total) => ProcessValue = (int)(60 * (from + read) / Math.Max(1, from + total)));
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"下载安装包失败（第{attempt + 1}次）：{ex.Message}");
                }
                if (IsPackageValid(package, version.MD5)) return true;
                File.Delete(package);
            }
            return false;
        }

        private static bool IsPackageValid(string package, string md5) =>
            string.Equals(package.ToFileMD5Bytes()?.ToHexString(), md5, StringComparison.OrdinalIgnoreCase);

        private static void ExtractPackage(string package, string folder)
        {
            using (var zip = ZipFile.OpenRead(package))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.Combine(folder, entry.FullName);
                    Path.GetDirectoryName(target).CreateFolderIfNotExist();
                    if (!string.IsNullOrEmpty(entry.Name))
                        entry.ExtractToFile(target, true);
                }
            }
        }

        /// <summary>
        /// The chosen apps, where FunctionPanelGroupsModel.GetLocalPanelGroups reads them.
        /// </summary>
        private static void WritePanelGroups(List<FunctionPanelGroupsModel> apps)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Application", "PanelGroup").CreateFolderIfNotExist();
            var model = new PanelGroupJsonModel { FunctionPanelGroupList = apps };
            File.WriteAllText(Path.Combine(folder, Common.PanelGroupFile), JsonConvert.SerializeObject(model), Encoding.UTF8);
        }

        /// <summary>
        /// install-info.json beside settingv1.json: the server the uninstaller reports to.
        /// </summary>
        private static void WriteInstallInfo()
        {
            var path = Path.Combine(Path.GetDirectoryName(SettingHelper.NewSettingPath), "install-info.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(new { ApiBaseUrl = App.UrlPrefix }), Encoding.UTF8);
        }

        private static void StopServices()
        {
            foreach (var service in Common.ServicesList)
            {
                using (var controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == service.Name))
                {
                    if (controller != null && controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }
        }

        /// <summary>
        /// Registers each service that is missing, then (re)starts all of them.
        /// </summary>
        private static bool StartServices(string folder)
        {
            try
            {
                StopServices();
                foreach (var service in Common.ServicesList)
                {
                    if (!ServiceController.GetServices().Any(s => s.ServiceName == service.Name))
                        ManagedInstallerClass.InstallHelper(new[] { "/LogFile=", Path.Combine(folder, service.FileFullName) });
                    using (var controller = new ServiceController(service.Name))
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("注册或启动服务失败：" + ex);
                return false;
            }
        }
        #endregion

        #region 配置
        /// <summary>
        /// Saves the device setting locally and to the server, then makes the shortcuts.
        /// </summary>
        private async Task<int> SaveSettingAndShortcutsAsync(bool withSchool)
        {
            try
            {
                var setting = await SettingHelper.GetFastSettingAsync() ?? new SettingModel();
                setting.MachineID = string.IsNullOrWhiteSpace(Common.DeviceId) ? Common.MachineID : Common.DeviceId;
                setting.MachineName = Common.MachineName;
                setting.DeviceRole = ((int)Role).ToString();
                setting.MuticastChannel = Common.MuticastChannel;
                if (withSchool)
                {
                    setting.SchoolName = SchoolName;
                    setting.SchoolShortName = SchoolShortName;
                    setting.CatalogType = CatalogType;
                    setting.Province = Province?.Name;
                    setting.City = City?.Name;
                    setting.Area = Area?.Name;
                    setting.DeviceLocation = DeviceLocation;
                    setting.Place = Place;
                    setting.ClassName = ClassName;
                }
                await SettingHelper.SaveToLocalAndRemote(setting);
                ShortcutCheckPoint.ShortcutCheck();
                return Success;
            }
            catch (Exception ex)
            {
                Log.Error("保存本机配置或创建快捷方式失败：" + ex);
                return WriteFailed;
            }
        }
        #endregion
    }
}
