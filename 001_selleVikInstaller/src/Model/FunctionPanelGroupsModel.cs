/*
 * Observable model for one app entry in the installer's app store, and also for a group of
 * entries, since FunctionPanelGroupList holds nested instances of the same type. Every property
 * setter checks the new value against the stored one and calls OnPropertyChanged only when they
 * differ, so bound views refresh only on real changes. GetLocalPanelGroups and GetPanelGroups each
 * read the same panel-group JSON document, named by Common.PanelGroupFile. The first reads a copy
 * on disk and the second reads the copy embedded in the assembly. Both unwrap it through
 * PanelGroupJsonModel, and both return null on any failure. LoadIconFromResource turns an embedded
 * image into a BitmapImage that the Icon property can hold.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace selleVik.Installer.Model
{
    /// <summary>
    /// 应用分组数据模型（UI层）
    /// </summary>
    public class FunctionPanelGroupsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through OnPropertyChanged, and only after a setter has stored a value that
        /// differs from the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string _GroupName;
        private int _GroupIndex;
        private int _GroupInnerIndex;
        private string _name;
        private string _appName;
        private string _extensions;
        private string _relativeImagePath;
        private string _relativeIconPath;
        private string _relativeExePath;
        private bool _inAppStore;
        private bool _isDefaultApp;
        private bool _isCustomApp;
        private bool _isInternalApp;
        private List<string> _cloudOnly;
        private List<string> _appRoles;
        private string _verify;
        private string _installVersion;
        private string _filePath;
        private string _iconPath;
        private string _startupArgs;
        private string _brief;
        private List<string> _descriptionImagePath;
        private string _versionDescription;
        [JsonIgnore]
        private bool _isChecked;
        /// <summary>
        /// Holds children of this same type, so one instance can be a group whose list contains app
        /// entries.
        /// </summary>
        private List<FunctionPanelGroupsModel> _functionPanelGroupList;
        /// <summary>
        /// Kept only in memory; the Icon property is marked JsonIgnore, so the bitmap is not
        /// written to or read from JSON and must be loaded separately, for example with
        /// LoadIconFromResource.
        /// </summary>
        private BitmapImage _icon;

        /// <summary>
        /// 分组名字
        /// </summary>
        public string GroupName
        {
            get
            {
                return _GroupName;
            }

            set
            {
                // Ordinal comparison is case-sensitive, so changing "Tools" to "tools" still
                // raises the event, while assigning null over null raises nothing.
                if (string.Equals(_GroupName, value, StringComparison.Ordinal)) //未修改，不触发事件
                    return;
                _GroupName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 排序索引
        /// </summary>
        public int GroupIndex
        {
            get
            {
                return _GroupIndex;
            }

            set
            {
                // Setting the same index twice raises the event once; the range of values is not
                // checked here.
                if (_GroupIndex == value)
                    return;
                _GroupIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 内部程序排序
        /// </summary>
        public int GroupInnerIndex
        {
            get
            {
                return _GroupInnerIndex;
            }

            set
            {
                if (_GroupInnerIndex == value)
                    return;
                _GroupInnerIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 应用显示名字
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // The same ordinal, case-sensitive check is used by every string property of this
                // class.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 应用名字（内部使用 Json中的export_name）
        /// </summary>
        public string AppName
        {
            get
            {
                return _appName;
            }

            set
            {
                if (string.Equals(_appName, value, StringComparison.Ordinal))
                    return;
                _appName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string Extensions
        {
            get
            {
                return _extensions;
            }

            set
            {
                if (string.Equals(_extensions, value, StringComparison.Ordinal))
                    return;
                _extensions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 图片相对路径（每个应用在打开详情界面时里面的画像路径（中间的那个2）
        /// </summary>
        public string RelativeImagePath
        {
            get
            {
                return _relativeImagePath;
            }

            set
            {
                if (string.Equals(_relativeImagePath, value, StringComparison.Ordinal))
                    return;
                _relativeImagePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 应用图标相对路径
        /// </summary>
        public string RelativeIconPath
        {
            get
            {
                return _relativeIconPath;
            }

            set
            {
                if (string.Equals(_relativeIconPath, value, StringComparison.Ordinal))
                    return;
                _relativeIconPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取应用启动路径
        /// </summary>
        public string RelativeExePath
        {
            get
            {
                return _relativeExePath;
            }

            set
            {
                if (string.Equals(_relativeExePath, value, StringComparison.Ordinal))
                    return;
                _relativeExePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 显示在应用商店中
        /// </summary>
        public bool InAppStore
        {
            get
            {
                return _inAppStore;
            }

            set
            {
                // Boolean setters follow the same rule, so a binding that writes back an unchanged
                // value causes no extra notification.
                if (_inAppStore == value)
                    return;
                _inAppStore = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 初装时安装
        /// </summary>
        public bool IsDefaultApp
        {
            get
            {
                return _isDefaultApp;
            }

            set
            {
                if (_isDefaultApp == value)
                    return;
                _isDefaultApp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 始终下载（用户勾选）
        /// </summary>
        public bool IsCustomApp
        {
            get
            {
                return _isCustomApp;
            }

            set
            {
                if (_isCustomApp == value)
                    return;
                _isCustomApp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 将应用定义为内部应用
        /// </summary>
        public bool IsInternalApp
        {
            get
            {
                return _isInternalApp;
            }

            set
            {
                if (_isInternalApp == value)
                    return;
                _isInternalApp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 在liveupdate下可见
        /// </summary>
        public List<string> CloudOnly
        {
            get
            {
                return _cloudOnly;
            }

            set
            {
                // The static object.Equals compares List<string> by reference. Assigning a new
                // list with identical contents still raises the event. Adding to or removing from
                // the existing list in place raises nothing, so views bound to it do not refresh.
                if (Equals(_cloudOnly, value)) 
                    return;
                _cloudOnly = value;
                OnPropertyChanged();
            }
        }

        ///<summary>
        /// 分配给用户角色（判断文件存放在哪个目录）
        /// </summary>
        public List<string> AppRoles
        {
            get
            {
                return _appRoles;
            }

            set
            {
                // The reference-comparison rule described for CloudOnly applies here too. To make
                // a view see changed roles, assign a new list.
                if (Equals(_appRoles, value)) 
                    return;
                _appRoles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 验证（Json中版本号）
        /// </summary>
        public string Verify 
        { 
            get
            {
                return _verify;
            }
            set
            {
                if (string.Equals(_verify, value, StringComparison.Ordinal))
                    return;
                _verify = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 安装版本
        /// </summary>
        public string InstallVersion { 
            get
            {
                return _installVersion;
            }
            set
            {
                if (string.Equals(_installVersion, value, StringComparison.Ordinal))
                    return;
                _installVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }

            set
            {
                if (string.Equals(_filePath, value, StringComparison.Ordinal))
                    return;
                _filePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 图标相对路径
        /// </summary>
        public string IconPath
        {
            get
            {
                return _iconPath;
            }

            set
            {
                if (string.Equals(_iconPath, value, StringComparison.Ordinal))
                    return;
                _iconPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 程序启动参数
        /// </summary>
        public string StartupArgs
        {
            get
            {
                return _startupArgs;
            }

            set
            {
                if (string.Equals(_startupArgs, value, StringComparison.Ordinal))
                    return;
                _startupArgs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 应用介绍
        /// </summary>
        public string Brief
        {
            get
            {
                return _brief;
            }

            set
            {
                if (string.Equals(_brief, value, StringComparison.Ordinal))
                    return;
                _brief = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 应用详情图片集
        /// </summary>
        public List<string> DescriptionImagePath
        {
            get
            {
                return _descriptionImagePath;
            }

            set
            {
                // The rule is the same as for CloudOnly: editing the list in place does not
                // notify, so assign a new list instead.
                if (Equals(_descriptionImagePath, value)) 
                    return;
                _descriptionImagePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 版本说明
        /// </summary>
        public string VersionDescription
        {
            get
            {
                return _versionDescription;
            }

            set
            {
                if (string.Equals(_versionDescription, value, StringComparison.Ordinal))
                    return;
                _versionDescription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 翻转印痕状态（用于列表添加app时的小移动）
        /// </summary>
        [JsonIgnore]
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The comparison is written the other way round from the other setters, but the
                // effect is the same: the event fires only on an actual change.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 分组列表
        /// </summary>
        public List<FunctionPanelGroupsModel> FunctionPanelGroupList
        {
            get { return _functionPanelGroupList; }
            set
            {
                // The check is by reference, so adding an entry to the existing list does not
                // notify. Replace the whole list to refresh bound views.
                if (Equals(_functionPanelGroupList, value)) 
                    return;
                _functionPanelGroupList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 图标
        /// </summary>
        [JsonIgnore]
        public BitmapImage Icon
        {
            get { return _icon; }
            set
            {
                // BitmapImage is compared by reference, so assigning a newly loaded bitmap of the
                // same image still counts as a change and raises the event.
                if (Equals(_icon, value)) 
                    return;
                _icon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 应用商店本地读取应用列表
        /// </summary>
        /// <returns></returns>
        public static List<FunctionPanelGroupsModel> GetLocalPanelGroups()
        {
            try
            {
                // The folder is built under the machine-wide common documents folder as
                // Application\PanelGroup. The file name comes from Common.PanelGroupFile, the same
                // name GetPanelGroups uses for the embedded copy.
                var pathRoot =Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Application", "PanelGroup");
                var target = Path.Combine(pathRoot, Common.PanelGroupFile);
                // A missing file yields null rather than an empty list, so callers must check for
                // null before using the result.
                if (File.Exists(target))
                {
                    var json = File.ReadAllText(target);
                    var panelGroupJson = JsonConvert.DeserializeObject<PanelGroupJsonModel>(json);
                    // ToList returns a new list object, separate from the deserialized one. If the
                    // JSON lacks the list, or the whole document deserializes to null, an
                    // exception is thrown here and the catch below turns it into null.
                    return panelGroupJson.FunctionPanelGroupList.ToList();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            
        }

        /// <summary>
        /// 获取分组
        /// </summary>
        public static List<FunctionPanelGroupsModel> GetPanelGroups()
        {
            try
            {
                // The resource name is the root namespace plus "Resources." plus the file name.
                // For example, a file name of "groups.json" is looked up as
                // "selleVik.Installer.Resources.groups.json", so the JSON must be embedded under
                // that folder with exactly that name.
                using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "selleVik.Installer.Resources."+Common.PanelGroupFile))
                {
                    // GetManifestResourceStream gives null when no resource has that name; this
                    // case falls through to return null without logging.
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var streamText = reader.ReadToEnd(); //读取stream转换为string类型的JSON文档
                            var panelGroupJson = JsonConvert.DeserializeObject<PanelGroupJsonModel>(streamText);
                            // The same null handling applies as in GetLocalPanelGroups: if the
                            // list or document is missing, the exception is caught below, logged,
                            // and null is returned.
                            return panelGroupJson.FunctionPanelGroupList.ToList();
                        }
                    }

                    return null;
                }
            }
            catch (Exception ex)
            {
                // Concatenating the exception itself logs its full text, including the stack
                // trace. LoadIconFromResource logs only the message.
                Log.Error("获取json数据错误：" + ex);
                return null;
            }
        }

        /// <summary>
        /// 加载图标
        /// </summary>
        /// <param name="iconPath"></param>
        /// <returns></returns>
        public static BitmapImage LoadIconFromResource(string iconPath)
        {
            try
            {
                // iconPath is in dotted resource form relative to the root namespace, not a file
                // path. For example, "Resources.app.png" becomes
                // "selleVik.Installer.Resources.app.png".
                string resourcePath = $"selleVik.Installer.{iconPath}";
                // The using block disposes the resource stream as soon as the method returns,
                // including right after the bitmap is built.
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(resourcePath))
                {
                    if (stream != null)
                    {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad makes EndInit read and decode the whole stream at once. That is
                        // why disposing the stream at the end of the using block is harmless; with
                        // delayed loading the image would later try to read a closed stream.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                        return bitmap;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the stack trace is lost. Callers get null, just
                // as they do when the resource is not found.
                Log.Error("LoadIconFromResource 读取图片错误: " + ex.Message);
            }

            // Null is returned in two cases: when the resource name does not exist and when
            // decoding fails.
            return null;
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling member. For example, a call from the
        /// GroupName setter passes "GroupName", so setters never pass a name themselves.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call means that with no subscribers nothing happens and no
            // exception is thrown.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
