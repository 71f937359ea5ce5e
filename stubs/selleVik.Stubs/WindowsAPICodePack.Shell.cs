// Stand-in for Microsoft.WindowsAPICodePack.Shell, which the installer uses to read an
// executable's file description before it makes the app's shortcut (ShortcutCheckPoint). No
// package of that name is served; this replacement has only the members the installer calls and
// reads the description from the file's version resource.
using System;
using System.Diagnostics;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private ShellObject(string path) => Properties = new ShellProperties(path);

        public static ShellObject FromParsingName(string parsingName) => new ShellObject(parsingName);

        public ShellProperties Properties { get; }

        public void Dispose()
        {
        }
    }

    public class ShellProperties
    {
        internal ShellProperties(string path) => System = new ShellSystemProperties(path);

        public ShellSystemProperties System { get; }
    }

    public class ShellSystemProperties
    {
        private readonly string _path;

        internal ShellSystemProperties(string path) => _path = path;

        public ShellProperty<string> FileDescription => new ShellProperty<string>(FileVersionInfo.GetVersionInfo(_path).FileDescription);
    }

    public class ShellProperty<T>
    {
        internal ShellProperty(T value) => Value = value;

        public T Value { get; }
    }
}
