/*
 * Carries a device's school, location and device-identity record, serialized with Json.NET, where
 * the five PascalCase properties map to lowercase JSON names. It defines value equality over its
 * own fields plus the inherited mid, mname, machinename and version. It pairs that equality with a
 * hash and with == and != operators, so equal records also share a hash.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace selleVik.Installer.Model
{
    /// <summary>
    /// 自有信息项类
    /// </summary>
    [Serializable]
    public class OwnInfo : behaviorbase
    {
        public string officialschoolname { get; set; }
        public string shortschoolname { get; set; }
        public string catalogtype { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string area { get; set; }
        public string address { get; set; }
        public string building { get; set; }
        public string place { get; set; }
        public string room { get; set; }
        /// <summary>
        /// Nullable, so an unset value (null) is not equal to false in Equals.
        /// </summary>
        public bool? ispersonal { get; set; }
        /// <summary>
        /// Only these five properties carry explicit JSON names; the other members serialize under
        /// their own member names.
        /// </summary>
        [JsonProperty("deviceid")]
        public string DeviceId { get; set; }
        [JsonProperty("deviceraw")]
        public string DeviceRaw { get; set; }
        [JsonProperty("channel")]
        public string Channel { get; set; }
        [JsonProperty("devicerole")]
        public string DeviceRole { get; set; }
        [JsonProperty("appversion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// Compares field by field with string ==, which is ordinal and treats two nulls as equal.
        /// The inherited id, timestamp and platform are not compared, so records differing only
        /// there are equal. A null or non-OwnInfo argument yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OwnInfo oi)
            {
                return this.officialschoolname == oi.officialschoolname &&
                    this.shortschoolname == oi.shortschoolname &&
                    this.catalogtype == oi.catalogtype &&
                    this.province == oi.province &&
                    this.city == oi.city &&
                    this.area == oi.area &&
                    this.address == oi.address &&
                    this.building == oi.building &&
                    this.place == oi.place &&
                    this.room == oi.room &&
                    this.ispersonal == oi.ispersonal &&
                    this.mid == oi.mid &&
                    this.mname == oi.mname &&
                    this.machinename == oi.machinename &&
                    this.version == oi.version &&
                    this.DeviceId == oi.DeviceId &&
                    this.DeviceRaw == oi.DeviceRaw &&
                    this.Channel == oi.Channel &&
                    this.DeviceRole == oi.DeviceRole &&
                    this.AppVersion == oi.AppVersion;
            }
            return false;
        }

        /// <summary>
        /// The hash uses only fields that Equals compares, so equal objects share a hash; it leaves
        /// out mname, machinename and the device fields.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplies and adds per field, so the order of fields changes the result. A null
            // string or null ispersonal contributes 0 through the default comparer.
            int hashCode = -1725800828;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.mid);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.place);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.version);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.officialschoolname);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.shortschoolname);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.catalogtype);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.province);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.city);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.area);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.address);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.building);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.room);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(this.ispersonal);
            return hashCode;
        }

        /// <summary>
        /// Uses the static object.Equals instead of == on the operands, because == here would call
        /// this operator again and recurse. Two nulls are equal, a null and a non-null are not, and
        /// otherwise the virtual Equals decides.
        /// </summary>
        public static bool operator ==(OwnInfo left, OwnInfo right)
        {
            return object.Equals(left, null) ? object.Equals(right, null) : left.Equals(right);
        }

        public static bool operator !=(OwnInfo left, OwnInfo right)
        {
            return !(left == right);
        }
    }
}
