/*
 * Loads a tree of areas from a JSON file embedded in the assembly, where each AreaModel node can
 * carry a nested AreaList of children. GetAreaList reads the whole resource, deserializes one root
 * node and returns a new list built from that root's AreaList. If no resource matches, or anything
 * fails, the caller gets null instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace selleVik.Installer.Model {

    #region Json数据的映射类
    public class AreaModel {
        public string Id { get;  set; }
        public string Name { get;  set; }
        public string PName { get;  set; }
        public List<AreaModel> AreaList { get;  set; }

        public AreaModel() {
        }

        public AreaModel(string id, string name, string pName) {
            Id = id;
            Name = name;
            PName = pName;
        }

        //获取json
        public static List<AreaModel> GetAreaList() {
            try {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // The stream is null when no embedded resource has this exact name.
                using (Stream stream = assembly.GetManifestResourceStream("selleVik.Installer.Resources." + Common.AreaFile)) {
                    if (stream != null) {
                        using (StreamReader sr = new StreamReader(stream)) {
                            string json = sr.ReadToEnd();
                            // If the root has no AreaList, ToList throws, and the catch below logs
                            // it and returns null.
                            return JsonConvert.DeserializeObject<AreaModel>(json).AreaList.ToList();
                        }
                    }                   
                    return null;
                }
            }
            catch (Exception e) {
                Log.Error("获取json数据错误：" + e.ToString());
                return null;
            }
        }
    }
    #endregion
}
