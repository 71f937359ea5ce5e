/*
 * Length-prefixed binary framing over a Stream. Integers are big-endian through BigBitConverter.
 * Strings are UTF-8 with a 1-byte or 2-byte length prefix, and byte arrays carry a 4-byte prefix.
 * Each reader mirrors its writer, and a zero length reads back as null, so null and empty values
 * both round-trip as null. A small wrapper also exposes a window handle as an IWin32Window.
 */
using selleVik.Installer.Models;
using System;
using System.IO;
using System.Text;

namespace selleVik.Installer.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] Read(this Stream stream, uint length)
        {
            var buffer = new byte[length];
            var index = 0;
            // Stream.Read may return fewer bytes than asked, so the loop keeps reading until the
            // buffer is full. A zero return before that means the stream ended early, and an
            // exception is thrown.
            while (index < length)
            {
                var count = stream.Read(buffer, index, (int)(length - index));
                if (count <= 0)
                    throw new Exception("读取长度为0");
                index += count;
            }
            return buffer;
        }

        public static uint ReadUInt32(this Stream stream)
        {
            return BigBitConverter.ToUInt32(stream.Read(4), 0);
        }

        public static ushort ReadUInt16(this Stream stream)
        {
            return BigBitConverter.ToUInt16(stream.Read(2), 0);
        }

        public static string ReadString1(this Stream stream)
        {
            var length = stream.ReadByte();
            // ReadByte returns -1 at end of stream, and that case also yields null.
            return length <= 0 ? null : stream.Read((uint)length).ToUTF8String();
        }

        public static string ReadString2(this Stream stream)
        {
            var length = stream.ReadUInt16();
            return length <= 0 ? null : stream.Read(length).ToUTF8String();
        }

        public static byte[] ReadBytes4(this Stream stream)
        {
            var length = stream.ReadUInt32();
            return length <= 0 ? null : stream.Read(length);
        }

        public static void WriteUInt16(this Stream stream, ushort s)
        {
            stream.Write(BigBitConverter.GetBytes(s), 0, 2);
        }

        public static void WriteUInt32(this Stream stream, uint i)
        {
            stream.Write(BigBitConverter.GetBytes(i), 0, 4);
        }

        public static void WriteString1(this Stream stream, string s)
        {
            var bytes = s?.ToUTF8Bytes();
            if (bytes == null)
            {
                stream.WriteByte(0);
            }
            else
            {
                // The prefix is a single byte, so this encoding only represents up to 255 bytes of
                // UTF-8.
                stream.WriteByte((byte)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        public static void WriteString2(this Stream stream, string s)
        {
            var bytes = s?.ToUTF8Bytes();
            if (bytes == null)
            {
                stream.WriteUInt16(0);
            }
            else
            {
                stream.WriteUInt16((ushort)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        public static void WriteBytes4(this Stream stream, byte[] bytes)
        {
            // An empty array writes the same zero prefix as null, and ReadBytes4 returns null for
            // it.
            if (bytes == null || bytes.Length == 0)
            {
                stream.WriteUInt32(0);
            }
            else
            {
                stream.WriteUInt32((uint)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
    /// <summary>
    /// Lets a raw window handle be passed wherever WinForms APIs expect an IWin32Window owner.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private System.IntPtr _hwnd;
        public WindowWrapper(System.IntPtr handle)
        {
            _hwnd = handle;
        }

        public System.IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
