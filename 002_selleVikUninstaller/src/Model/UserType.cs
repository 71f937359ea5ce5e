/*
 * School, business or individual user, numbered 0 to 2 by position.
 */
namespace selleVik.Uninstaller.Model
{
    public enum UserType
    {
        学校用户,
        企业用户,
        个人用户
    }
}
