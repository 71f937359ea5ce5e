using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace selleVik.Installer.Helper
{
    /// <summary>
    /// The hardware id under which the server keeps this machine's settings. The uninstaller
    /// computes the same id (its SettingHelper.GetHardwareIdAsync), so both must stay alike.
    /// </summary>
    public static class MacHelper
    {
        /// <summary>
        /// Returns the id (MD5 of the raw source, lower-case hex) and the raw source
        /// "cpu;disk1,disk2;mac1,mac2", each part sorted and USB disks left out. The id is null
        /// when WMI fails or finds nothing.
        /// </summary>
        public static Task<(string, string)> GetUniqueId()
        {
            return Task.Run(() =>
            {
                try
                {
                    var cpuId = Query("SELECT ProcessorId FROM Win32_Processor", "ProcessorId").FirstOrDefault() ?? string.Empty;
                    var disks = Query("SELECT SerialNumber, InterfaceType FROM Win32_DiskDrive", "SerialNumber",
                        mo => !string.Equals(mo.Get("InterfaceType"), "USB", StringComparison.OrdinalIgnoreCase));
                    var macs = Query("SELECT MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=True", "MACAddress");
                    var raw = $"{cpuId};{string.Join(",", disks.OrderBy(x => x))};{string.Join(",", macs.OrderBy(x => x))}";
                    if (string.IsNullOrWhiteSpace(raw.Replace(";", string.Empty).Replace(",", string.Empty)))
                        return ((string)null, raw);
                    return (raw.ToMD5Bytes().ToLHexString(), raw);
                }
                catch (Exception ex)
                {
                    Log.Warn("获取硬件标识失败：" + ex.Message);
                    return ((string)null, (string)null);
                }
            });
        }

        private static List<string> Query(string wql, string property, Func<ManagementObject, bool> filter = null)
        {
            var values = new List<string>();
            using (var searcher = new ManagementObjectSearcher(wql))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    var value = mo.Get(property);
                    if ((filter == null || filter(mo)) && !string.IsNullOrWhiteSpace(value))
                        values.Add(value);
                }
            }
            return values;
        }
    }
}
