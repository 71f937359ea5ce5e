using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using IWshRuntimeLibrary;
using selleVik.Installer.Messager;
using Microsoft.CSharp.RuntimeBinder;
using System.Management;
using Microsoft.WindowsAPICodePack.Shell;
using selleVik.WpfToolkits;
using File = System.IO.File;

namespace selleVik.Installer.Model.ViewModels
{
    class PPTCheckHelper
    {
        /// <summary>
        /// 检测是否安装vsto运行库
        /// </summary>
        /// <returns></returns>
        public static bool CheckVsto()
        {
            Log.Info("开始检测Vsto");
            var vstoInstallerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Microsoft Shared\VSTO\vstoee.dll");
            if (!File.Exists(vstoInstallerPath))
            {
                Log.Info($"未安装Vsto，原因：文件不存在 {vstoInstallerPath}");
                return false;
            }
            Version version = null;
            var verStr = FileVersionInfo.GetVersionInfo(vstoInstallerPath).ProductVersion;
            // If the product version cannot be parsed, for example when it is null or in a
            // non-numeric form, the runtime is treated as not installed.
            if (!Version.TryParse(verStr, out version))
            {
                Log.Info($"未安装Vsto，原因：获取不到文件版本 {vstoInstallerPath}");
                return false;
            }
            // A file that is present but older than 10.0.60828.0 counts as not installed, the same
            // as a missing file.
            if (version < new Version("10.0.60828.0"))
            {
                Log.Info($"未安装Vsto，原因：文件版本小于10.0.60828.0 {vstoInstallerPath}");
                return false;
            }
            return true;
        }
        public static bool IsWpsInstalled()
        {
            bool isInstalled = false;
            string subKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\wpp.exe";
            // The 32-bit registry view is read on both hives, so on 64-bit Windows the lookup goes
            // to the WOW6432Node copy of App Paths.
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKey.OpenSubKey(subKey))
            {
                // The key only counts when its default value is a string. An empty key or a
                // non-string default means not found.
                if (key?.GetValue("") is string)
                {
                    isInstalled = true;
                }
            }
            // The per-user App Paths entry is checked only when the machine-wide entry did not
            // match.
            if (!isInstalled)
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (var key = baseKey.OpenSubKey(subKey))
                {
                    if (key?.GetValue("") is string)
                    {
                        isInstalled = true;
                    }
                }
            }
            return isInstalled;
        }

        /// <summary>
        /// The add-in name is written as an empty string value under AddinsWL for both WPP and WPS,
        /// first in HKCU and then in HKLM. Writing to HKLM needs administrator rights, and an
        /// exception there leaves the HKCU entries already written.
        /// </summary>
        public static void UpdateWpsReg()
        {
            var RegPath = @"Software\Kingsoft\Office\{0}\AddinsWL";
            foreach (var item in new string[] { "WPP", "WPS" })
            {
                using (var hkcuKey = Registry.CurrentUser.OpenOrCreateSubKey(string.Format(RegPath, item), true))
                {
                    hkcuKey.SetValue("#selleVik.App.PPTViewer", string.Empty, RegistryValueKind.String);
                }
            }
            foreach (var item in new string[] { "WPP", "WPS" })
            {
                using (var key = Registry.LocalMachine.OpenOrCreateSubKey(string.Format(RegPath, item), true))
                {
                    key.SetValue("#selleVik.App.PPTViewer", string.Empty, RegistryValueKind.String);
                }
            }
        }
    }

    public class ShortcutCheckPoint
    {
        private static string appName { get; set; } = "师大易教";

        private static string Desktop { get; set; }
        private static string AppsInkFolder { get; set; }
        public static void ShortcutCheck()
        {
            Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The legacy tools folder on the desktop is deleted together with everything in it
            // before the current folder name is set.
            AppsInkFolder = Path.Combine(Desktop, $"{"瑞课工具"}");
            if (Directory.Exists(AppsInkFolder))
            {
                Directory.Delete(AppsInkFolder, true);
            }
            AppsInkFolder = Path.Combine(Desktop, $"{appName}工具");

            // A leftover tools folder under D:\ApplicationData is deleted recursively whenever it
            // exists.
            var delDirPath = Path.Combine(@"D:\ApplicationData\", $"{appName}工具");
            if (Directory.Exists(delDirPath))
            {
                Directory.Delete(delDirPath, true);
            }

            if (!Directory.Exists(AppsInkFolder))
            {
                try
                {
                    Directory.CreateDirectory(AppsInkFolder);
                }
                catch (Exception exx)
                {
                    // A failure to create the folder is only logged. The Directory.GetFiles call
                    // further down will then throw, and its own catch handles that.
                    Log.Error("创建快捷方式错误：" + exx.ToString());
                }
            }

            var laucherName = FindLayoutController();
            if (string.IsNullOrWhiteSpace(laucherName))
            {
                Log.Warn("查找启动文件失败，请稍后重试或重新安装。");
            }
            var launcherInkPath = FindLauncherInk(laucherName);
            // The desktop launcher shortcut is rebuilt only when the launcher exe exists and no
            // desktop file already points to it.
            if (!string.IsNullOrWhiteSpace(laucherName) && string.IsNullOrWhiteSpace(launcherInkPath))
            {
                launcherInkPath = Path.Combine(Desktop, $"{appName}.Ink");
                if (File.Exists(launcherInkPath))
                {
                    File.Delete(launcherInkPath);
                }
                CreateShortcutOnDesktop(appName, laucherName);
            }
            try
            {
                // Every .lnk in the tools folder is removed first so that only the panel groups
                // that pass the filter below get a shortcut again.
                foreach (var inkPath in Directory.GetFiles(AppsInkFolder, "*.lnk"))
                {
                    File.Delete(inkPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"检测快捷方式->删除快捷方式错误:" + ex.ToString());
            }
            var groups = FunctionPanelGroupsModel.GetPanelGroups().Where(a =>
                       {
                           // Groups with no executable path, or with GroupIndex -1, get no
                           // shortcut.
                           return !string.IsNullOrEmpty(a.RelativeExePath) && a.GroupIndex != -1;
                       }).ToList();
            try
            {
                foreach (var item in groups)
                {
                    // A shortcut is only made when the executable really exists under the install
                    // path, so tools that were not installed are skipped.
                    if (File.Exists(Path.Combine(Common.InstallerPath, item.RelativeExePath)))
                    {
                        CreateShortcut(item);
                    }
                }

                // The settings are read asynchronously, so ShortcutCheck returns without waiting,
                // and the help shortcut may appear in the tools folder after the method has
                // finished. The catch below does not cover what happens inside this task.
                Task.Run(async () =>
                {
                    var setting = await SettingHelper.GetSettingAsync();
                    // The help shortcut is only added for a teacher on a tablet whose device role
                    // is "1" or "2". A null setting means no help shortcut.
                    if (setting != null && setting.UserType == UserType.Teacher && setting.ComputerType == ComputerType.Tablet)
                    {
                        if (setting.DeviceRole == "1" || setting.DeviceRole == "2")
                        {
                            CreateHelpShortcut(AppsInkFolder);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error($"创建App快捷方式错误：" + ex.ToString());
            }
        }

        private static void CreateHelpShortcut(string directory)
        {
            var targetPath = Path.Combine(Common.InstallerPath, "Service", "MsgWindows.exe");
            var shortcutName = $"求助";
            var shortcutPath = Path.Combine(directory, $"{shortcutName}.lnk");
            // The help shortcut opens MsgWindows.exe from the Service folder and uses the same
            // executable as its icon. Any existing file with the same name is overwritten when the
            // shortcut is saved.
            var shell = new WshShell(); //Create a new WshShell Interface
            IWshShortcut shortcut = shell.CreateShortcut(shortcutPath); //Link the interface to our shortcut
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.WindowStyle = 1; //Normal
            shortcut.Description = "发送求助消息";
            shortcut.IconLocation = targetPath;
            shortcut.Save();
            return;
        }

        private static string FindLayoutController()
        {
            // Only the bin folder under the install path is searched. An empty string means the
            // launcher was not found.
            var appPath = Path.Combine(Common.InstallerPath, "bin", "selleVik.LayoutController.exe");
            if (File.Exists(appPath))
            {
                return appPath;
            }
            return "";
        }

        private static string FindLauncherInk(string laucherPath)
        {
            var files = Directory.GetFiles(Desktop);
            var appPath = "";
            foreach (var file in files)
            {
                if (file.ToLower().EndsWith(".ink"))
                {
                    // The target is compared by exact, case-sensitive string equality. When
                    // several files match, the last one in the listing wins.
                    if ((string)GetShortcutTargetFile(file) == laucherPath)
                    {
                        appPath = file;
                    }
                }
            }
            return appPath;
        }

        /// <summary>
        /// 获取快捷方式指向的目标文件名
        /// </summary>
        /// <param name="shortcutFilename">快捷文件名</param>
        /// <returns>快捷文件指向的目标文件名</returns>
        public static string GetShortcutTargetFile(string shortcutFilename)
        {
            // The target is read through late-bound COM calls on WScript.Shell, so the typed
            // interop wrapper is not needed here. The result is null when TargetPath is not a
            // string.
            Type objType = Type.GetTypeFromProgID("WScript.Shell");
            object shell = Activator.CreateInstance(objType);
            object shortcut = objType.InvokeMember("CreateShortCut", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { shortcutFilename });
            return shortcut.GetType().InvokeMember("TargetPath", System.Reflection.BindingFlags.GetProperty, null, shortcut, null) as string;
        }
        /// <summary>
        /// 创建桌面快捷方式
        /// </summary>
        /// <param name="shortcutName">快捷方式名称</param>
        /// <param name="targetPath">目标路径</param>
        /// <param name="description">描述</param>
        /// <param name="iconLocation">图标</param>
        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), shortcutName, targetPath, description, iconLocation);

        }
        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="directory">目录</param>
        /// <param name="shortcutName">快捷方式名称</param>
        /// <param name="targetPath">目标路径</param>
        /// <param name="description">描述</param>
        /// <param name="iconLocation">图标</param>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            // The directory is created on demand, so callers can pass a folder that does not exist
            // yet.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string shortcutPath = Path.Combine(directory, $"{shortcutName}.lnk");
            WshShell shell = new WshShell(); //Create a new WshShell Interface
            IWshShortcut shortcut = shell.CreateShortcut(shortcutPath); //Link the interface to our shortcut
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.WindowStyle = 1; //Normal
            shortcut.Description = description;
            // When no icon is given, the icon is taken from the target executable itself.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
            shortcut.Save(); //Save
        }

        /// <summary>
        /// No new shortcut is created when the tools folder already holds one pointing to this exe.
        /// A shortcut is also skipped when the exe has no file description.
        /// </summary>
        public static void CreateShortcut(FunctionPanelGroupsModel appitem)
        {
            var appPath = Path.Combine(Common.InstallerPath, appitem.RelativeExePath);
            //创建桌面快捷方式
            var appInk = FindAppInk(appPath);
            if (string.IsNullOrWhiteSpace(appInk))
            {
                using (var shellFile = ShellObject.FromParsingName(appPath))
                {
                    if (!string.IsNullOrWhiteSpace(shellFile.Properties.System.FileDescription.Value))
                    {
                        var appName = appitem.Name;
                        // Desktop may still be null when this method is called without
                        // ShortcutCheck having run first, so it is resolved here.
                        if (Desktop == null)
                        {
                            Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        appInk = Path.Combine(Desktop, $"{appName}.Ink");
                        if (File.Exists(appInk))
                        {
                            File.Delete(appInk);
                        }
                        CreateShortcut(AppsInkFolder, appName, appPath);
                    }
                }
            }
        }
        
        public static string FindAppInk(string appPath)
        {
            // AppsInkFolder is filled lazily so that FindAppInk also works when it is called on
            // its own.
            if (string.IsNullOrEmpty(AppsInkFolder))
            {
                GetAppsInkFolder();
            }
            var files = Directory.GetFiles(AppsInkFolder);
            var path = "";
            foreach (var file in files)
            {
                if (!file.EndsWith($"{".lnk"}", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Unlike FindLauncherInk, this comparison ignores case, and the search stops at
                // the first match.
                if (string.Compare((string)GetShortcutTargetFile(file), appPath, true) == 0)
                {
                    path = file;
                    break;
                }
            }
            return path;
        }

        //获取桌面应用快捷方式文件夹
        private static void GetAppsInkFolder()
        {
            if (Desktop == null)
            {
                Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            AppsInkFolder = Path.Combine(Desktop, $"{appName}工具");
        }
    }
}
