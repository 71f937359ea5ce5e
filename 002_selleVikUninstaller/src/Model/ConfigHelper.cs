/*
 * Works out the configuration folder inside the installed program folder, which is read from
 * Common.InstalledPath when the class is first used; it returns null while that folder is blank.
 */
using System;
using System.IO;

namespace selleVik.Uninstaller.Model
{
    public class ConfigHelper
    {
        public static string? SelleVikFolder { get; set; }

        public static string? RootFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SelleVikFolder)) return null;
                var configFolderT = SelleVikFolder.PathCombine("Config_t");
                var configFolder = SelleVikFolder.PathCombine("Config");
                // For a folder C:\App, the Config_t path is returned only when C:\App\bin\t exists
                // as a file; a directory named t does not count.
                return File.Exists(Path.Combine(SelleVikFolder, "bin", "t")) ? configFolderT : configFolder;
            }
        }

        static ConfigHelper()
        {
            SelleVikFolder = Common.InstalledPath;
        }
    }
}
