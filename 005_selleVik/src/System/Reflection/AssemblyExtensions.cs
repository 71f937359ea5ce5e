/*
 * Finds an embedded manifest resource whose name contains the given text and returns it as bytes
 * or as an open stream. The first match is taken in the order the assembly lists its resources,
 * and no match gives null.
 */
using System.IO;
using System.Linq;

namespace System.Reflection
{
    public static class AssemblyExtensions
    {
        public static byte[] GetResourceByName(this Assembly assembly, string resourcePath)
        {
            var resName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.Contains(resourcePath));
            if (string.IsNullOrEmpty(resName)) return null;

            using (var stream = assembly.GetManifestResourceStream(resName))
            {
                if (stream is null) return null;
                int offset = 0;
                byte[] data = new byte[stream.Length];
                do
                {
                    // Read may return fewer bytes than asked for, so each count is added to offset
                    // until the array fills.
                    offset += stream.Read(data, offset, data.Length - offset);
                }
                while (offset < stream.Length && stream.Position < stream.Length - 1);
                return data;
            }
        }
        public static Stream GetResourceStreamByName(this Assembly assembly, string resourcePath)
        {
            var resName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.Contains(resourcePath));
            if (string.IsNullOrEmpty(resName)) return null;
            // The caller owns the returned stream and must dispose it.
            return assembly.GetManifestResourceStream(resName);
        }
    }
}
