/*
 * Kinds of school as numeric codes, grouped by tens: 1x preschool, 2x primary, 3x secondary, 4x
 * higher, 5x special, 9x other. The explicit values fix what each member gives when cast to an
 * integer.
 */
namespace selleVik.Uninstaller.Model
{
    public enum CatalogType
    {
        /// <summary>
        /// 幼儿园
        /// </summary>
        幼儿园 = 11,
        /// <summary>
        /// 小学
        /// </summary>
        小学 = 21,
        
        成人小学 = 22,
        
        普通初中 = 31,
        职业初中 = 32,
        
        成人初中 = 33,
        
        普通高中 = 34,
        成人高中 = 35,
        
        中等职业学校 = 36,
        
        工读学校 = 37,

        普通高等学校 = 41,
        
        成人高等学校 = 42,
        
        特殊教育学校 = 51,
        
        培养研究生的科研机构 = 91,
        
        民办的其他高等教育机构 = 92,

        中等职业培训机构 = 93
    }
}
