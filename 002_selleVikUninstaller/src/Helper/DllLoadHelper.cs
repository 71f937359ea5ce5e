/*
 * Finds a "Library" folder by walking up from the program's location and loads assemblies from it,
 * either by path or from raw bytes. It can also load assemblies from the entry assembly's embedded
 * resources, and offers AppDomain resolve and load handlers. SearchLibrary must run before
 * LoadFromFileName or LoadFromBytes, since both combine paths with Library, which stays null until
 * FindLibrary finds a folder. LoadLog records when each name was first loaded, but only through
 * LoadFromFileName; GetLoadLogString formats it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace selleVik.Uninstaller.Helper
{
    public class DllLoadHelper
    {
        public static bool IsLoadFromBytes { get; set; } = false;
        static DirectoryInfo Library { get; set; }
        /// <summary>
        /// Keyed by the file name given to LoadFromFileName; only the first load time of each name
        /// is kept.
        /// </summary>
        static Dictionary<string, DateTime> LoadLog { get; set; } = new Dictionary<string, DateTime>();

        public static string GetLoadLogString()
        {
            // Output is the header line followed by one line per entry, such as "a.dll loaded at "
            // and the recorded local time.
            StringBuilder sb = new StringBuilder("LoadLog:\r\n");
            foreach (var key in LoadLog.Keys)
            {
                sb.AppendLine(string.Format("{0} loaded at {1}", key, LoadLog[key]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Serves a missing assembly from embedded resources named
        /// "selleVik.Installer.Libs.&lt;name&gt;.dll". Returns null when no such resource exists or
        /// loading fails, letting other resolvers try.
        /// </summary>
        internal static Assembly Got_CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                var dllname = "selleVik.Installer.Libs." + new System.Reflection.AssemblyName(args.Name).Name + ".dll";
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dllname))
                {
                    if (stream != null)
                    {
                        var assemblyData = new Byte[stream.Length];
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        // Loaded from an in-memory buffer, so the resulting assembly has an empty
                        // Location.
                        return Assembly.Load(assemblyData);
                    }
                }
            }
            catch
            {
            }
            // Reached when the resource is absent or when any step above throws, including parsing
            // a malformed name.
            return null;
        }

        internal static void Got_CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Writes the display name, then the indented Location; for assemblies loaded from
            // bytes that second line holds only the indent.
            Console.WriteLine(string.Format("AssemblyLoad : {0}", args.LoadedAssembly));
            Console.WriteLine("  " + args.LoadedAssembly.Location);
        }

        internal static Assembly LoadFromFileName(string dllname)
        {
            // Library must already be set by SearchLibrary; dllname is a path relative to that
            // folder.
            string dll = System.IO.Path.Combine(Library.FullName, dllname);
            if (File.Exists(dll))
            {
                // The guard keeps the first timestamp; Dictionary.Add would throw on a repeated
                // name.
                if (!LoadLog.ContainsKey(dllname))
                {
                    LoadLog.Add(dllname, DateTime.Now);
                }
                return Assembly.LoadFile(dll);
            }
            else
            {
                // A null result lets the caller try another source.
                return null;
            }
        }

        internal static Assembly LoadFromBytes(string dllname)
        {
            string dll = System.IO.Path.Combine(Library.FullName, dllname);
            if (File.Exists(dll))
            {
                // The file is read fully into memory before loading; unlike LoadFromFileName, this
                // path adds nothing to LoadLog.
                byte[] bytes = File.ReadAllBytes(dll);
                return Assembly.Load(bytes);
            }
            else
            {
                return null;
            }
        }

        internal static Assembly LoadFromMainAssembly(string dllname)
        {
            Assembly main = Assembly.GetEntryAssembly();
            // With no entry assembly, no resources are searched and null is returned.
            if (main != null)
            {
                foreach (var item in main.GetManifestResourceNames())
                {
                    // The first resource name, in the order returned, whose suffix equals dllname
                    // is loaded; matching is by plain ordinal suffix.
                    if (item.EndsWith(dllname))
                    {
                        using (Stream stream = main.GetManifestResourceStream(item))
                        {
                            byte[] bytes = new byte[stream.Length];
                            stream.Read(bytes, 0, bytes.Length);
                            return Assembly.Load(bytes);
                        }
                    }
                }
            }
            return null;
        }

        internal static void SearchLibrary()
        {
            // The search runs once per process; IsSearched becomes true even when no folder was
            // found, leaving Library null.
            if (!IsSearched)
            {
                FindLibrary();
                IsSearched = true;
            }
        }

        static bool IsSearched { get; set; } = false;

        private static void FindLibrary()
        {
            // Starts one level above the entry assembly's folder, or above the app base directory
            // if there is no entry assembly. Example: C:\App\bin\x.exe starts at C:\App, tests
            // C:\App\Library, then C:\Library.
            var root = Assembly.GetEntryAssembly() == null ? new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent : new FileInfo(Assembly.GetEntryAssembly().Location).Directory.Parent;

            while (root != null)
            {
                if (Directory.Exists(System.IO.Path.Combine(root.FullName, "Library")))
                {
                    Library = new DirectoryInfo(System.IO.Path.Combine(root.FullName, "Library"));
                    break;
                }
                else
                {
                    // DirectoryInfo.Parent of a drive root is null, which ends the loop.
                    root = root.Parent;
                }
            }
        }
    }
}
