/*
 * Starts the installer in one of two modes, chosen by whether command-line arguments are present.
 * With no arguments it shows the main window, and first asks whether to repair or uninstall when
 * the registry already holds an installed product name. With arguments it runs an unattended
 * install, or only a configuration update, from a single Base64 JSON request. It then reports
 * device binding and the result to the server, opens a status page, and exits with a numeric code.
 * Unhandled exceptions from the dispatcher, the app domain and unobserved tasks are all sent to
 * Log.
 */
using selleVik.Installer.Helper;
using selleVik.Uninstaller.Helper;
using selleVik.Installer.Model;
using selleVik.Update.Utils.Http;
using selleVik.WpfToolkits;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace selleVik.Installer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 安装、卸载是否结束
        /// </summary>
        public static bool IsFinished = false;

        /// <summary>
        /// App
        /// </summary>
        public App()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }
        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Error("任务调度器中发生未处理的异常:" + e.Exception?.ToString());
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Error("应用程序域中发生未处理的异常：" + e.ExceptionObject?.ToString());
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var exception = e.Exception;
            // Marking the exception handled stops WPF from ending the process, so after a
            // UI-thread failure the installer keeps running with only a log entry.
            e.Handled = true;
            Log.Error("应用程序中发生未处理的异常：" + exception?.ToString());
        }

        public const string AppId = "YOUR_APP_ID";

        public const string AppKey = "YOUR_APP_KEY";

        /// <summary>
        /// Silent mode replaces this with the scheme, host and port of the request's API address.
        /// GetLatestVersionAsync builds its URL from it, and the result report falls back on it
        /// when the request has no address.
        /// </summary>
        public static string UrlPrefix { get; private set; } = "https://install.example";

        public static SignHttpClient SignHttpClient = new SignHttpClient(AppId, AppKey, TimeSpan.FromSeconds(20));

        static App()
        {
            // The resolver is hooked in the static constructor so it is in place before any
            // instance member of App runs and loads dependent assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += DllLoadHelper.Got_CurrentDomain_AssemblyResolve;
        }

        protected override async void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 启动日志
            var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Application");

            // Log.Open swallows its own errors, so a log folder that cannot be created leaves
            // logging silent instead of stopping startup.
            Log.Open(logFolder);

            if (!this.EnableSingleton())
            {
                // A duplicate launch with arguments exits with 9 rather than the success code; an
                // interactive duplicate exits with 0.
                int duplicateExitCode = e.Args.Length > 0 ? 9 : 0;
                Log.Error($"安装程序已有实例正在运行，退出码：{duplicateExitCode}");
                Shutdown(duplicateExitCode);
                return;
            }

            // Any argument at all selects silent mode, and the window path below never runs.
            if (e.Args.Length > 0)
            {
                await RunSilentInstallAsync(e.Args);
                return;
            }

            // The second argument is true when the registry holds an installed product name.
            var app = new MainWindow(false, !string.IsNullOrEmpty(Common.RegInstallerProductName));

            // The earlier install folder is preselected only when the registry path still exists
            // on disk.
            if (!string.IsNullOrWhiteSpace(Common.RegInstalledPath)
                    && Directory.Exists(Common.RegInstalledPath))
                app.SelectedFolder = Common.RegInstalledPath;

            try
            {
                // 如果已安装软件
                if (!string.IsNullOrEmpty(Common.RegInstallerProductName))
                {
                    // Yes shows the window for repair, No runs the uninstaller and then exits, and
                    // Cancel or closing the box exits without changes.
                    MessageBoxResult msgBoxResult = MessageBox.Show(app, "已检测到本机已安装师大易教。\n\n是：继续修复（保留本地配置和使用数据）\n否：打开卸载程序\n取消：退出当前操作", "请选择操作", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                    if (msgBoxResult == MessageBoxResult.Yes)
                    {
                        app.Show();
                    }
                    else if (msgBoxResult == MessageBoxResult.No)
                    {
                        IsFinished = true;

                        await app.StartUnstaller(false);

                        Shutdown();
                    }
                    else
                    {
                        IsFinished = true;
                        Shutdown();
                    }
                }
                else
                {
                    app.Show();
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including one from the uninstaller, is logged and ends the
                // process.
                Log.Error("OnStartup-> 启动在线安装包错误：" + ex.ToString());
                Shutdown();
            }
        }

        /// <summary>
        /// 执行教室 CMD 一键安装。
        /// </summary>
        private async Task RunSilentInstallAsync(string[] args)
        {
            // Exit codes: 2 for bad arguments, Base64 or JSON, 3 for failed validation, 7 for any
            // other exception, 10 for a binding failure, and otherwise the main window's result.
            try
            {
                // -t may appear anywhere and in any case. It is removed before counting, so
                // exactly one other argument must remain: "-T abc" leaves ["abc"] and passes,
                // while "abc def" exits with 2.
                var useTestEnvironment = args.Any(arg => string.Equals(arg, "-t", StringComparison.OrdinalIgnoreCase));
                if (useTestEnvironment)
                {
                    args = args.Where(arg => !string.Equals(arg, "-t", StringComparison.OrdinalIgnoreCase)).ToArray();
                    Log.Info("检测到测试环境参数-t，将创建测试环境标记");
                }
                if (args.Length != 1)
                    throw new ArgumentException("一键安装只接受一个Base64 JSON参数");

                // FormatException or JsonException thrown while parsing is caught below, and both
                // end with exit code 2.
                var request = SilentInstallRequest.ParseBase64(args[0]);
                if (Uri.TryCreate(request.ApiBaseUrl, UriKind.Absolute, out var apiBaseUri))
                {
                    UrlPrefix = apiBaseUri.GetLeftPart(UriPartial.Authority);
                    Log.Info($"在线安装服务地址：{UrlPrefix}，测试环境：{useTestEnvironment}");
                }
                // Validation runs after the prefix is set, so a rejected request can still report
                // exit code 3 and open its status page.
                try
                {
                    request.Validate();
                }
                catch (ArgumentException validationEx)
                {
                    Log.Error("静默安装业务参数校验失败：" + validationEx?.ToString());
                    await CompleteSilentInstallAsync(request, 3, validationEx.Message);
                    IsFinished = true;
                    Shutdown(3);
                    return;
                }
                Log.Info("检测到教室CMD一键安装参数，进入静默安装模式");

                var mainWindow = new MainWindow(true, false);
                MainWindow = mainWindow;

                // When a product is already installed, the configuration update runs instead of a
                // full install, and a nonzero result is reported with fixed error text.
                if (!string.IsNullOrEmpty(Common.RegInstallerProductName))
                {
                    Log.Info("静默安装检测到已安装版本，仅更新本机配置并重启服务");
                    var updateExitCode = await mainWindow.RunSilentConfigurationUpdateAsync(request, Common.RegInstalledPath, useTestEnvironment);
                    // CompleteSilentInstallAsync may replace the code: it returns 10 when device
                    // binding fails after a successful run.
                    updateExitCode = await CompleteSilentInstallAsync(request, updateExitCode, updateExitCode == 0 ? null : "更新本机配置失败");
                    IsFinished = true;
                    Log.Info($"静默配置更新结束，退出码：{updateExitCode}");
                    Shutdown(updateExitCode);
                    return;
                }

                var exitCode = await mainWindow.RunSilentInstallAsync(request, useTestEnvironment);
                exitCode = await CompleteSilentInstallAsync(request, exitCode);
                IsFinished = true;
                Log.Info($"静默安装结束，退出码：{exitCode}");
                Shutdown(exitCode);
            }
            catch (FormatException formatEx)
            {
                Log.Error("静默安装参数不是有效的Base64：" + formatEx?.ToString());
                IsFinished = true;
                Shutdown(2);
            }
            catch (JsonException jsonEx)
            {
                Log.Error("静默安装参数不是有效的JSON：" + jsonEx?.ToString());
                IsFinished = true;
                Shutdown(2);
            }
            catch (ArgumentException argumentEx)
            {
                // The argument-count check lands here; validation errors are caught earlier and
                // exit with 3.
                Log.Error("静默安装参数无效：" + argumentEx?.ToString());
                IsFinished = true;
                Shutdown(2);
            }
            catch (Exception ex)
            {
                // None of these catches sends a report; each one only logs and exits.
                Log.Error("静默安装发生未处理异常：" + ex?.ToString());
                IsFinished = true;
                Shutdown(7);
            }
        }

        /// <summary>
        /// Returns the code the process should exit with. On success it first binds the device to
        /// the request's snapshot, and a server result other than "0" turns the code into 10. It
        /// then posts the device ID, the reported code and the machine name, and finally opens the
        /// status page with those values in the query string. Network and parse failures change
        /// only the error text.
        /// </summary>
        private async Task<int> CompleteSilentInstallAsync(SilentInstallRequest request, int exitCode, string error = null)
        {
            // A null request returns the code unchanged, with no report.
            if (request == null)
                return exitCode;

            // A failed run with no message gets text built from its code, for example the code 7
            // appended to a fixed prefix.
            if (exitCode != 0 && string.IsNullOrWhiteSpace(error))
                error = "安装器退出码：" + exitCode;

            // The device ID registered to the school is preferred; otherwise MachineID is used,
            // which creates and stores a GUID on its first read.
            var deviceId = string.IsNullOrWhiteSpace(Common.DeviceId) ? Common.MachineID : Common.DeviceId;
            var reportExitCode = exitCode;
            var bindingFailed = false;
            // Here the request's full ApiBaseUrl, path included, is the base; UrlPrefix is used
            // only when that address is blank.
            var apiBaseUrl = string.IsNullOrWhiteSpace(request.ApiBaseUrl) ? UrlPrefix : request.ApiBaseUrl;
            try
            {
                if (exitCode == 0)
                {
                    // A missing snapshot throws into the catch below, which skips both posts and
                    // marks the report failed while the exit code stays 0.
                    if (string.IsNullOrWhiteSpace(request.SnapshotId))
                        throw new InvalidOperationException("安装参数缺少snapshotId");
                    var bindBody = JsonConvert.SerializeObject(new
                    {
                        snapshotId = request.SnapshotId,
                        deviceId,
                        deviceName = request.MachineName
                    });
                    var bindResponse = await HttpFunctions.PostHttpRequest(apiBaseUrl.UrlCombine("/cmp/TerminalPackage/Public/BindDevice"), bindBody);
                    Log.Info("设备绑定上报：" + bindResponse.ToString(Formatting.None));
                    // Any result other than the string "0", including a missing field, counts as a
                    // binding failure.
                    if (bindResponse.Value<string>("result") != "0")
                    {
                        reportExitCode = 10;
                        bindingFailed = true;
                        error = "安装成功，但设备绑定失败：" + (bindResponse.Value<string>("info") ?? bindResponse.ToString(Formatting.None));
                    }
                }

                // The result report is sent in every case that reaches this point, and its
                // exitCode carries 10 when binding failed.
                var body = JsonConvert.SerializeObject(new
                {
                    deviceId,
                    exitCode = reportExitCode,
                    machineName = request.MachineName
                });
                var response = await HttpFunctions.PostHttpRequest(apiBaseUrl.UrlCombine("/cmp/TerminalPackage/Public/ReportInstallResult"), body);
                Log.Info("安装结果上报：" + response.ToString(Formatting.None));
                // A rejected report changes only the error text, and with it the page's
                // reportStatus, not the exit code.
                if (response.Value<string>("result") != "0")
                    error = "安装结果已提交，但服务端返回：" + (response.Value<string>("info") ?? response.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                Log.Warn("安装结果上报失败：" + ex?.ToString());
                // The original exitCode, not reportExitCode, decides whether the message says the
                // install itself succeeded.
                error = exitCode == 0
                    ? "安装已完成，但安装结果上报失败：" + ex.Message
                    : "安装失败，且安装结果上报失败：" + ex.Message;
            }

            try
            {
                // Only absolute http or https addresses are opened. Anything else, including null,
                // is logged as a warning and no page opens.
                if (!Uri.TryCreate(request.InstallStatusPageUrl, UriKind.Absolute, out var statusPageUri)
                    || (statusPageUri.Scheme != Uri.UriSchemeHttp && statusPageUri.Scheme != Uri.UriSchemeHttps))
                    throw new InvalidOperationException("安装结果页面地址不是有效的http/https地址：" + request.InstallStatusPageUrl);

                var separator = request.InstallStatusPageUrl.Contains("?") ? "&" : "?";
                var url = request.InstallStatusPageUrl
                    + separator
                    + "deviceId=" + Uri.EscapeDataString(deviceId ?? "")
                    + "&exitCode=" + reportExitCode
                    + "&machineName=" + Uri.EscapeDataString(request.MachineName ?? "")
                    + "&reportStatus=" + Uri.EscapeDataString(string.IsNullOrWhiteSpace(error) ? "success" : "failed")
                    + (string.IsNullOrWhiteSpace(error) ? "" : "&error=" + Uri.EscapeDataString(error));
                // UseShellExecute hands the URL to the shell, which opens it in the default
                // browser.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Warn("打开安装结果页面失败：" + ex?.ToString());
            }

            // Only a binding failure changes the returned code; report or page failures leave the
            // caller's code as it was.
            return bindingFailed ? reportExitCode : exitCode;
        }
    }
}
