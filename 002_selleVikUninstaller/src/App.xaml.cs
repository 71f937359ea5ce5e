/*
 * Sets up the uninstaller process and holds the server address that other code reads from
 * UrlPrefix and HasResolvedEnvironment. The static constructor hooks assembly resolution, and the
 * instance constructor sends unhandled exceptions from the dispatcher, the app domain and the task
 * scheduler to the log. Startup enforces a single instance, opens the log, reads the "noshow" and
 * "upgrade" arguments, then shows the main window. ResolveEnvironment prefers an explicit API
 * address and falls back to a test-marker file.
 */
using selleVik.Uninstaller.Helper;
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Threading.Tasks;

namespace selleVik.Uninstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static App()
        {

            // The static constructor runs before the instance constructor and OnStartup, so this
            // handler is registered before any of their code needs another assembly.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(DllLoadHelper.Got_CurrentDomain_AssemblyResolve);
        }

        public App()
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        /// <summary>
        /// Empty until <see cref="ResolveEnvironment"/> finds the install's server.
        /// </summary>
        public static string UrlPrefix { get; set; } = "";

        public static bool HasResolvedEnvironment { get; private set; }

        /// <summary>
        /// Started with "upgrade" by the installer: the old version is removed without unbinding.
        /// </summary>
        public static bool IsUpgrade { get; private set; }

        /// <summary>
        /// An absolute http(s) address from install-info.json becomes <see cref="UrlPrefix"/>;
        /// without one, an install with the bin\t test marker uses the test host. Otherwise the
        /// environment stays unresolved: there is no fallback to production.
        /// </summary>
        public static bool ResolveEnvironment(string apiBaseUrl, string installedPath)
        {
            // A null or blank value, a relative path such as "api/", or a non-http scheme such as
            // ftp all fail here and fall through to the marker check.
            if (Uri.TryCreate(apiBaseUrl?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                // The trimmed text is stored, not uri.ToString(), so the address keeps the exact
                // form it had in the file.
                UrlPrefix = apiBaseUrl.Trim();
                HasResolvedEnvironment = true;
            }
            else if (!string.IsNullOrWhiteSpace(installedPath) && File.Exists(Path.Combine(installedPath, "bin", "t")))
            {
                UrlPrefix = Messager.SettingHelper.TestPrefixUrl;
                HasResolvedEnvironment = true;
            }
            else
            {
                // Setting this to false explicitly means a failed later call clears an earlier
                // success, but UrlPrefix keeps its previous value.
                HasResolvedEnvironment = false;
            }
            return HasResolvedEnvironment;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Error($"任务调度器中发生未处理的异常:{e.Exception?.ToString()}");
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Error($"应用程序域中发生未处理的异常：{e.ExceptionObject?.ToString()}");
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {

            Log.Error($"应用程序中发生未处理的异常：{e.Exception?.ToString()}");
            // Marking the exception handled keeps the application running after it has been
            // logged, instead of letting the dispatcher end the process.
            e.Handled = true;
        }

        protected override async void OnExit(ExitEventArgs e)
        {
            
            base.OnExit(e);
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            this.EnableSingleton();
            base.OnStartup(e);
            string logFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Application");
            Log.Open(logFolder, 3, 5242880);
            try
            {
                var args = e.Args;
                // Contains compares whole arguments exactly and case-sensitively, so "NoShow" or
                // "/noshow" does not match.
                if (args.Contains("noshow"))
                {
                    Common.IsShowMessage = false;
                }
                IsUpgrade = args.Contains("upgrade");
            }
            catch (Exception ex)
            {
                Log.Error($"OnStartup->创建临时文件夹错误：{ex.ToString()}");
                // Returning here skips showing the main window.
                return;
            }
            Singleton<MainWindow>.Show();
        }
    }
}
