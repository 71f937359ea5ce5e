/*
 * Four device roles, numbered implicitly from 0 in declaration order.
 */
namespace selleVik.Installer.Model;

public enum RoleType
{
    个人电脑,

    教室大屏,

    教室侧屏,

    本地电脑,
}
