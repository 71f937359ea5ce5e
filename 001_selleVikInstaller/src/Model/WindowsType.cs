/*
 * Ten window identifiers numbered 0 to 9 in declaration order; inserting a member shifts every
 * later value.
 */
namespace selleVik.Installer.Model
{
    public enum WindowsType
    {
        Welcome,
        License,
        
        Directory,
        
        SelectApps,
        SetupApps,
        
        EnvironmentDetection,
        
        SetRole,
        SetSchool,
        
        SetBaseInfo,
        
        Complete
    }
}
