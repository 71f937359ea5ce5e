using selleVik.Installer.Download;
using selleVik.Installer.Entity;
using selleVik.Installer.Helper;
using selleVik.Installer.IPC;
using selleVik.Update.Utils.Http;
using selleVik.WpfToolkits;
using System;
using System.Configuration.Install;
using System.IO;
using System.IO.Pipes;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static selleVik.Installer.Common;

namespace selleVik.Installer
{
	/// <summary>
	/// App.xaml 的交互逻辑
	/// </summary>
	public partial class App : Application
	{
		public static bool IsFinished = false;

		/// <summary>
		/// APP ID
		/// </summary>
		public const string AppId = "YOUR_APP_ID";

		/// <summary>
		/// APP 密钥
		/// </summary>
		public const string AppKey = "YOUR_APP_KEY";

		/// <summary>
		/// URL header
		/// </summary>
		public static string UrlPrefix
		{
			get
			{
				return "https://updates.example";
			}
		}

		// 定义静态签名 Http 客户端
		public static SignHttpClient SignHttpClient = new SignHttpClient(
			appId: App.AppId,
			appKey: App.AppKey,
			timeout: TimeSpan.FromSeconds(20));

		static App()
		{
			// Registered in the static constructor so the resolver is in place before any instance
			// of App or MainWindow loads its dependencies.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(DllLoadHelper.Got_CurrentDomain_AssemblyResolve);
		}

		/// <summary>
		/// 全局异常捕获
		/// </summary>
		public App()
		{
			DispatcherUnhandledException += App_DispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
		}

		/// <summary>
		/// 任务调度器中发生未处理的异常
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
		{
			Log.Error($"任务调度器中发生未处理的异常:{e.ToString()}");
		}

		/// <summary>
		/// 应用程序域中发生未处理的异常
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Log.Error($"应用程序域中发生未处理的异常：{e.ToString()}");
		}

		/// <summary>
		/// 应用程序中发生未处理的异常
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			var exception = e.Exception;
			// Marking it handled keeps the installer running after a UI-thread exception; it is
			// only logged.
			e.Handled = true;
			Log.Error($"应用程序中发生未处理的异常：{e.Exception?.ToString()}");
		}

		/// <summary>
		/// 应用退出
		/// </summary>
		/// <param name="e"></param>
		protected override async void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
		}

		/// <summary>
		/// 应用启动
		/// </summary>
		/// <param name="e"></param>
		protected override async void OnStartup(StartupEventArgs e)
		{
			// 单例
			this.EnableSingleton();

			// Single-instance enforcement runs before the base startup, the log and any window.
			base.OnStartup(e);

			// 打开日志记录
			Log.Open(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Application"), 3, 5242880);

			// MainWindow instance
			var mainWindow = new MainWindow();

			// This only covers the synchronous part; anything thrown inside the queued lambda goes
			// to App_DispatcherUnhandledException instead.
			try
			{
				// 是否已经安装过旧版本
				if (!string.IsNullOrEmpty(selleVik.Installer.Common.RegInstallerProductName))
				{
					MessageBoxResult isUnstall = MessageBox.Show(mainWindow, "已经安装师大易教，是否要卸载旧安装包？", "提示", MessageBoxButton.YesNo);
					switch (isUnstall)
					{
						case MessageBoxResult.Yes:

							// Queued on the dispatcher so OnStartup returns first; the window is
							// shown only if the old install directory is gone once uninstalling
							// ends, otherwise the installer exits without installing.
							Dispatcher.BeginInvoke(new Action(async () =>
							{
								await mainWindow.StartUnstaller();

								if (!Directory.Exists(RegInstalledPath))
								{
									// 已经卸载了旧版本，启动新安装程序
									mainWindow.Show();
								}
								else
								{
									IsFinished = true;

									// 停止进程
									Shutdown();
								}
							}));
							break;
						// Any answer other than Yes exits without installing.
						default:

							IsFinished = true;

							// 停止进程
							Shutdown();
							break;
					}
				}
				else
				{
					//显示启动窗口
					mainWindow.Show();
				}
			}
			catch (Exception ex)
			{
				Log.Error($"OnStartup-> 启动在线安装包错误：{ex.ToString()}");
				// 停止进程
				Shutdown();
			}
		}
	}
}
