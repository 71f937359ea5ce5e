/*
 * Rebuilds the application's shortcuts. ShortcutCheck removes a shortcut from the common Programs
 * folder and stale tools folders. It then makes sure a desktop shortcut to the launcher exists and
 * empties the desktop tools folder. It refills that folder with one shortcut per panel entry whose
 * executable exists, and may add a help shortcut in the background depending on saved settings.
 * Shortcuts are read and written through the Windows Script Host shell. The static Desktop and
 * AppsLnkFolder paths are set by ShortcutCheck, or lazily through FindAppLnk, before
 * CreateShortcut(appitem) writes into the folder.
 */
using IWshRuntimeLibrary;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace selleVik.Installer.Model.ViewModels
{
    public class ShortcutCheckPoint
    {
        private static string appName { get; set; } = "师大易教";//软件名称
        private static string Desktop { get; set; }//桌面路径
        private static string AppsLnkFolder { get; set; }//优课工具文件夹目录
        public static void ShortcutCheck()
        {
            Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            //默认
            string source = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), appName + ".lnk");
            if (File.Exists(source)) File.Delete(source);
            AppsLnkFolder = Path.Combine(Desktop, "瑞课工具");
            // A differently named tools folder on the desktop is deleted recursively, together
            // with everything in it.
            if (Directory.Exists(AppsLnkFolder)) Directory.Delete(AppsLnkFolder, true);
            //创建优课工具夹
            AppsLnkFolder = Path.Combine(Desktop, appName + "工具");
            var oldPath = Path.Combine(Common.DataPath, appName + "工具");
            if (Directory.Exists(oldPath)) Directory.Delete(oldPath, true);
            // A failure to create the folder is only logged. The later GetFiles call sits inside a
            // try, so processing continues.
            if (!Directory.Exists(AppsLnkFolder))
            {
                try
                {
                    Directory.CreateDirectory(AppsLnkFolder);
                }
                catch (Exception ex)
                {
                    Log.Error("创建快捷方式错误：" + ex.ToString());
                }
            }

            //查找启动图标
            var launcherPath = FindLayoutController();
            // A missing launcher only produces a warning. The desktop shortcut step below is then
            // skipped, but the tools folder is still rebuilt.
            if (string.IsNullOrWhiteSpace(launcherPath))
            {
                Log.Warn("查找启动文件失败，请稍后重试或重新安装。");
            }
            var lnk = FindLauncherLnk(launcherPath);
            // A desktop shortcut is recreated only when the launcher exists and no desktop .lnk
            // already targets it. For example, a user-renamed shortcut that still points at the
            // launcher is kept. A same-named file is deleted first, so the new shortcut does not
            // open and keep an existing file's settings.
            if (!string.IsNullOrWhiteSpace(launcherPath) && string.IsNullOrWhiteSpace(lnk))
            {
                lnk = Path.Combine(Desktop, appName + ".lnk");
                if (File.Exists(lnk))
                {
                    File.Delete(lnk);
                }
                CreateShortcutOnDesktop(appName, launcherPath);
            }
            //删除快捷方式
            try
            {
                // Every .lnk in the tools folder is cleared. FindAppLnk then finds nothing, so
                // each qualifying panel entry gets a fresh shortcut below.
                var lnks = Directory.GetFiles(AppsLnkFolder, "*.lnk");
                foreach (var iPath in lnks)
                {
                    File.Delete(iPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error("检测快捷方式->删除快捷方式错误:" + ex.ToString());
            }
            //获取当前桌面面板列表
            var appInfos = FunctionPanelGroupsModel.GetPanelGroups().Where(a => !string.IsNullOrEmpty(a.RelativeExePath) && a.GroupIndex != -1).ToList();
            try
            {
                foreach (var item in appInfos)
                {
                    var filePath = Path.Combine(Common.InstallerPath, item.RelativeExePath);
                    if (!File.Exists(filePath))
                    {
                        continue;
                    }
                    CreateShortcut(item);
                }

                // The settings lookup runs in the background, so ShortcutCheck can return before
                // the help shortcut exists. Faults are only logged by the continuation.
                Task.Run(async () => {
                    var setting = await Messager.SettingHelper.GetSettingAsync();
                    if (setting?.UserType == UserType.学校用户 && setting?.ComputerType == ComputerType.公共电脑 && (setting?.DeviceRole == "1" || setting?.DeviceRole == "2"))
                    {
                        CreateHelpShortcut(AppsLnkFolder);
                    }
                }).ContinueWith(t => Log.Error("创建求助快捷方式错误：" + t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Log.Error("创建App快捷方式错误：" + ex.ToString());
            }
        }

        private static void CreateHelpShortcut(string directory)
        {
            // The target is not checked for existence, and its icon comes from the executable
            // itself.
            string targetPath = Path.Combine(Common.InstallerPath, "Service", "MsgWindows.exe");
            var shortcutName = "求助";
            var shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            var shell = new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            // Window style 1 opens the target in a normal window.
            shortcut.WindowStyle = 1;
            shortcut.Description = "发送求助消息";
            shortcut.IconLocation = targetPath;
            shortcut.Save();
        }

        private static string FindLayoutController()
        {
            var path = Path.Combine(Common.InstallerPath, "bin", "selleVik.LayoutController.exe");
            if (File.Exists(path))
            {
                return path;
            }
            else
            {
                return "";
            }
        }


        private static string FindLauncherLnk(string launcherPath)
        {
            // Only .lnk files are inspected. Targets are compared with ==, so letter case must
            // match exactly, and if several shortcuts match, the last one found wins.
            var lnks = Directory.GetFiles(Desktop);
            var path = "";
            foreach (var iPath in lnks)
            {
                if (!iPath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var target = GetShortcutTargetFile(iPath);

                if (target == launcherPath)
                {
                    path = iPath;
                }
            }
            return path;
        }
        /// <summary>
        /// 获取快捷方式所连接的目标路径
        /// </summary>
        /// <param name="shortcutFilename"></param>
        /// <returns></returns>
        public static string GetShortcutTargetFile(string shortcutFilename)
        {
            // The shell is reached through late-bound COM by ProgID, and a new shell object is
            // created on each call.
            Type t = Type.GetTypeFromProgID("WScript.Shell");
            object shell = Activator.CreateInstance(t);
            object link = t.InvokeMember("CreateShortCut",
                BindingFlags.InvokeMethod, null, shell, new object[] { shortcutFilename });
            string path = link.GetType().InvokeMember("TargetPath",
                BindingFlags.GetProperty, null, link, null) as string;
            return path;
        }
        /// <summary>
        /// 在桌面创建指定文件的快捷方式
        /// </summary>
        /// <param name="shortcutName">快捷方式名字</param>
        /// <param name="targetPath">目标文件</param>
        /// <param name="description">快捷方式描述</param>
        /// <param name="iconLocation">快捷方式图标</param>
        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            // The desktop path is resolved on every call instead of reading the cached Desktop
            // field.
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            CreateShortcut(desktop, shortcutName, targetPath, description, iconLocation);
        }

        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="directory">快捷方式存储目录</param>
        /// <param name="shortcutName">快捷方式名字</param>
        /// <param name="targetPath">目标文件</param>
        /// <param name="description">快捷方式描述</param>
        /// <param name="iconLocation">快捷方式图标</param>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath,
            string description = null, string iconLocation = null)
        {
            // A missing target directory is created here, so callers need not create it first.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            var shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.WindowStyle = 1;
            shortcut.Description = description;
            // Without an explicit icon, the shortcut takes its icon from the target file.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
            shortcut.Save();
        }

        /// <summary>
        /// 创建应用类型快捷方式
        /// </summary>
        /// <param name="appitem"></param>
        public static void CreateShortcut(FunctionPanelGroupsModel appitem)
        {
            // Despite its name, this is the absolute path under Common.InstallerPath. It is
            // compared with existing shortcut targets without regard to case.
            string relativePath = Path.Combine(Common.InstallerPath, appitem.RelativeExePath);
            var lnk = FindAppLnk(relativePath);
            if (string.IsNullOrWhiteSpace(lnk))
            {

                using (ShellObject k = ShellObject.FromParsingName(relativePath))
                {
                    // An executable with an empty file description property gets no shortcut.
                    if (!string.IsNullOrWhiteSpace(k.Properties.System.FileDescription.Value))
                    {

                        string shortcutName = appitem.Name;
                        if (Desktop == null)
                        {
                            Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        // A desktop .lnk with the entry's name is deleted, and the new shortcut is
                        // written into the tools folder, not onto the desktop.
                        lnk = Path.Combine(Desktop, shortcutName + ".lnk");
                        if (File.Exists(lnk))
                        {
                            File.Delete(lnk);
                        }
                        CreateShortcut(AppsLnkFolder, shortcutName, relativePath);

                    }

                }
            }
        }

        public static string FindAppLnk(string appPath)
        {
            if (string.IsNullOrEmpty(AppsLnkFolder))
            {
                GetAppsLnkFolder();
            }
            // Matching is case-insensitive and stops at the first shortcut whose target equals
            // appPath. An empty string means no match.
            var lnks = Directory.GetFiles(AppsLnkFolder);
            var path = "";
            foreach (var iPath in lnks)
            {
                if (!iPath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var target = GetShortcutTargetFile(iPath);
                if (string.Compare(target, appPath, true) == 0)
                {
                    path = iPath;
                    break;
                }
            }
            return path;
        }

        private static void GetAppsLnkFolder()
        {
            if (Desktop == null) Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The path is built the same way ShortcutCheck builds it, so both refer to the same
            // tools folder.
            AppsLnkFolder = Path.Combine(Desktop, appName + "工具");
        }
    }
}
