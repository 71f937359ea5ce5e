/*
 * Carries a device's installation settings: school, place, class, user and computer types, and
 * machine identity. A new instance gets a fresh GUID as MachineID, the local machine name, and
 * fixed platform, role and channel values.
 */
using System;
using System.Linq;
using System.Text;

namespace selleVik.Installer.Model {

    public class SettingModel {
        public string Id { get; set; }
        public string SchoolName { get; set; }
        public CatalogType CatalogType { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string SchoolAddress { get; set; }
        public string SchoolShortName { get; set; }
        public string DeviceLocation { get; set; }
        public string Place { get; set; }
        public string ClassName { get; set; }
        public string FixedAddress { get; set; }
        public DateTime UpdateTime { get; set; }
        public UserType UserType { get; set; }
        public ComputerType ComputerType { get; set; }
        public string HardwareRaw { get; set; }
        public string MachineID { get; set; } = System.Guid.NewGuid().ToString();
        public string AppVersion { get; set; }
        public string DeviceRole { get; set; } = "0";
        public string MuticastChannel { get; set; } = "224.138.1.106";
        public string MachineName { get; set; } = Environment.MachineName;
        public string Platform { get; set; } = "selleVik";
        public string ComputerName { get; set; } = Environment.MachineName;
        public long Version { get; set; } = 0;

        /// <summary>
        /// Concatenates the values of all public properties, sorted by name so the order is stable,
        /// then hashes the resulting string. Null values add nothing, and no separator is inserted,
        /// so values "ab","c" and "a","bc" give the same string. Since MachineID starts as a new
        /// GUID, two freshly built instances hash differently unless it is set.
        /// </summary>
        public override int GetHashCode() {
            var props = this.GetType().GetProperties().OrderBy(p => p.Name);
            StringBuilder builder = new StringBuilder();
            foreach (var p in props) {
                var value = p.GetValue(this);
                if (value != null) {
                    builder.Append(value);
                }
            }
            return builder.ToString().GetHashCode();
        }
    }    
}
