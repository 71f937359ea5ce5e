using System;
using System.IO;

namespace selleVik.Tests
{
    internal static class TempFolder
    {
        public static string New()
        {
            var folder = Path.Combine(Path.GetTempPath(), "selleVik.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the action with a new temp folder as the current folder: under Mono the common
        /// documents folder is "", so paths built on it are relative.
        /// </summary>
        public static void RunInNew(Action action)
        {
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = New();
            try
            {
                action();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
