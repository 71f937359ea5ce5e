/*
 * Holds one device's settings: school and location details, machine identity, role and version
 * data. Several properties start with defaults: a fresh GUID for MachineID, the machine name for
 * two properties, a multicast address, and fixed role and platform strings. GetHashCode turns
 * every non-null property value into one string and hashes it.
 */
using System;
using System.Linq;
using System.Text;

namespace selleVik.Uninstaller.Model
{
    public class SettingModel 
    {
        public string Id { get; set; }

        public string SchoolName { get; set; } 

        public CatalogType CatalogType { get; set; } 

        public string Province { get; set; } 

        public string City { get; set; }

        public string Area { get; set; }

        public string SchoolAddress { get; set; } 

        public string? SchoolShortName { get; set; }

        public string DeviceLocation { get; set; }

        public string? Place { get; set; } 

        public string ClassName { get; set; } 
        public string FixedAddress { get; set; }

        /// <summary>
        /// Each new instance gets a different GUID, so two freshly built objects with otherwise
        /// equal settings hash differently until MachineID is set to match.
        /// </summary>
        public string MachineID { get; set; } = System.Guid.NewGuid().ToString();
       
        public string DeviceRole { get; set; } = "0";
        public string MuticastChannel { get; set; } = "238.138.1.106";
        public string MachineName { get; set; } = System.Environment.MachineName;
        public string Platform { get; set; } = "selleVik";

        public string ComputerName { get; set; } = System.Environment.MachineName;
        public DateTime UpdateTime { get; set; }
        
        public UserType UserType { get; set; }
        
        public ComputerType ComputerType { get; set; } 
        public string HardwareRaw { get; set; } 
        public string AppVersion { get; set; } 
        public long Version { get; set; }

        /// <summary>
        /// 计算本对象的哈希值，同配置的两个对象，哈希值相同
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Sorting by property name keeps the concatenation order fixed, because GetProperties
            // does not promise an order.
            var properties = GetType().GetProperties().OrderBy(p => p.Name);
            var str = new StringBuilder();
            foreach (var p in properties)
            {
                var value = p.GetValue(this);
                // Null values add nothing, so a null property and an empty string give the same
                // text; values are joined with no separator.
                if (value != null)
                {
                    str.Append(value);
                }
            }

            var hashCode = str.ToString().GetHashCode();
            return hashCode;
        }
    }
}
