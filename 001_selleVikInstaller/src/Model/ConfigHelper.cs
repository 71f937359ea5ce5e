using System;
using System.IO;
using System.Reflection;

namespace selleVik.Installer.Model
{
    /// <summary>
    /// 配置项帮助类
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// starET程序集文件夹
        /// </summary>
        public static string SelleVikFolder { get; set; }
        public static bool UseTestEnvironment
        {
            get;
            set;
        }

        /// <summary>
        /// Config 目录完整路径
        /// </summary>
        public static string RootFolder
        {
            get
            {
                // Returns null when SelleVikFolder is null. Otherwise the getter creates the
                // folder on every read, and the test flag picks Config_t or Config.
                return SelleVikFolder?.PathCombine(UseTestEnvironment ? "Config_t" : "Config").CreateFolderIfNotExist();
            }
        }
        static ConfigHelper()
        {
            // Reads Common.InstallerPath once, when the class is first used. If that happens
            // before the select-apps window has loaded, the value stays unset unless it is
            // assigned later.
            SelleVikFolder = Common.InstallerPath;
        }

        private static string FindRootFolder()
        {
            // Starts one level above the folder of the entry assembly, or of the base directory
            // when there is no entry assembly. It walks up the tree to the first folder that holds
            // a Library subfolder, and returns null if none is found.
            var dir = Assembly.GetEntryAssembly() == null
                ? new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent
                : new FileInfo(Assembly.GetEntryAssembly().Location).Directory.Parent;
            while (dir != null)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, @"Library")))
                {
                    return dir.FullName;
                }
                dir = dir.Parent;
            }
            return null;
        }
    }
}
