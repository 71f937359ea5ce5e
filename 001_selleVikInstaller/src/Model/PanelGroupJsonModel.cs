/*
 * Maps a JSON document pairing a cloud identifier with its list of function panel groups.
 */
using System.Collections.Generic;

namespace selleVik.Installer.Model {
    #region Json数据的映射类
    public class PanelGroupJsonModel {
        public string CloudId { get; set; }
        public List<FunctionPanelGroupsModel> FunctionPanelGroupList { get; set; }
    }
    #endregion
}
