/*
 * Public or personal computer, numbered 0 and 1 by position.
 */
namespace selleVik.Uninstaller.Model
{
    public enum ComputerType
    {
        公共电脑,
        个人电脑
    }
}
