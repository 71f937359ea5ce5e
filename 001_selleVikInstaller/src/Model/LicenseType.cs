namespace selleVik.Installer.Model
{
    /// <summary>
    /// 接受 is 0, so default(LicenseType) and any unassigned field read as 接受.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// 接受
        /// </summary>
        接受,
        /// <summary>
        /// 不接受
        /// </summary>
        不接受,
    }
}
