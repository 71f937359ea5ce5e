/*
 * Removes the product's registry entries during uninstall through two private helpers, each
 * opening the hive's 32-bit view, so on 64-bit Windows the HKLM\SOFTWARE paths resolve under
 * WOW6432Node. The helpers log any exception with the full path and return, so a failing deletion
 * never stops the next one, and an absent key or value is skipped without a log entry.
 */
using Microsoft.Win32;
using System;

namespace selleVik.Uninstaller.Helper
{
    /// <summary>
    /// Deletes the registry entries the installer writes, in the 32-bit view. An absent key or
    /// value is not an error.
    /// </summary>
    public static class RegHelper
    {
        public const string SelleVikKey = @"SOFTWARE\Dalmeren.selleVik";
        public const string InstallerProductKey = @"SOFTWARE\Classes\Installer\Products\0601FA0F3EACE46418DF5DC3A3D6A2CA";
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{F0AF1060-CAE3-464E-81FD-D53C3A6D2AAC}";
        public const string PowerPointAddinKey = @"Software\Microsoft\Office\PowerPoint\Addins\selleVik.App.PPTViewer";
        public const string WpsAddinValue = "#selleVik.App.PPTViewer";

        /// <summary>
        /// Deletes a value under HKLM\SOFTWARE\Dalmeren.selleVik; a name of the form "key/value"
        /// names a value under another key.
        /// </summary>
        public static void DeleteSelleVikRegistry(string name)
        {
            // The last slash splits key from value, so earlier slashes stay in the key: "A/B/C"
            // deletes value "C" under key "A/B". A null name throws here, outside the helpers'
            // catch.
            var slash = name.LastIndexOf('/');
            if (slash < 0)
                DeleteValue(RegistryHive.LocalMachine, SelleVikKey, name);
            else
                DeleteValue(RegistryHive.LocalMachine, name.Substring(0, slash), name.Substring(slash + 1));
        }

        public static void DeleteInstallRegistry() => DeleteKey(RegistryHive.LocalMachine, InstallerProductKey);

        public static void DeleteUninstallRegistry() => DeleteKey(RegistryHive.LocalMachine, UninstallKey);

        /// <summary>
        /// Clears the same three entries under HKCU first, then under HKLM; a failure in one is
        /// logged and the others still run.
        /// </summary>
        public static void DeleteOfficeAddin()
        {
            foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                DeleteValue(hive, @"Software\Kingsoft\Office\WPP\AddinsWL", WpsAddinValue);
                DeleteValue(hive, @"Software\Kingsoft\Office\WPS\AddinsWL", WpsAddinValue);
                DeleteKey(hive, PowerPointAddinKey);
            }
        }

        private static void DeleteValue(RegistryHive hive, string keyPath, string name)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                using (var key = baseKey.OpenSubKey(keyPath, true))
                {
                    // OpenSubKey gives null for an absent key, so ?. skips it; true opens the key
                    // writable, which DeleteValue needs; false lets an absent value pass without
                    // throwing.
                    key?.DeleteValue(name, false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"删除注册表值失败：{hive}\\{keyPath}\\{name}，{ex.Message}");
            }
        }

        private static void DeleteKey(RegistryHive hive, string keyPath)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                {
                    // Removes the key with all its subkeys and values; false makes an absent key
                    // no error.
                    baseKey.DeleteSubKeyTree(keyPath, false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"删除注册表项失败：{hive}\\{keyPath}，{ex.Message}");
            }
        }
    }
}
