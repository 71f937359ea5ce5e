/*
 * Holds one school record: its identifier, owning area, full and short names, address and school
 * type.
 */
namespace selleVik.Installer.Model {
    public class SchoolModel {
        public string Id { get; set; }
        public string AreaId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Address { get; set; }
        public SchoolType SchoolType { get; set; }        
    }
}
