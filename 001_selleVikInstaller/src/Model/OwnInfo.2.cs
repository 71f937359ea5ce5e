using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace selleVik.Installer.Model
{
    /// <summary>
    /// Identity of the installing institution and device. Base-class members such as mid, mname,
    /// machinename and version also take part in equality.
    /// </summary>
    [Serializable]
    public class OwnInfo : behaviorbase
    {

        /// <summary>
        /// 单位全称
        /// </summary>
        public string officialschoolname { get; set; }


        /// <summary>
        /// 单位简称
        /// </summary>
        public string shortschoolname { get; set; }


        /// <summary>
        /// 单位类型
        /// </summary>
        public string catalogtype { get; set; }


        /// <summary>
        /// 所属省份
        /// </summary>
        public string province { get; set; }


        /// <summary>
        /// 所属市
        /// </summary>
        public string city { get; set; }


        /// <summary>
        /// 所属区、县
        /// </summary>
        public string area { get; set; }
        public string address { get; set; }
        public string building { get; set; }
        public string place { get; set; }
        public string room { get; set; }
        /// <summary>
        /// Has three states: null stays distinct from false, including in equality.
        /// </summary>
        public bool? ispersonal { get; set; }
        /// <summary>
        /// Newtonsoft writes these under the given lowercase keys. Properties without the attribute
        /// use their own names as keys.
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
        /// Value equality across all listed fields. Null or an object of another type gives false.
        /// Strings compare by content, so "" and null differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OwnInfo info &&
                officialschoolname == info.officialschoolname &&
                shortschoolname == info.shortschoolname &&
                catalogtype == info.catalogtype &&
                province == info.province &&
                city == info.city &&
                area == info.area &&
                address == info.address &&
                building == info.building &&
                place == info.place &&
                room == info.room &&
                ispersonal == info.ispersonal &&
                mid == info.mid &&
                mname == info.mname &&
                machinename == info.machinename &&
                version == info.version &&
                DeviceId == info.DeviceId &&
                DeviceRaw == info.DeviceRaw &&
                Channel == info.Channel &&
                DeviceRole == info.DeviceRole &&
                AppVersion == info.AppVersion)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            int hashCode = -1725800828;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(mid);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(platform);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(version);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(officialschoolname);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(shortschoolname);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(catalogtype);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(province);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(city);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(area);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(address);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(building);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(room);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(ispersonal);
            return hashCode;
        }
        /// <summary>
        /// The static object.Equals checks for null without calling this operator again. Writing
        /// left == null here would recurse until the stack overflows.
        /// </summary>
        public static bool operator ==(OwnInfo left,OwnInfo right)
        {
            if (Equals(left,null))
            {
                return Equals(right, null) ? true : false;
            }
            // Past the first check left is non-null, so a null right gives false.
            if (Equals(right,null))
            {
                return Equals(left, null) ? true : false;
            }
            return left.Equals(right);
        }


        /// <summary>
        /// Defined through == so both operators agree, including on null operands.
        /// </summary>
        public static bool operator !=(OwnInfo left,OwnInfo right)
        {
            return !(left == right);
        }
    }
}
