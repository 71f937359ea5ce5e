using Newtonsoft.Json;
using System.Collections.Generic;
using PropertyChanged;
using System.IO;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;

namespace selleVik.Installer.Model
{
    /// <summary>
    /// One app entry of the panel group JSON. PropertyChanged.Fody weaves change notification into
    /// the setters at build time, so nothing here raises the event directly.
    /// </summary>
    public class FunctionPanelGroupsModel:INotifyPropertyChanged
    {
        //2.0 json模型
        /// <summary>
        /// 功能面板组名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 功能面板组列顺序（序号从0开始）
        /// </summary>
        public int GroupIndex { get; set; }
        /// <summary>
        /// 功能面板内部顺序（序号从0开始）
        /// </summary>
        public int GroupInnerIndex { get; set; }


        /// <summary>
        /// 功能名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 应用文件夹名称
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// 文件扩展名 格式为 "*.doc|*.docx;*.ppt|*.pptx;*.txt"
        /// </summary>
        public string Extensions { get; set; }

        /// <summary>
        /// 功能面板图片路径
        /// </summary>
        public string RelativeImagePath { get;  set; }

        /// <summary>
        /// 功能应用图标路径
        /// </summary>
        public string RelativeIconPath { get;  set; }

        /// <summary>
        /// 功能方法路径
        /// </summary>
        public string RelativeExePath { get;  set; }
        
        /// <summary>
        /// 是否在应用商店中
        /// </summary>
        public bool InAppStore { get;  set; }

        /// <summary>
        /// 是否是默认应用
        /// </summary>
        public bool IsDefaultApp { get;  set; }

        /// <summary>
        /// 是否是自定义应用
        /// </summary>
        public bool IsCustomApp { get;  set; }

        /// <summary>
        /// 是否是内部应用
        /// </summary>
        public bool IsInternalApp { get; set; }

        /// <summary>
        /// 节点数组
        /// </summary>
        public List<string> CloudOnly { get; set; }

        /// <summary>
        /// 角色
        /// </summary>
        public List<string> AppRoles { get; set; }

        /// <summary>
        /// 应用校验码
        /// </summary>
        public string Verify { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string InstallVersion { get;  set; }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 自定义应用图标路径
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// 启动参数
        /// </summary>
        public string StartupArgs { get; set; }


        /// <summary>
        /// 功能面板简要说明
        /// </summary>
        public string Brief { get; set; }

        /// <summary>
        /// 功能面板图片说明
        /// </summary>
        public List<string> DescriptionImagePath { get; set; }

        /// <summary>
        /// 版本描述
        /// </summary>
        public string VersionDescription { get; set; }//2.0 json模型

        /// <summary>
        /// Selection state only. It is never read from or written to the JSON file.
        /// </summary>
        [JsonIgnore]
        public bool IsChecked { get; set; }


        /// <summary>
        /// 功能面板组列表
        /// </summary>
        public List<FunctionPanelGroupsModel> FunctionPanelGroupList { get; set; }


        /// <summary>
        /// 图片Icon 
        /// </summary>
        public BitmapImage Icon { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the locally saved copy at
        /// &lt;CommonDocuments&gt;\Application\PanelGroup\&lt;Common.PanelGroupFile&gt;. Returns
        /// null both when the file is missing and on any failure. Failures are not logged, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        public static List<FunctionPanelGroupsModel> GetLocalPanelGroups()
        {
            try
            {
                string localPanelGrouPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),"Application","PanelGroup"), Common.PanelGroupFile);
                if (File.Exists(localPanelGrouPath))
                {
                    PanelGroupJsonModel panelGroupJsonModel = JsonConvert.DeserializeObject<PanelGroupJsonModel>(File.ReadAllText(localPanelGrouPath));
                    // An empty file or a "null" document deserializes to null, and a missing list
                    // makes ToList throw. Both land in the catch and return null. ToList hands
                    // back a new list rather than the model's own.
                    return panelGroupJsonModel.FunctionPanelGroupList.ToList();
                }

                return null;
            }
            catch
            {

                return null;
            }
        }

        /// <summary>
        /// Reads the copy embedded in the assembly. Returns null when the resource is absent or
        /// cannot be parsed, and only the parse failure is logged.
        /// </summary>
        public static List<FunctionPanelGroupsModel> GetPanelGroups()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // resource path
                string resourceName = "selleVik.Installer.Resources."+Common.PanelGroupFile;
                // A manifest resource name is the root namespace plus the folder path joined with
                // dots. The file must therefore be embedded under Resources with exactly the name
                // in Common.PanelGroupFile.
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        // StreamReader defaults to UTF-8 and honours a byte-order mark.
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            PanelGroupJsonModel panelGroupJsonModel = JsonConvert.DeserializeObject<PanelGroupJsonModel>(sr.ReadToEnd());
                            return panelGroupJsonModel.FunctionPanelGroupList.ToList();
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("获取json数据错误：" + ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// iconPath is a resource path below the root namespace with dots as separators. For
        /// example, "Resources.Icons.a.png" becomes "selleVik.Installer.Resources.Icons.a.png".
        /// Returns null when the resource is missing or cannot be decoded.
        /// </summary>
        public static BitmapImage LoadIconFromResource(string iconPath)
        {
            try
            {
                string resourceName ="selleVik.Installer."+ iconPath;

                var assembly = Assembly.GetExecutingAssembly();

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        BitmapImage iconImageSource = new BitmapImage();
                        iconImageSource.BeginInit();
                        // OnLoad decodes the whole image during EndInit, so the stream can be
                        // disposed when the using block ends. With the default option the bitmap
                        // may read from the closed stream later. It must be set between BeginInit
                        // and EndInit.
                        iconImageSource.CacheOption = BitmapCacheOption.OnLoad;
                        iconImageSource.StreamSource = stream;
                        iconImageSource.EndInit();
                        // The bitmap is not frozen, so only the thread that created it can use it.
                        return iconImageSource;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("LoadIconFromResource 读取图片错误: " + ex.Message);
            }

            return null;
        }
    }
}
