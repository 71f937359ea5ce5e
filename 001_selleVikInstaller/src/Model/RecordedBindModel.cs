/*
 * Observable model of one device's binding record, holding its ids, name, alias, floor, building
 * and free-text description. Each JsonProperty attribute maps a property to a JSON key, some of
 * them snake_case such as floor_nr and building_id. Setters compare ordinally and raise
 * PropertyChanged only when the value actually changes.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace selleVik.Installer.Model
{
    /// <summary>
    /// 信息记录绑定备份
    /// </summary>
    public class RecordedBindModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged after a setter stores a changed value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string _deviceId;
        private string _recordDeviceId;
        private string _name;
        private string _alias;
        /// <summary>
        /// The floor is kept as a string, so values from JSON are stored as given, with no numeric
        /// parsing or range check.
        /// </summary>
        private string _floor;
        private string _buildingId;
        private string _description;

        /// <summary>
        /// 设备ID：用于标识设备。
        /// </summary>
        [JsonProperty(@"deviceId")]
        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                // The comparison is case-sensitive ordinal, so "AB" over "ab" notifies, while null
                // over null does not.
                if (string.Equals(_deviceId, value, StringComparison.Ordinal))
                    return;
                _deviceId = value;
                OnPropertyChanged();
            }
        }

        //记录设备id，用于标识是第几次填写的信息
        [JsonProperty(@"recordDeviceId")]
        public string RecordDeviceId
        {
            get { return _recordDeviceId; }
            set
            {
                // This follows the same change check as DeviceId; the two ids are separate values
                // and neither setter changes the other.
                if (string.Equals(_recordDeviceId, value, StringComparison.Ordinal))
                    return;
                _recordDeviceId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 设备名称：用于设备的名称。
        /// </summary>
        [JsonProperty(@"name")]
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 设备别称：用于设备的别称。
        /// </summary>
        [JsonProperty(@"alias")]
        public string Alias
        {
            get { return _alias; }
            set
            {
                if (string.Equals(_alias, value, StringComparison.Ordinal))
                    return;
                _alias = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 楼层：用于标识设备所在的楼层。
        /// </summary>
        [JsonProperty(@"floor_nr")]
        public string Floor
        {
            get { return _floor; }
            set
            {
                // A change that differs only in letter case still counts as a change and notifies.
                if (string.Equals(_floor, value, StringComparison.Ordinal))
                    return;
                _floor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 楼栋ID：用于标识设备所在的楼栋。
        /// </summary>
        [JsonProperty(@"building_id")]
        public string BuildingId
        {
            get { return _buildingId; }
            set
            {
                if (string.Equals(_buildingId, value, StringComparison.Ordinal))
                    return;
                _buildingId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 描述，除基本信息之外，其他补充，用作工程师提供给用户其他描述
        /// </summary>
        [JsonProperty(@"description")]
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The calling property's name is supplied automatically, for example "BuildingId" from
        /// that setter. Without subscribers the call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
