/*
 * Holds the common record fields OwnInfo inherits; OwnInfo's equality uses mid, mname, machinename
 * and version, but not id, timestamp or platform.
 */
using Newtonsoft.Json;

namespace selleVik.Installer.Model
{
    public class behaviorbase
    {
        public string id { get; set; }
        public string mid { get; set; }
        public string mname { get; set; }
        public string machinename { get; set; }
        public string timestamp { get; set; }
        public string platform { get; set; }
        public string version { get; set; }
    }
}
