/*
 * Drives a one-way uninstall run from a WPF window and reports its outcome on a completion page.
 * The constructor optionally asks for confirmation, then queues the Uninstaller sequence on the
 * dispatcher. That sequence reads local settings and the server address, asks the server for the
 * uninstall policy, and may require an authorization code. It then saves a pending report, stops
 * and deletes services, closes processes running from the install folder and deletes that folder
 * in two rounds. The Windows Restart Manager finds locking processes between the rounds. Registry
 * entries and shortcuts are removed last, and an embedded helper executable is launched for
 * leftover cleanup and result reporting. Shared fields such as DeviceId, ApiBaseUrl and
 * Common.IfCanUninstall carry state from earlier steps to later ones.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using selleVik.Uninstaller.Helper;
using selleVik.Uninstaller.Model;
using selleVik.Uninstaller.windows;
using selleVik.WpfToolkits.SimpleMVVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace selleVik.Uninstaller
{
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.ServiceProcess;
    using Microsoft.Win32;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : selleVik.WpfToolkits.Controls.WindowBase
    {
        #region --------------通用数据------------------

        /// <summary>
        /// Header shown while the uninstall runs; the constructor sets it before Uninstaller starts
        /// and ShowCompletionPage clears it.
        /// </summary>
        public string HeaderText { get; set; } = "";


        /// <summary>
        /// Serves both as the suffix of the embedded resource name and as the file name the helper
        /// is extracted to in StartUninstallCleanup.
        /// </summary>
        private string ExeFile = "selleVik.Uninstall.exe";
        /// <summary>
        /// Set only after the helper process has been started, so StartUninstallCleanup runs at
        /// most once per session.
        /// </summary>
        private bool _cleanupStarted;
        /// <summary>
        /// Set by DeleteFile when the install folder still has leftovers after both delete rounds;
        /// ShowCompletionPage uses it to pick text that asks for a restart.
        /// </summary>
        private bool _restartRequiredAfterCleanup;

        /// <summary>
        /// The progress bar stays visible from the start until ShowCompletionPage hides it.
        /// </summary>
        public Visibility ProgressBarVisibility { get; set; } = Visibility.Visible;

        public Visibility IsSuccessVisibility { get; set; } = Visibility.Collapsed;

        public Visibility IsFinishedVisibility { get; set; } = Visibility.Collapsed;

        public Visibility IsIncompleteVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Doubles as the "work is done" flag: MainWindow_Closing and ScheduleCompletionClose only
        /// shut the application down while it is true.
        /// </summary>
        public bool OkIsEnabled { get; set; } = false;

        /// <summary>
        /// Step description shown under the progress bar; Uninstaller updates it before each phase.
        /// </summary>
        public string ProcessText { get; set; }

        public string ContentText { get; set; } = "卸载完成";

        public string CompletionDescription { get; set; } = "本机程序和相关服务已移除。";

        public string CompletionSyncText { get; set; } = "设备解绑结果将自动上报到管理平台。";

        public string CompletionDeviceText { get; set; } = "";

        /// <summary>
        /// Progress percentage advanced by the steps in order: 1 at start, plus 10 per service
        /// (41), 45 and 50 around file deletion, 55 and 59 for the PanelGroup folder, 60 to 90 for
        /// the registry, 90 to 95 for shortcuts, 98 for the setup folder and 100 at the end.
        /// </summary>
        public int ProcessValue { get; set; }

        public string SchoolName { get; set; }

        /// <summary>
        /// Filled from the local settings in GetSchoolSetting; "0" remains if no settings could be
        /// read.
        /// </summary>
        public string DeviceRole { get; set; } = "0";

        public Model.UserType UserType { get; set; }

        /// <summary>
        /// Filled from the server reply in GetUninstallInfo; the value "1" makes Uninstaller open
        /// the authorization code window.
        /// </summary>
        public string UninstallType { get; set; }

        /// <summary>
        /// Read from the settings' MachineID; when empty, no --report argument is passed to the
        /// helper and the completion page says nothing needs reporting.
        /// </summary>
        private string DeviceId { get; set; }
        /// <summary>
        /// Set from install-info.json and then, if App.ResolveEnvironment succeeds, replaced by
        /// App.UrlPrefix; it becomes uninstEnv in both report payloads.
        /// </summary>
        private string ApiBaseUrl { get; set; }
        private string MachineName { get; set; }
        /// <summary>
        /// Shape of install-info.json; only ApiBaseUrl is read and any other JSON fields are
        /// ignored by the deserializer.
        /// </summary>
        private sealed class InstallInfo
        {
            public string ApiBaseUrl { get; set; }
        }
        /// <summary>
        /// Class name from the local settings, carried into both the pending report file and the
        /// helper's report argument.
        /// </summary>
        private string _reportClassName;
        #endregion

        /// <summary>
        /// Builds the window and either asks for confirmation or starts at once, depending on
        /// Common.IsShowMessage; both paths then run the same sequence.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Hooked before any work starts, so the user cannot close the window while OkIsEnabled
            // is still false.
            this.Closing += MainWindow_Closing;

            ///获取公共文档目录


            if (Common.IsShowMessage)
            {
                ///询问是否卸载
                MessageBoxResult result = MessageBox.Show("你确定要卸载师大易教吗？", "提示", MessageBoxButton.YesNo);
                // Declining skips all uninstall work; OkIsEnabled is set first so the Closing
                // handler lets the shutdown through.
                if (result == MessageBoxResult.Yes)
                {
                    // BeginInvoke defers the async sequence until the constructor has returned and
                    // the dispatcher is running, so the window can appear and update while
                    // Uninstaller awaits.
                    this.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        HeaderText = "正在卸载《师大易教》";
                        OkIsEnabled = false;
                        ProgressBarVisibility = Visibility.Visible;
                        await Uninstaller();

                        ShowCompletionPage();
                    }));
                }
                else
                {
                    // Without this, MainWindow_Closing would cancel the close triggered by
                    // Shutdown and show the closing message instead.
                    OkIsEnabled = true;
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // Same deferred sequence as the confirmed path, used when no confirmation prompt
                // is wanted.
                this.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    HeaderText = "正在卸载《师大易教》";
                    OkIsEnabled = false;
                    ProgressBarVisibility = Visibility.Visible;
                    await Uninstaller();

                    ShowCompletionPage();
                }));
            }
        }

        #region --------------通用方法---------------

        /// <summary>
        /// Close raises Closing; since OkIsEnabled is true once the completion page is shown,
        /// MainWindow_Closing turns that into an application shutdown.
        /// </summary>
        public ICommand CompleteCommand => new RelayCommand(() => this.Close(), false);

        /// <summary>
        /// Switches the window from progress view to result view; the outcome is decided only by
        /// Common.IfCanUninstall, which Uninstaller sets to false on any early stop or exception.
        /// </summary>
        private void ShowCompletionPage()
        {
            ProcessText = "";
            HeaderText = "";
            IsFinishedVisibility = Visibility.Visible;
            ProgressBarVisibility = Visibility.Collapsed;
            OkIsEnabled = true;

            // Incomplete path: no auto close is scheduled, so the page stays open until the user
            // closes it.
            if (Common.IfCanUninstall == false)
            {
                IsIncompleteVisibility = Visibility.Visible;
                ContentText = "卸载未完成";
                CompletionDescription = "部分程序或服务未能移除，请关闭正在运行的师大易教程序后重试。";
                CompletionSyncText = "卸载未完成，设备与管理平台的关联不会因本次操作而改变。";
            }
            else
            {
                IsSuccessVisibility = Visibility.Visible;
                // Auto close runs only on success; the text below is set right away because the
                // close waits 800 ms on the dispatcher.
                ScheduleCompletionClose();

                // During an upgrade the device keeps its link to the management platform, so the
                // text talks about preparing the new version instead of unbinding.
                if (App.IsUpgrade)
                {
                    ContentText = "旧版本清理完成";
                    CompletionDescription = _restartRequiredAfterCleanup
                        ? "正在为新版本安装准备环境，部分旧文件将在重启电脑后继续移除。"
                        : "正在为新版本安装准备环境，请继续完成升级流程。";
                    CompletionSyncText = "升级不会解除此设备与管理平台的关联。";
                }
                else
                {
                    ContentText = "卸载完成";
                    CompletionDescription = _restartRequiredAfterCleanup
                        ? "本机程序、注册表和快捷方式已清理，部分残留文件将在重启电脑后继续移除，请重启电脑。"
                        : "本机程序和相关服务已移除，感谢使用师大易教。";
                    // Without a DeviceId the helper is started without a report, so the text says
                    // nothing needs to be reported.
                    CompletionSyncText = string.IsNullOrWhiteSpace(DeviceId)
                        ? "未找到设备关联信息，无需向管理平台上报。"
                        : "设备解绑结果将自动上报到管理平台。若当前无法联网，结果会暂存，待电脑联网并重启后自动补报。";
                    // Falls back to the current machine name when settings gave none; an empty
                    // result hides the device line.
                    var machineName = string.IsNullOrWhiteSpace(MachineName) ? Environment.MachineName : MachineName;
                    CompletionDeviceText = string.IsNullOrWhiteSpace(machineName) ? "" : $"设备：{machineName}";
                }
            }
        }

        /// <summary>
        /// Shuts the application down 800 ms after the success page appears, but only if
        /// OkIsEnabled is still true at that moment.
        /// </summary>
        private void ScheduleCompletionClose()
        {
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                await Task.Delay(800);
                if (OkIsEnabled)
                    Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// Keeps the window open during uninstall by cancelling the close; once OkIsEnabled is true
        /// every close ends the whole application.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (OkIsEnabled == true)
            {
                Application.Current.Shutdown();
            }
            else
            {
                // Gives the user feedback about the refused close before the event is cancelled.
                Common.CloseingMessage();
                e.Cancel = true;
            }
        }

        // 打开卸载授权码窗口
        private async Task OpenUninstallCodeWindow()
        {
            // Shows the authorization dialog modally on the UI thread owned by the main window;
            // Uninstaller reads Common.IfCanUninstall after this returns to decide whether to go
            // on.
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(async () =>
                {
                    AuthorizationCodeWindow codeWindow = new AuthorizationCodeWindow();
                    codeWindow.Owner = Application.Current.MainWindow;
                    codeWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    codeWindow.ShowDialog();
                });
            });
        }

        #endregion

        #region --------------卸载程序---------------
        /// <summary>
        /// Runs the uninstall steps in a fixed order: settings and policy first, then report
        /// saving, services, processes, files, registry, shortcuts and finally the cleanup helper.
        /// An early return or exception leaves Common.IfCanUninstall false, which
        /// ShowCompletionPage turns into the incomplete page.
        /// </summary>
        private async Task Uninstaller()
        {
            try
            {
                // Must run first because SchoolName, DeviceId, ApiBaseUrl and the resolved
                // environment used by later steps are all filled here.
                await GetSchoolSetting();
                if (!App.HasResolvedEnvironment || string.IsNullOrWhiteSpace(SchoolName))
                {
                    Log.Warn("无法确认本机卸载环境或学校，将跳过卸载策略查询并继续本地卸载");
                }

                ///获取学校名称对应的卸载策略
                try
                {
                    // Without a school name the policy query is skipped, so UninstallType stays
                    // unset and no authorization code is asked for.
                    if (string.IsNullOrEmpty(SchoolName))
                    {

                        Log.Error($"Uninstaller->未获取到基本信息，用户类型为:{UserType.ToString()}");
                    }
                    else
                    {
                        await GetUninstallInfo(SchoolName);
                    }

                }
                catch (Exception ex)
                {
                    Log.Error($"Uninstaller->未获取到基本信息异常:{ex.ToString()}");
                }

                // Only policy type "1" requires a code; any other or missing value goes straight
                // on to local removal.
                if(UninstallType == "1")
                {
                    await OpenUninstallCodeWindow();
                    // 校验授权码失败
                    if(Common.IfCanUninstall == false)
                    {
                        return;
                    }
                }

                // Written before anything is deleted, so the device data survives even if the
                // install folder and settings are removed; upgrades skip it because they keep the
                // device link.
                if (!App.IsUpgrade) SaveUninstallReport();

                // From here ProcessValue climbs step by step; DeleteServices adds 10 for each of
                // its services.
                ProcessValue = 1;

                string installedPath = Common.InstalledPath;

                // Runs an executable from inside the install folder, so it has to come before
                // services are stopped and files are deleted.
                await SendBehaviorLog();

                ProcessText = "正在停止师大易教服务";
                // A failed service stop or delete stops the whole run here, before any files are
                // touched.
                if (!await DeleteServices())
                {
                    Common.IfCanUninstall = false;
                    MessageBox.Show("部分师大易教服务未能停止，卸载暂时无法继续。请稍后重试。", "卸载提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                ProcessText = "正在关闭师大易教程序";
                // Closing processes from the install folder first lowers the number of locked
                // files DeleteFile runs into.
                await CloseInstalledProcessesAsync(installedPath);

                ProcessText = "正在删除文件";
                // DeleteFile returns true even when leftovers remain; it flags a restart instead.
                bool result = await DeleteFile(installedPath);
                /// 删除文件失败
                if (result == false)
                {
                    Common.IfCanUninstall = false;
                    MessageBox.Show("部分师大易教程序仍在运行，文件清理尚未完成。请关闭相关程序后重试。", "卸载提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Runs after the install folder step and touches a separate folder under the
                // public documents.
                await DeletePanelGroupFile();

                ProcessText = "正在删除注册表";
                await DeleteRegkey();

                ProcessText = "正在删除快捷方式";
                await DeleteShortcut();
                await DeleteSetupFile();

                // The helper receives the install path for leftover cleanup; during an upgrade it
                // gets --no-report so the device is not reported as unbound.
                if (!_cleanupStarted) StartUninstallCleanup(installedPath, !App.IsUpgrade);

                // Reached only when no step returned early or threw; ShowCompletionPage then shows
                // success if Common.IfCanUninstall was not set to false along the way.
                ProcessValue = 100;

            }
            catch (Exception ex)
            {
                // Any unexpected exception marks the run incomplete so the completion page shows
                // the failure text.
                Common.IfCanUninstall = false;

                Log.Error("卸载错误：" + ex.ToString());
            }

        }

        //获取本机用户类型，学校名称
        private async Task GetSchoolSetting()
        {
            // Runs the settings read on a worker thread; any exception is logged and swallowed,
            // leaving the fields at their defaults so the uninstall can go on locally.
            try
            {
                await Task.Run(async () =>
                {

                    SettingModel setting = await Messager.SettingHelper.GetFastSettingAsync();

                    if (setting != null)
                    {

                        SchoolName = setting.SchoolName;
                        DeviceRole = setting.DeviceRole;
                        UserType = setting.UserType;
                        DeviceId = setting.MachineID;
                        MachineName = Environment.MachineName;
                        _reportClassName = setting.ClassName;
                        // install-info.json is looked up in the same folder as the settings file;
                        // a non-empty ApiBaseUrl there overrides the current value.
                        var installInfoPath = Path.Combine(Path.GetDirectoryName(Messager.SettingHelper.NewSettingPath), "install-info.json");
                        if (File.Exists(installInfoPath))
                        {
                            var installInfo = JsonConvert.DeserializeObject<InstallInfo>(File.ReadAllText(installInfoPath, Encoding.UTF8));
                            if (installInfo != null)
                            {
                                if (!string.IsNullOrWhiteSpace(installInfo.ApiBaseUrl)) ApiBaseUrl = installInfo.ApiBaseUrl;
                                Log.Info($"已从独立安装信息读取卸载回传字段：{installInfoPath}");
                            }
                        }
                        // If the environment resolves from the configured address and install
                        // path, the resolved prefix replaces ApiBaseUrl so both reports and the
                        // policy query use the same address.
                        if (App.ResolveEnvironment(ApiBaseUrl, Common.InstalledPath)) ApiBaseUrl = App.UrlPrefix;
                        Log.Info($"卸载环境解析：配置={Messager.SettingHelper.NewSettingPath}，成功={App.HasResolvedEnvironment}，最终地址={App.UrlPrefix}");
                        Log.Info($"卸载回传信息读取：DeviceId={DeviceId}，MachineName={MachineName}");
                    }
                    else
                    {
                        Log.Error($"卸载回传信息读取失败：本地配置不存在或无法解析，路径={Messager.SettingHelper.NewSettingPath}");
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error("GetSchoolSetting->获取基本信息异常：" + ex.ToString());
            }
            
        }

        /// <summary>
        /// Extracts the embedded helper executable to the shared application data folder and starts
        /// it with the install path, an optional report and the current process id. On success
        /// _cleanupStarted is set; on failure it is reset and only a warning is logged, so the
        /// uninstall result is not affected.
        /// </summary>
        private void StartUninstallCleanup(string installedPath, bool includeReport = true)
        {
            // Guards against a second launch; Uninstaller also checks the flag before calling.
            if (_cleanupStarted)
            {
                Log.Info("卸载清理/上报程序已启动，跳过重复启动");
                return;
            }
            try
            {
                // ProgramData is used rather than the install folder, which is being deleted; the
                // same folder holds pending.json from SaveUninstallReport.
                string reporterDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "selleVik", "UninstallReporter");
                Directory.CreateDirectory(reporterDir);
                string reporterPath = Path.Combine(reporterDir, ExeFile);
                // FileMode.Create overwrites a helper left by an earlier run. A missing resource
                // throws inside the using block and ends in the catch below.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("selleVik.Uninstaller.Resources." + ExeFile))
                using (var output = new FileStream(reporterPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // GetManifestResourceStream returns null for a resource name that is not
                    // embedded, so this check turns that case into a logged failure.
                    if (stream == null) throw new InvalidOperationException("未找到卸载清理程序资源：" + ExeFile);
                    stream.CopyTo(output);
                }

                // requestTime is milliseconds since the Unix epoch in UTC, for example 1.5 seconds
                // after the epoch gives 1500. uninstEnv falls back to App.UrlPrefix when
                // ApiBaseUrl is empty.
                var reportModel = new
                {
                    uninstEnv = string.IsNullOrWhiteSpace(ApiBaseUrl) ? App.UrlPrefix : ApiBaseUrl,
                    deviceId = DeviceId,
                    className = _reportClassName,
                    deviceName = string.IsNullOrWhiteSpace(MachineName) ? Environment.MachineName : MachineName,
                    requestTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds
                };
                // Base64 text has no spaces or quotes, so the JSON and the path can be passed as
                // single quoted arguments without escaping.
                var reportJson = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reportModel)));
                // A null install path becomes an empty string, which encodes to an empty Base64
                // argument.
                var installedPathBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(installedPath ?? ""));
                string args = "--cleanup \"" + installedPathBase64 + "\"";
                // A report is attached only when DeviceId exists; with includeReport true and no
                // DeviceId, only an error is logged and no report flag is added.
                if (includeReport && !string.IsNullOrWhiteSpace(DeviceId)) args += " --report \"" + reportJson + "\"";
                else if (includeReport) Log.Error($"卸载结果不上报：缺少必要字段，ApiBaseUrl={ApiBaseUrl}，DeviceId={DeviceId}");
                // An upgrade passes --no-report explicitly, giving a line such as --cleanup
                // "<b64>" --no-report --parent 1234.
                if (!includeReport) args += " --no-report";
                // The helper gets this process id, which lets it tell when the uninstaller itself
                // has ended.
                args += " --parent " + System.Diagnostics.Process.GetCurrentProcess().Id;

                Log.Info($"启动卸载清理/上报程序：路径={reporterPath}，包含Report={includeReport && !string.IsNullOrWhiteSpace(DeviceId)}，父进程={System.Diagnostics.Process.GetCurrentProcess().Id}");
                // UseShellExecute false starts the extracted file directly with the built argument
                // string.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(reporterPath, args) { UseShellExecute = false });
                _cleanupStarted = true;
            }
            catch (Exception ex)
            {
                // Leaves the flag false so a later call could try the launch again.
                _cleanupStarted = false;
                Log.Warn("启动卸载清理和结果上报程序失败：" + ex);
            }
        }

        /// <summary>
        /// Saves the same report fields the helper receives as pending.json in the shared reporter
        /// folder; unlike StartUninstallCleanup, uninstEnv here is ApiBaseUrl without a fallback. A
        /// failure is logged and the uninstall continues.
        /// </summary>
        private void SaveUninstallReport()
        {
            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "selleVik", "UninstallReporter");
                Directory.CreateDirectory(dir);
                // A fixed file name, so each run overwrites the pending report of an earlier run.
                var path = Path.Combine(dir, "pending.json");
                var report = new
                {
                    uninstEnv = ApiBaseUrl,
                    deviceId = DeviceId,
                    className = _reportClassName,
                    deviceName = string.IsNullOrWhiteSpace(MachineName) ? Environment.MachineName : MachineName,
                    requestTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds
                };
                File.WriteAllText(path, JsonConvert.SerializeObject(report), Encoding.UTF8);
                Log.Info($"卸载回传信息已在删除前固化：路径={path}，ApiBaseUrl={ApiBaseUrl}，DeviceId={DeviceId}");
            }
            catch (Exception ex) { Log.Error("卸载回传信息固化失败，将继续执行本地卸载：" + ex); }
        }

        //获取学校配置的卸载密码
        private async Task GetUninstallInfo(string schoolName)
        {
            // Asks the server for the school's uninstall policy and stores the control type, the
            // encrypted password and an optional prompt. Every failure is logged and swallowed,
            // leaving UninstallType unset so no code is asked for.
            try
            {
                // Without a resolved environment no request is made at all rather than falling
                // back to some default address.
                if (!App.HasResolvedEnvironment || string.IsNullOrWhiteSpace(App.UrlPrefix))
                {
                    Log.Error("无法确定卸载环境，已停止查询卸载权限，不回退到生产环境");
                    return;
                }
                // 卸载权限接口属于 CMP API，兼容地址中若已包含 /cmp 前缀则只拼接一次。
                var apiBaseUrl = App.UrlPrefix.TrimEnd('/');
                if (apiBaseUrl.EndsWith("/cmp", StringComparison.OrdinalIgnoreCase))
                    apiBaseUrl = apiBaseUrl.Substring(0, apiBaseUrl.Length - 4).TrimEnd('/');
                // The school name is percent-escaped so spaces and non-ASCII characters survive in
                // the query string.
                var requestUrl = apiBaseUrl.UrlCombine($"cmp/UninstallPermission/GetBySchoolName?schoolName={Uri.EscapeDataString(schoolName ?? "")}");
                Log.Info($"卸载权限请求地址：{requestUrl}");
                var jsonObject = await HttpFunctions.GetHttpRequest(requestUrl);
                // A reply without result or info makes SelectToken return null and ToString throw,
                // which ends in the outer catch.
                string resultno = jsonObject.SelectToken("result").ToString();
                string info = jsonObject.SelectToken("info").ToString();
                // "0" is the only result value treated as success; any other value only logs the
                // info text.
                if (resultno == "0")
                {
                    var data = jsonObject.SelectToken("data");
                    if (data != null)
                    {
                        var resultData = JsonConvert.DeserializeObject<UninstallCodeModel>(data.ToString());
                        // A null data token leaves UninstallType unset, the same as a failed
                        // query.
                        UninstallType = resultData.UninstallType;
                        Log.Info($"卸载权限返回 controlType={UninstallType}");

                        // Stored in Common for use outside this class, presumably by the
                        // authorization code window opened when UninstallType is "1".
                        Common.EncryptUninstallPassword = resultData.EncryptPassword;
                        // 卸载提示词
                        try
                        {
                            if (!string.IsNullOrEmpty(resultData.InfoText))
                            {
                                Common.UninstallPrompting = resultData.InfoText;
                            }
                        }
                        catch { }

                    }

                    Log.Info("GetUninstallInfor->查询录播教室列表成功：" + info);
                }
                else
                {
                    Log.Error("GetUninstallInfor->查询录播教室列表失败：" + info);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRecordedRoomList->查询录播教室列表异常：" + ex.ToString());
            }

        }

        //行为日志
        private async Task SendBehaviorLog()
        {
            // Starts an executable from the install folder's bin directory and waits up to 10
            // seconds for it to exit. On timeout, every running process whose main module path
            // ends with that file name is killed. Errors, including a missing executable, are only
            // logged.
            try
            {
                // Built from Common.InstalledPath, so it must run before DeleteFile removes that
                // folder.
                var filePath = Path.Combine(Common.InstalledPath, "bin", "selleVik.SetSchool.exe");
                await Task.Delay(100);
                using (var setSchool = new CancellationTokenSource())
                {
                    var setSchoolTask = Task.Run(() =>
                    {
                        // WaitForExit blocks the pool thread, not the UI, because the whole start
                        // and wait runs inside Task.Run.
                        var process = System.Diagnostics.Process.Start(filePath, "uninstall exist");
                        process.WaitForExit();
                    }, setSchool.Token);

                    // Races the process task against a 10 second delay; if the process task
                    // finishes first it is awaited so any exception from starting it reaches the
                    // catch.
                    if (await Task.WhenAny(setSchoolTask, Task.Delay(10000)) == setSchoolTask)
                    {
                        await setSchoolTask;
                    }
                    else
                    {
                        Log.Warn("行为日志进程超时，准备强行结束进程。");
                        setSchool.Cancel();

                        // Processes whose MainModule cannot be read, such as ones in another
                        // session or with higher rights, throw and are filtered out by returning
                        // false.
                        var runningProcessesTimeout = System.Diagnostics.Process.GetProcesses()
                                .Where(p =>
                                {
                                    try
                                    {
                                        return p.MainModule.FileName.EndsWith("selleVik.SetSchool.exe", StringComparison.OrdinalIgnoreCase);
                                    }
                                    catch
                                    {
                                        return false;
                                    }
                                })
                                .ToList();

                        foreach (var process in runningProcessesTimeout)
                        {
                            process.Kill();
                        }

                        Log.Warn("行为日志进程已强行结束。");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("行为日志异常：" + ex.ToString());
            }


        }

        //删除服务
        private async Task<bool> DeleteServices()
        {
            // Shared by the per-service lambdas; any stop, open or delete failure sets it to
            // false, but the loop still goes through all four services.
            var succeeded = true;
            try
            {
                // The four service names handled; each adds 10 to ProcessValue, taking it from 1
                // to 41.
                var serviceList = new List<string> {  "selleVik BehaviorLoggingService", "selleVik DownloadPatchService",
                        "selleVik LogAndMsgService", "selleVik MonitoringService" };

                foreach (var serviceName in serviceList)
                {
                    ProcessValue += 10;
                    await Task.Delay(200); // 模拟异步操作
                    await Task.Run(() =>
                    {
                        try
                        {
                            ServiceController serviceController = new ServiceController(serviceName);
                            if (serviceController == null)
                                return;
                            // A service that is not installed is skipped without touching
                            // succeeded, so a missing service does not block the uninstall.
                            if (!ServiceExists(serviceController))
                                return;

                            // Waits up to 30 seconds for Stopped; a timeout throws, is logged,
                            // marks the run failed, and the delete below is still tried.
                            if (serviceController.Status != ServiceControllerStatus.Stopped)
                            {
                                serviceController.Stop();
                                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Stopping failures fall through to the delete attempt instead of
                            // returning.
                            Log.Error("删除服务错误：" + ex.ToString());
                            succeeded = false;
                        }

                        // The delete goes through the native service control functions in Common,
                        // with a manager handle opened first and the service opened by name from
                        // it.
                        IntPtr scManager = Common.OpenSCManager(null, null, 0xf003f);
                        if (scManager == IntPtr.Zero)
                        {
                            Log.Error($"Failed to open Service Control Manager. Error code: {Marshal.GetLastWin32Error()}");
                            succeeded = false;
                        }
                        else
                        {
                            // Opening the service can fail, for example when it is gone; that also
                            // counts as a failure.
                            IntPtr service = Common.OpenService(scManager, serviceName, 0x00010000);
                            if (service == IntPtr.Zero)
                            {
                                Log.Error($"Failed to open service {serviceName}. Error code: {Marshal.GetLastWin32Error()}");
                                succeeded = false;
                            }
                            else
                            {
                                var deleted = Common.DeleteService(service);
                                if (!deleted)
                                {
                                    Log.Error($"Failed to delete service {serviceName}. Error code: {Marshal.GetLastWin32Error()}");
                                    succeeded = false;
                                }
                                // The service handle is closed before the manager handle, and both
                                // are closed whether or not deletion worked.
                                Common.CloseServiceHandle(service);
                            }
                            Common.CloseServiceHandle(scManager);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error("删除服务错误：" + ex.ToString());
                succeeded = false;
            }

            // False makes Uninstaller stop before any files are deleted and show the incomplete
            // page.
            return succeeded;
        }

        /// <summary>
        /// Reading Status throws when no service of that name is installed, so an exception here
        /// means the service does not exist.
        /// </summary>
        private bool ServiceExists(ServiceController serviceController)
        {
            try
            {
                ServiceControllerStatus status = serviceController.Status;
                return true;
            }
            catch
            {
                return false;
            }
        }
        //删除文件
        private async Task<bool> DeleteFile(string installedPath)
        {
            // Sets 45 before and 50 after the folder removal, which runs on a worker thread.
            ProcessValue = 45;
            Log.Info("开始清理安装目录：" + installedPath);
            // DeleteInstalledDirectory returns false only if the folder still exists after both
            // delete rounds.
            var success = await Task.Run(() => DeleteInstalledDirectory(installedPath));
            if (!success) {
                // Leftovers do not fail the uninstall; the flag only changes the completion text
                // to ask for a restart.
                _restartRequiredAfterCleanup = true;
                Log.Warn("第二轮删除后仍有残留，继续卸载流程，并提示重启电脑。残留目录：" + installedPath);
            }
            ProcessValue = 50;
            // Always true, so Uninstaller goes on to the registry and shortcut steps even with
            // leftovers.
            return true;
        }

        /// <summary>
        /// Asks every process whose executable lies under the install folder to close its main
        /// window, waits one second, then kills any still running. The current process is left out,
        /// and failures are only logged.
        /// </summary>
        private async Task CloseInstalledProcessesAsync(string installedPath)
        {
            if (string.IsNullOrWhiteSpace(installedPath) || !Directory.Exists(installedPath)) return;
            try
            {
                // A trailing separator is appended so that a folder like C:\App does not match an
                // executable under C:\AppData.
                var root = Path.GetFullPath(installedPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var currentPid = System.Diagnostics.Process.GetCurrentProcess().Id;
                var internalProcesses = new List<System.Diagnostics.Process>();
                foreach (var process in System.Diagnostics.Process.GetProcesses())
                {
                    try
                    {
                        // The uninstaller itself is skipped even when it runs from inside the
                        // install folder.
                        if (process.Id == currentPid || process.HasExited) continue;
                        string processPath = null;
                        try { processPath = process.MainModule?.FileName; } catch { }
                        if (string.IsNullOrWhiteSpace(processPath)) continue;
                        var fullProcessPath = Path.GetFullPath(processPath);
                        // Processes without a readable main module path were skipped above, so
                        // only paths that can be compared reach this check.
                        if (!fullProcessPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
                        internalProcesses.Add(process);
                        Log.Info("卸载请求关闭安装目录内进程：" + GetProcessDisplayName(process));
                        // CloseMainWindow only posts a close request; the kill pass below handles
                        // processes that ignore it or have no window.
                        try { process.CloseMainWindow(); } catch { }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("请求关闭安装目录进程失败，PID=" + process.Id + "，" + ex.Message);
                    }
                    finally
                    {
                        // Process objects that were not matched are disposed right away; matched
                        // ones are kept for the kill pass, which disposes them.
                        if (!internalProcesses.Contains(process)) process.Dispose();
                    }
                }

                // Gives the asked processes one second to exit on their own before being killed.
                await Task.Delay(1000);
                foreach (var process in internalProcesses)
                {
                    try
                    {
                        // Kill is followed by a wait of at most one second, so exiting processes
                        // release their file handles before deletion.
                        if (!process.HasExited)
                        {
                            Log.Warn("卸载强制关闭安装目录内进程：" + GetProcessDisplayName(process));
                            process.Kill();
                            process.WaitForExit(1000);
                        }
                    }
                    catch (Exception ex) { Log.Warn("卸载强制关闭进程失败：PID=" + process.Id + "，" + ex.Message); }
                    finally { process.Dispose(); }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("扫描安装目录进程失败，继续执行服务和文件清理：" + ex.Message);
            }
        }

        /// <summary>
        /// Builds a log label such as "Title - app.exe（PID=12)", using the process name in place of
        /// a window title that is empty or unreadable.
        /// </summary>
        private static string GetProcessDisplayName(System.Diagnostics.Process process)
        {
            var windowTitle = string.Empty;
            try { windowTitle = process.MainWindowTitle; } catch { }
            var fileName = process.ProcessName + ".exe";
            return string.IsNullOrWhiteSpace(windowTitle) ? process.ProcessName + " - " + fileName + "（PID=" + process.Id + "）" : windowTitle + " - " + fileName + "（PID=" + process.Id + "）";
        }

        /// <summary>
        /// Deletes the install folder in up to two rounds. Between them, the files that failed in
        /// the first round are handed to the Restart Manager, and the processes it finds under the
        /// install folder are stopped or killed. Returns true as soon as the folder no longer
        /// exists.
        /// </summary>
        private bool DeleteInstalledDirectory(string installedPath)
        {
            if (string.IsNullOrWhiteSpace(installedPath) || !Directory.Exists(installedPath))
            {
                Log.Info("清理完成：安装目录不存在");
                return true;
            }

            Log.Info("开始第一轮删除安装目录");
            // The first round returns the files it could not delete; those become the input for
            // the lock search.
            var failed = DeleteDirectoryOnce(installedPath);
            if (!Directory.Exists(installedPath))
            {
                Log.Info("清理完成：安装目录已删除");
                return true;
            }

            // If the folder still exists but no single file failed, only empty folders remain, and
            // the second round is tried directly.
            if (failed.Count > 0)
            {
                // Only processes under installedPath are closed, because the path is passed to
                // CloseLockingProcesses along with a five second graceful wait.
                var locked = FindLockingProcesses(failed.Select(x => x.Path).ToList());
                if (locked.Count == 0) Log.Warn("未找到关联进程，残留文件将交由后台清理或重启后清理。");
                else CloseLockingProcesses(locked, 5000, installedPath);
            }

            Log.Info("开始第二轮删除安装目录");
            // The failure list from the second round is not used; only whether the folder still
            // exists decides the result.
            DeleteDirectoryOnce(installedPath);
            if (!Directory.Exists(installedPath))
            {
                Log.Info("清理完成：第二轮删除后安装目录已删除");
                return true;
            }

            Log.Warn("清理完成：安装目录仍有残留，将继续卸载流程");
            // False reaches DeleteFile, which sets the restart flag.
            return false;
        }

        /// <summary>
        /// Tries one recursive delete. If that throws, every file is deleted one by one, then
        /// folders deepest first, and the files still present afterwards are collected. The list
        /// has each path once, with the first error message recorded for it.
        /// </summary>
        private static List<FailedFile> DeleteDirectoryOnce(string targetPath)
        {
            var failed = new List<FailedFile>();
            try
            {
                // Only the root folder's read-only flag is cleared here; read-only files inside
                // are handled by the per-file pass if the recursive delete fails.
                RemoveReadOnly(targetPath);
                Directory.Delete(targetPath, true);
                return failed;
            }
            catch (Exception ex) { Log.Warn("安装目录递归删除未完成：" + ex.Message); }

            if (!Directory.Exists(targetPath)) return failed;
            // ToList takes a snapshot, so the list of files does not change while they are being
            // deleted.
            foreach (var file in EnumerateFilesSafe(targetPath).ToList())
            {
                try { RemoveReadOnly(file); File.Delete(file); }
                catch (Exception ex) { failed.Add(new FailedFile { Path = file, Error = ex.Message }); Log.Warn("遇到文件删除失败：" + file + "，" + ex.Message); }
            }
            // Each folder is deleted non-recursively, so only folders already emptied by the file
            // pass go away; failures are ignored.
            foreach (var dir in EnumerateDirectoriesDeepestFirst(targetPath))
            {
                try { RemoveReadOnly(dir); Directory.Delete(dir, false); } catch { }
            }
            // A file that still exists but had no error, for example one that reappeared, is added
            // with a generic message.
            foreach (var file in EnumerateFilesSafe(targetPath))
            {
                if (!failed.Any(x => string.Equals(x.Path, file, StringComparison.OrdinalIgnoreCase))) failed.Add(new FailedFile { Path = file, Error = "文件仍然存在" });
            }
            return failed;
        }

        /// <summary>
        /// Collects all files under path recursively. A folder that cannot be read adds nothing but
        /// does not stop the walk of its siblings.
        /// </summary>
        private static IEnumerable<string> EnumerateFilesSafe(string path)
        {
            var result = new List<string>();
            try { result.AddRange(Directory.GetFiles(path)); } catch { }
            string[] dirs;
            // If subfolders cannot be listed, the files found at this level are still returned.
            try { dirs = Directory.GetDirectories(path); } catch { return result; }
            foreach (var dir in dirs) result.AddRange(EnumerateFilesSafe(dir));
            return result;
        }

        /// <summary>
        /// Lists subfolders in post-order so children always come before their parent; for a\b and
        /// a\b\c it returns a\b\c, then a\b.
        /// </summary>
        private static IEnumerable<string> EnumerateDirectoriesDeepestFirst(string path)
        {
            var result = new List<string>();
            string[] dirs;
            try { dirs = Directory.GetDirectories(path); } catch { return result; }
            // Adding a folder after its own descendants is what lets the non-recursive delete work
            // bottom up.
            foreach (var dir in dirs) { result.AddRange(EnumerateDirectoriesDeepestFirst(dir)); result.Add(dir); }
            return result;
        }

        /// <summary>
        /// Clears only the read-only attribute and keeps the others; errors such as a missing path
        /// are ignored.
        /// </summary>
        private static void RemoveReadOnly(string path)
        {
            try
            {
                var attrs = File.GetAttributes(path);
                if ((attrs & FileAttributes.ReadOnly) != 0) File.SetAttributes(path, attrs & ~FileAttributes.ReadOnly);
            }
            catch { }
        }


        /// <summary>
        /// Application types the Restart Manager reports for each process, mirrored as an enum for
        /// the struct below.
        /// </summary>
        private enum RM_APP_TYPE
        {
            Unknown = 0,
            MainWindow = 1,
            OtherWindow = 2,
            Service = 3,
            Explorer = 4,
            Console = 5,
            Critical = 1000
        }

        /// <summary>
        /// Identifies a process by id plus start time, laid out to match the native struct for
        /// marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_UNIQUE_PROCESS
        {
            public int ProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Must match the native layout exactly, because RmGetList fills an array of these; the
        /// fixed string sizes are part of that layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            /// <summary>
            /// Marshalled as inline fixed-size character buffers rather than pointers, which keeps
            /// the array element size equal to the native struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ApplicationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ServiceShortName;
            public RM_APP_TYPE ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool Restartable;
        }

        /// <summary>
        /// One path that could not be deleted, with the exception message or a note that the file
        /// still exists.
        /// </summary>
        private sealed class FailedFile
        {
            public string Path { get; set; }
            public string Error { get; set; }
        }

        /// <summary>
        /// A process found holding files, filled by FindLockingProcesses and extended with service
        /// details by CloseLockingProcesses.
        /// </summary>
        private sealed class LockingProcessInfo
        {
            public int ProcessId { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
            public string ServiceName { get; set; }
            public string ServiceDisplayName { get; set; }
            public bool IsServiceProcess { get; set; }
            public override string ToString()
            {
                var serviceText = string.IsNullOrWhiteSpace(ServiceName) ? string.Empty : " - 服务:" + ServiceName;
                return $"{Name} (PID={ProcessId}){(string.IsNullOrWhiteSpace(Path) ? string.Empty : " - " + Path)}{serviceText}";
            }
        }

        /// <summary>
        /// Restart Manager functions used in sequence: start a session, register files, query the
        /// list of processes using them, end the session.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint sessionHandle, int sessionFlags, string sessionKey);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint sessionHandle,
            uint fileCount, string[] fileNames,
            uint applicationCount, IntPtr applications,
            uint serviceCount, string[] services);

        /// <summary>
        /// Called twice by FindLockingProcesses: once with a null array to learn the needed count,
        /// then with an array of that size.
        /// </summary>
        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint sessionHandle,
            out uint needed, ref uint count,
            [In, Out] RM_PROCESS_INFO[] processInfo,
            out uint rebootReasons);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint sessionHandle);

        /// <summary>
        /// Return code of the first RmGetList call when the given array is too small; here it is
        /// the expected result rather than an error.
        /// </summary>
        private const int ErrorMoreData = 234;

        /// <summary>
        /// Returns the distinct processes, other than this one, that the Restart Manager reports as
        /// using the given files. Blank and missing paths are dropped first, and any failure
        /// returns the list gathered so far.
        /// </summary>
        private static List<LockingProcessInfo> FindLockingProcesses(IList<string> files)
        {
            var result = new List<LockingProcessInfo>();
            // Paths are compared without case, so the same file listed twice is registered once.
            var resources = files.Where(x => !string.IsNullOrWhiteSpace(x) && File.Exists(x)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            if (resources.Length == 0) return result;

            uint session = 0;
            try
            {
                // A new random key is used for each session, so separate calls never share a
                // session.
                var code = RmStartSession(out session, 0, Guid.NewGuid().ToString("N"));
                if (code != 0) { Log.Warn("Restart Manager 启动失败：" + code); return result; }
                code = RmRegisterResources(session, (uint)resources.Length, resources, 0, IntPtr.Zero, 0, null);
                if (code != 0) { Log.Warn("Restart Manager 注册文件失败：" + code); return result; }

                uint needed;
                uint count = 0;
                uint reasons;
                // With count 0 and no array, a busy file returns the more-data code and sets
                // needed; 0 with needed 0 means no process uses the files.
                code = RmGetList(session, out needed, ref count, null, out reasons);
                if (code != ErrorMoreData && code != 0) { Log.Warn("Restart Manager 查询失败：" + code); return result; }
                if (needed == 0) return result;

                // Between the two calls the number of processes can change, so a non-zero code
                // from the second call is only logged.
                count = needed;
                var info = new RM_PROCESS_INFO[count];
                code = RmGetList(session, out needed, ref count, info, out reasons);
                if (code != 0) { Log.Warn("Restart Manager 获取进程失败：" + code); return result; }

                var ids = new HashSet<int>();
                for (int i = 0; i < count; i++)
                {
                    var pid = info[i].Process.ProcessId;
                    // HashSet.Add returns false for a repeated id, so each process is added once
                    // and the current process is left out.
                    if (pid <= 0 || !ids.Add(pid) || pid == System.Diagnostics.Process.GetCurrentProcess().Id) continue;
                    var item = new LockingProcessInfo { ProcessId = pid, Name = info[i].ApplicationName, ServiceName = info[i].ServiceShortName };
                    try
                    {
                        using (var process = System.Diagnostics.Process.GetProcessById(pid))
                        {
                            // When the process can still be opened, the process name plus ".exe"
                            // replaces the name from the Restart Manager and the executable path
                            // is added if readable.
                            item.Name = process.ProcessName + ".exe";
                            try { item.Path = process.MainModule.FileName; } catch { }
                        }
                    }
                    catch { }
                    if (string.IsNullOrWhiteSpace(item.Name)) item.Name = "未知进程";
                    result.Add(item);
                    Log.Info("找到关联进程：" + item);
                }
            }
            finally
            {
                // The session is ended on every path, including early returns, as long as it was
                // started.
                if (session != 0) RmEndSession(session);
            }
            return result;
        }

        /// <summary>
        /// Stops each listed process once: if it hosts services they are stopped first, then it
        /// gets a CloseMainWindow request and up to gracefulWaitMs to exit, and is finally killed.
        /// With installedPath set, processes outside that folder are left alone.
        /// </summary>
        private static void CloseLockingProcesses(IList<LockingProcessInfo> processes, int gracefulWaitMs, string installedPath = null)
        {
            var ids = new HashSet<int>();
            foreach (var processInfo in processes)
            {
                // Skips null entries and repeated process ids.
                if (processInfo == null || !ids.Add(processInfo.ProcessId)) continue;
                try
                {
                    using (var process = System.Diagnostics.Process.GetProcessById(processInfo.ProcessId))
                    {
                        if (process.HasExited) continue;
                        // A process whose path cannot be read also fails this check and is
                        // skipped.
                        if (!string.IsNullOrWhiteSpace(installedPath) && !IsProcessUnderPath(process, installedPath)) continue;

                        // Service hosts are stopped through the service controller first, since
                        // killing a service process directly could leave the service running again
                        // later.
                        var services = FindServicesByProcessId(processInfo.ProcessId);
                        if (services.Count > 0)
                        {
                            processInfo.IsServiceProcess = true;
                            processInfo.ServiceName = string.Join(",", services.Select(x => x.Name).ToArray());
                            processInfo.ServiceDisplayName = string.Join(",", services.Select(x => x.DisplayName).ToArray());
                            Log.Info("关闭服务：" + processInfo.ServiceDisplayName + " (PID=" + processInfo.ProcessId + ")");
                            StopServices(services);
                            process.Refresh();
                        }
                        if (process.HasExited) continue;

                        Log.Info("关闭进程：" + processInfo);
                        var mainWindowClosed = false;
                        // The wait only happens when a close message was actually posted;
                        // otherwise the kill follows at once.
                        try { mainWindowClosed = process.CloseMainWindow(); } catch { }
                        if (mainWindowClosed) process.WaitForExit(gracefulWaitMs);
                        if (!process.HasExited)
                        {
                            Log.Warn("强制关闭进程：" + processInfo);
                            // A killed process gets another gracefulWaitMs to exit; a process that
                            // ended in between makes GetProcessById throw ArgumentException, which
                            // is ignored.
                            process.Kill();
                            process.WaitForExit(gracefulWaitMs);
                        }
                    }
                }
                catch (ArgumentException) { }
                catch (Exception ex)
                {
                    Log.Warn("关闭进程异常：" + processInfo + "，" + ex.Message);
                }
            }
        }

        /// <summary>
        /// True only when the main module lies inside installedPath, using the same trailing
        /// separator rule as CloseInstalledProcessesAsync; any access error counts as outside.
        /// </summary>
        private static bool IsProcessUnderPath(System.Diagnostics.Process process, string installedPath)
        {
            try
            {
                var modulePath = process.MainModule?.FileName;
                // Appending a separator prevents prefix matches between sibling folders such as
                // C:\App and C:\Apple.
                var root = Path.GetFullPath(installedPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return !string.IsNullOrWhiteSpace(modulePath) && Path.GetFullPath(modulePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        /// <summary>
        /// Asks WMI for the services hosted in the given process; an empty list means none were
        /// found or the query failed.
        /// </summary>
        private static List<ServiceInfo> FindServicesByProcessId(int processId)
        {
            var result = new List<ServiceInfo>();
            try
            {
                // The process id is an int, so putting it into the query string cannot change the
                // query's shape.
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT Name, DisplayName FROM Win32_Service WHERE ProcessId=" + processId))
                using (var services = searcher.Get())
                {
                    foreach (System.Management.ManagementObject service in services)
                    {
                        result.Add(new ServiceInfo
                        {
                            Name = Convert.ToString(service["Name"]),
                            DisplayName = Convert.ToString(service["DisplayName"])
                        });
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Stops each named service that is running and can be stopped, waiting up to 15 seconds.
        /// Blank names are skipped, and each failure is only logged so the other services are still
        /// tried.
        /// </summary>
        private static void StopServices(IList<ServiceInfo> services)
        {
            foreach (var service in services)
            {
                if (string.IsNullOrWhiteSpace(service.Name)) continue;
                try
                {
                    using (var controller = new ServiceController(service.Name))
                    {
                        if (controller.Status == ServiceControllerStatus.Stopped) continue;
                        Log.Info("关闭服务：" + service.Name);
                        // Services that report CanStop false are left running and no error is
                        // logged for them.
                        if (controller.CanStop)
                        {
                            controller.Stop();
                            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
                        }
                    }
                }
                catch (Exception ex) { Log.Warn("关闭服务失败：" + service.Name + "，" + ex.Message); }
            }
        }

        /// <summary>
        /// Name and display name of a service found through WMI for one process id.
        /// </summary>
        private sealed class ServiceInfo
        {
            public string Name { get; set; }
            public string DisplayName { get; set; }
        }


        //删除安装包文件
        private async Task DeleteSetupFile()
        {
            try
            {
                // A fixed folder under the Windows Installer directory; it is removed only if
                // present.
                var windowsInstallerPath = @"C:\Windows\Installer\{F0AF1060-CAE3-464E-81FD-D53C3A6D2AAC}";
                if (Directory.Exists(windowsInstallerPath))
                {
                    // No install path is given here, so any process found locking setup.exe is
                    // closed regardless of where it runs from, with a three second wait.
                    CloseLockingProcesses(FindLockingProcesses(new[] { Path.Combine(windowsInstallerPath, "setup.exe") }), 3000);
                    Directory.Delete(windowsInstallerPath, true);
                }
                // Set only when no exception happened; a failed folder delete is logged and the
                // run goes on.
                ProcessValue = 98; // 模拟进度
            }
            catch (Exception ex)
            {
                Log.Error("删除安装文件错误:" + ex.ToString());

            }
            return;
        }

        //删除PanelGroup文件
        private async Task DeletePanelGroupFile()
        {
            // Removes the PanelGroup folder under the public documents; a failure is logged and
            // does not affect the uninstall result.
            try
            {
                ProcessValue = 55; // 模拟进度
                await Task.Delay(200); // 模拟异步操作

                //删除PanelGroup目录
                var applicationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Application", "PanelGroup");
                // Deleted recursively in one call; a locked file inside makes the call throw and
                // only logs the error.
                if (Directory.Exists(applicationPath))
                {
                    Directory.Delete(applicationPath, true);
                }

                ProcessValue = 59; // 模拟进度
                await Task.Delay(200); // 模拟异步操作
            }
            catch (Exception ex)
            {
                Log.Error("DeletePanelGroup->删除文件错误:" + ex.ToString());
            }
        }

        //删除注册表
        private async Task DeleteRegkey()
        {
            // Passes a fixed series of key names to RegHelper and then calls its install,
            // uninstall and add-in cleanup methods, moving ProcessValue from 60 to 90 with short
            // pauses so the progress bar visibly moves.
            ProcessValue = 60; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            RegHelper.DeleteSelleVikRegistry("selleVik.TrashVersion");

            ProcessValue = 62; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            RegHelper.DeleteSelleVikRegistry("selleVik.IsDeletedTrashVersion");

            ProcessValue = 64; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            await Task.Delay(200); // 模拟异步操作

            RegHelper.DeleteSelleVikRegistry("path");

            ProcessValue = 68; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            RegHelper.DeleteSelleVikRegistry("SOFTWARE\\Dalmeren\\GalroVo/CloudID");

            ProcessValue = 69; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            RegHelper.DeleteSelleVikRegistry("selleVik.IsFirstRun");

            ProcessValue = 70; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            // The larger progress jumps from here on come around these three RegHelper calls
            // rather than the single key names above.
            RegHelper.DeleteInstallRegistry();

            ProcessValue = 80; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            RegHelper.DeleteUninstallRegistry();

            ProcessValue = 85; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            RegHelper.DeleteOfficeAddin();

            ProcessValue = 90; // 模拟进度
            await Task.Delay(200); // 模拟异步操作


        }


        //删除快捷方式
        private async Task DeleteShortcut()
        {
            // Removes the two named shortcuts and the tools folder from both the user's desktop
            // and the public desktop, then the program folder under the common Start menu. Each
            // removal logs its own failure, so one locked item does not stop the others.
            ProcessValue = 90; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            // Shortcuts can sit on the user's desktop or on the shared one, so both locations are
            // cleaned with the same names.
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var publicDesktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            DeleteShortcutFile(Path.Combine(desktop, "师大易教.lnk"));
            DeleteShortcutFile(Path.Combine(publicDesktop, "师大易教.lnk"));
            DeleteShortcutFile(Path.Combine(desktop, "求助.lnk"));
            DeleteShortcutFile(Path.Combine(publicDesktop, "求助.lnk"));

            ProcessValue = 92; // 模拟进度

            DeleteShortcutDirectory(Path.Combine(desktop, "师大易教工具"));
            DeleteShortcutDirectory(Path.Combine(publicDesktop, "师大易教工具"));

            ProcessValue = 95; // 模拟进度
            await Task.Delay(200); // 模拟异步操作

            // The common Programs folder holds the Start menu entries for all users.
            DeleteShortcutDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "raldatix", "selleVik"));


        }

        /// <summary>
        /// Missing files are skipped; delete errors are logged and not rethrown.
        /// </summary>
        private static void DeleteShortcutFile(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); }
            catch (Exception e) { Log.Error("删除快捷方式失败：" + path + "，" + e); }
        }

        /// <summary>
        /// Deletes the folder with its contents; missing folders are skipped and errors are only
        /// logged.
        /// </summary>
        private static void DeleteShortcutDirectory(string path)
        {
            try { if (Directory.Exists(path)) Directory.Delete(path, true); }
            catch (Exception e) { Log.Error("删除快捷方式目录失败：" + path + "，" + e); }
        }


        #endregion

    }
}
