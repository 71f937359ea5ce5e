// Stand-in for IWshRuntimeLibrary, the COM interop assembly of the Windows Script Host Object
// Model that the installer uses to create shortcuts (ShortcutCheckPoint). No package serves it;
// this replacement has only the members the installer calls and does the real work through the
// late-bound WScript.Shell COM object, as ShortcutCheckPoint.GetShortcutTargetFile already does.
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink) => new WshShortcut(PathLink);
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _pathLink;

        public WshShortcut(string pathLink) => _pathLink = pathLink;

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            Type shellType = Type.GetTypeFromProgID("WScript.Shell", true);
            object shell = Activator.CreateInstance(shellType);
            object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { _pathLink });
            Type linkType = link.GetType();
            void Set(string name, object value)
            {
                if (value != null) linkType.InvokeMember(name, BindingFlags.SetProperty, null, link, new[] { value });
            }
            Set(nameof(TargetPath), TargetPath);
            Set(nameof(WorkingDirectory), WorkingDirectory);
            Set(nameof(WindowStyle), WindowStyle);
            Set(nameof(Description), Description);
            Set(nameof(IconLocation), IconLocation);
            linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
        }
    }
}
