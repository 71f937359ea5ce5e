namespace selleVik.Installer
{
    /// <summary>
    /// One Windows service and its executable.
    /// </summary>
    public class WinService
    {
        /// <summary>
        /// 服务名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 文件全名称
        /// </summary>
        public string FileFullName { get; set; }
    }
}
