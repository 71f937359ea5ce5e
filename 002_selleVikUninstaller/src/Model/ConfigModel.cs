/*
 * Reads a key=value ini file from a fixed path under the common documents folder into a new
 * ConfigModel that holds three strings. GetDefaultSetting returns null when the file is missing or
 * reading throws, so callers must check for null.
 */
using System;
using System.IO;

namespace selleVik.Uninstaller.Model
{
    public class ConfigModel 
    {
        public static string ConfigFilePath
        {
            get
            {
                // The path is rebuilt on every read, and each read also passes the Application
                // folder through CreateFolderIfNotExist before the file name is appended.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments).PathCombine("Application").CreateFolderIfNotExist()
                    .PathCombine("selleVikConfig.ini");
            }
        }
        public string SchoolName { get; set; } = null!;

        public string CatalogTypeName { get; set; } = null!;

        public string DeviceLocation { get; set; } = null!;

        public ConfigModel GetDefaultSetting()
        {
            // The result is always a new object, and the current instance is left untouched; keys
            // absent from the file leave their property null.
            var userConfig = new ConfigModel();
            try
            {
                if (File.Exists(ConfigFilePath))
                {
                    foreach (var line in File.ReadLines(ConfigFilePath))
                    {
                        // Only the first '=' splits the line, so the value may contain more:
                        // "a=b=c" gives key "a" and value "b=c".
                        var eqIndex = line.IndexOf('=');
                        if (eqIndex >= 0)
                        {
                            var key = line.Substring(0, eqIndex).Trim();
                            var value = line.Substring(eqIndex + 1).Trim();
                            if (key == "SchoolName")
                            {
                                userConfig.SchoolName = value;
                            }
                            else if (key == "CatalogTypeName")
                            {
                                userConfig.CatalogTypeName = value;
                            }
                            else
                            {
                                // Any other key, including a blank one from a line such as " = x",
                                // is written to DeviceLocation, and the last such line wins.
                                userConfig.DeviceLocation = value;
                            }

                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("读取ini文件错误:"+ex.ToString());
                return null;
            }
            return userConfig;
        }
    }
}
