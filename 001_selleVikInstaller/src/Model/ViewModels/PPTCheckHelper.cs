/*
 * Decides whether an installer's prerequisites are met: the VSTO runtime at a minimum version, and
 * wpp.exe registered under App Paths. It also writes an AddinsWL entry for the add-in into the
 * registry. The methods are static and share no state. Each logs what it finds and reports failure
 * by returning false instead of throwing.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Linq;

namespace selleVik.Installer.Model.ViewModels
{
    class PPTCheckHelper
    {
        public static bool CheckVsto()
        {
            Log.Info("开始检测Vsto");
            string programFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                "Microsoft Shared\\VSTO\\vstoee.dll");
            // The second candidate exists only on a 64-bit OS. The null entry on 32-bit systems is
            // harmless, because File.Exists(null) returns false.
            string programFolder64 = Environment.Is64BitOperatingSystem
                ? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                    "Microsoft Shared\\VSTO\\vstoee.dll")
                : null;
            // The first candidate that exists wins, so the CommonProgramFiles copy is preferred
            // over the x86 one.
            var path = new string[] {programFolder, programFolder64}.FirstOrDefault(File.Exists);
            if (string.IsNullOrWhiteSpace(path))
            {
                Log.Info("未安装Vsto，原因：vstoee.dll 不存在");
                return false;
            }
            // A null or non-numeric ProductVersion makes TryParse fail, and that counts as not
            // installed.
            if (!Version.TryParse(FileVersionInfo.GetVersionInfo(path).ProductVersion, out var v))
            {
                Log.Info("未安装Vsto，原因：获取不到文件版本 " + path);
                return false;
            }
            // Version compares component by component: 10.0.60917.0 passes, while 10.0.50903.0
            // fails on its third part.
            if (v < new Version("10.0.60828.0"))
            {
                Log.Info("未安装Vsto，原因：文件版本小于10.0.60828.0 " + path);
                return false;
            }
            return true;
        }

        public static bool IsWpsInstalled()
        {
            var appPathKey = "Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\wpp.exe";
            // Both registry views are searched on 64-bit systems.
            var views = Environment.Is64BitOperatingSystem
                ? new[] {RegistryView.Registry32, RegistryView.Registry64}
                : new[] {RegistryView.Registry32};
            // Up to four view/hive pairs are tried. A failure in one pair is logged and the next
            // pair is tried.
            foreach (var view in views)
            foreach (var hive in new[] {RegistryHive.LocalMachine, RegistryHive.CurrentUser})
            {
                try
                {
                    using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                    using var appPathKeyObj = baseKey.OpenSubKey(appPathKey, false);
                    // GetValue("") reads the key's default value, which holds the executable path.
                    var path = NormalizeExecutablePath(appPathKeyObj?.GetValue("") as string);
                    if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Info($"检测 WPS 注册表失败：{hive}/{view}，{ex.Message}");
                }
            }

            return false;
        }

        public static bool UpdateWpsReg()
        {
            bool verified = false;
            var views = Environment.Is64BitOperatingSystem
                ? new[] {RegistryView.Registry32, RegistryView.Registry64}
                : new[] {RegistryView.Registry32};
            // Unlike detection, every hive/view/program combination is written, up to eight on a
            // 64-bit OS.
            foreach (var hive in new[] {RegistryHive.CurrentUser, RegistryHive.LocalMachine})
            foreach (var view in views)
            foreach (var program in new[] {"WPP", "WPS"})
            {
                try
                {
                    using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                    // CreateSubKey creates any missing keys. A LocalMachine write without enough
                    // rights throws, and the catch logs it.
                    using var addinKey =
                        baseKey.CreateSubKey($"Software\\Kingsoft\\Office\\{program}\\AddinsWL");
                    if (addinKey == null)
                    {
                        continue;
                    }
                    addinKey.SetValue("#selleVik.App.PPTViewer", string.Empty, RegistryValueKind.String);
                    // Reading the value back confirms the write. A single confirmed combination is
                    // enough to return true.
                    if (string.Equals(addinKey.GetValue("#selleVik.App.PPTViewer") as string, string.Empty,
                            StringComparison.Ordinal))
                    {
                        verified = true;
                        Log.Info($"WPS 兼容配置已验证：{hive}/{view}/{program}");
                    }
                    else
                    {
                        Log.Warn($"WPS 兼容配置写入后验证失败：{hive}/{view}/{program}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"写入 WPS 兼容配置失败：{hive}/{view}/{program}，{ex.Message}");
                }
            }

            return verified;
        }

        private static string NormalizeExecutablePath(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Example: "C:\A\wpp.exe" /x becomes C:\A\wpp.exe" /x. That path does not exist, so it
            // is cut at the first space, and trimming the quote gives C:\A\wpp.exe.
            var path = value.Trim().Trim('"');
            var spaceIndex = path.IndexOf(' ');
            if (spaceIndex > 0 && !File.Exists(path))
            {
                path = path.Substring(0, spaceIndex).Trim().Trim('"');
            }

            return path;
        }
    }
}
