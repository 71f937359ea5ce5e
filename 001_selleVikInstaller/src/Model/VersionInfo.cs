namespace selleVik.Installer.Model
{
    /// <summary>
    /// The data of update/Manage/GetLatestVersion: the package to install.
    /// </summary>
    public class VersionInfo
    {
        public string Version { get; set; }

        public string PackageUrl { get; set; }

        public string MD5 { get; set; }
    }
}
