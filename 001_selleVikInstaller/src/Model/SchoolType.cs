/*
 * Seven school kinds; the first member has value 0, so it is the enum default.
 */
namespace selleVik.Installer.Model
{
    public enum SchoolType
    {
        不限,
        幼儿园,
        小学,
        中学,
        职业中学,
        培训机构,
        大学,
    }
}
