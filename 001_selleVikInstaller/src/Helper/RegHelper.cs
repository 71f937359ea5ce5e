using Microsoft.Win32;
using System;

namespace selleVik.Installer.Helper
{
    /// <summary>
    /// The installer's registry values, in the 32-bit view (under WOW6432Node on 64-bit Windows).
    /// Reads give null when a key or value is absent; nothing throws. The uninstaller's RegHelper
    /// deletes these same keys.
    /// </summary>
    public static class RegHelper
    {
        public const string SelleVikKey = @"SOFTWARE\Dalmeren.selleVik";
        public const string InstallerProductKey = @"SOFTWARE\Classes\Installer\Products\" + Common.InstallerProductionNumber;
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{F0AF1060-CAE3-464E-81FD-D53C3A6D2AAC}";

        public static string GetRegistry(string name) => GetValue(SelleVikKey, name);

        public static bool WriteRegistry(string name, string value) => SetValue(SelleVikKey, name, value);

        public static string GetInstallerRegistry(string name) => GetValue(InstallerProductKey, name);

        public static bool WriteInstallerRegistry(string name, string value) => SetValue(InstallerProductKey, name, value);

        public static string GetInstallShieldRegistry(string name) => GetValue(UninstallKey, name);

        public static bool WriteInstallShieldRegistry(string name, string value) => SetValue(UninstallKey, name, value);

        private static string GetValue(string keyPath, string name)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = baseKey.OpenSubKey(keyPath, false))
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Error($@"读取注册表失败：{keyPath}\{name}，{ex.Message}");
                return null;
            }
        }

        private static bool SetValue(string keyPath, string name, string value)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = baseKey.CreateSubKey(keyPath))
                {
                    key.SetValue(name, value ?? string.Empty);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error($@"写入注册表失败：{keyPath}\{name}，{ex.Message}");
                return false;
            }
        }
    }
}
