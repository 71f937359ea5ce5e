using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace selleVik.Uninstaller
{
    /// <summary>
    /// State shared by the uninstaller's windows and helpers.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Prompts are shown unless the program was started with "noshow".
        /// </summary>
        public static bool IsShowMessage { get; set; } = true;

        /// <summary>
        /// Only a refused code or a failed step clears it.
        /// </summary>
        public static bool IfCanUninstall { get; set; } = true;

        /// <summary>
        /// The MD5 of the school's uninstall code, as the server sends it.
        /// </summary>
        public static string EncryptUninstallPassword { get; set; }

        public static string UninstallPrompting { get; set; } = "卸载师大易教需要授权码，请输入学校管理员提供的授权码。";

        /// <summary>
        /// The install root, as the installer records it in the 32-bit registry view.
        /// </summary>
        public static string InstalledPath
        {
            get
            {
                try
                {
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (var key = baseKey.OpenSubKey(Helper.RegHelper.SelleVikKey, false))
                    {
                        return key?.GetValue("path")?.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("读取安装目录失败：" + ex.Message);
                    return null;
                }
            }
        }

        public static string InstallerPath => InstalledPath;

        public static MessageBoxResult CloseingMessage()
        {
            return MessageBox.Show("确定要退出卸载程序吗？", "提示", MessageBoxButton.YesNo);
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteService(IntPtr hService);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(IntPtr hSCObject);
    }
}
