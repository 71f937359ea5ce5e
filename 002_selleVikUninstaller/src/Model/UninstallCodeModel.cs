/*
 * Carries a school id, an uninstall type, an encrypted password and prompt text, mapped to the
 * JSON names schoolId, controlType, encryptPassword and infoText; the class attribute asks the
 * PropertyChanged weaver to add change notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace selleVik.Uninstaller.Model
{
    [PropertyChanged.AddINotifyPropertyChangedInterfaceAttribute]
    public class UninstallCodeModel
    {
        [Newtonsoft.Json.JsonProperty("schoolId")]
        public string SchoolId { get; set; }
        [Newtonsoft.Json.JsonProperty("controlType")]
        public string UninstallType { get; set; }
        [Newtonsoft.Json.JsonProperty("encryptPassword")]
        public string EncryptPassword { get; set; }
        [Newtonsoft.Json.JsonProperty("infoText")]
        public string InfoText { get; set; }
    }
}
