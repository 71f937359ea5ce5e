/*
 * Reads installer defaults from a key=value ini file in an Application folder under the shared
 * Documents directory. ConfigFilePath rebuilds this path on each access, passing the folder
 * through CreateFolderIfNotExist. GetDefaultSetting parses the file line by line into a fresh
 * ConfigModel. It returns null when the file is absent or reading throws.
 */
using System;
using System.IO;
using static System.Environment;

namespace selleVik.Installer.Model {
    public class ConfigModel {
        public string SchoolName { get; set; }
        public string CatalogTypeName { get; set; }
        public string DeviceLocation { get; set; }

        public static string ConfigFilePath =>
            Environment.GetFolderPath(SpecialFolder.CommonDocuments)
                .PathCombine("Application")
                .CreateFolderIfNotExist().PathCombine("selleVikConfig.ini");

        public ConfigModel GetDefaultSetting() {
            var config = new ConfigModel();
            try {
                //验证ini文件是否存在
                if (File.Exists(ConfigFilePath)) {
                    var readAllLines = File.ReadLines(ConfigFilePath);
                    foreach (var readAllLine in readAllLines) {
                        // Lines without '=' are skipped. A line is split at the first '=', so
                        // "SchoolName = A=B" gives key "SchoolName" and value "A=B".
                        var index = readAllLine.IndexOf('=');
                        if (index < 0)
                            continue;
                        var key = readAllLine.Substring(0, index).Trim();
                        var value = readAllLine.Substring(index + 1).Trim();
                        switch (key) {
                            case "SchoolName":
                                config.SchoolName = value;
                                break;
                            case "CatalogTypeName":
                                config.CatalogTypeName = value;
                                break;
                            // Any key other than the two above, including blank keys, sets
                            // DeviceLocation, so the last such line in the file decides its value.
                            default:
                                config.DeviceLocation = value;
                                break;
                        }
                    }

                    return config;
                }
                else
                    return null;
            }
            catch (Exception e) {
                Log.Error("读取ini文件错误:" + e);
                return null;
            }
        }
    }
}
