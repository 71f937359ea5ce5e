/*
 * Declares user32 calls with their RECT and POINT structs. SetTopmost reads a window's current
 * bounds and passes them back with HWND_TOPMOST as the insert-after handle. Because the flags are
 * 0, SetWindowPos also applies the position and size, so reusing the current rectangle changes
 * only the z-order.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace selleVik.WpfToolkits.Src
{
    internal class Win32
    {
        #region Win_API
        internal struct RECT
        {
            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom;
            internal Rectangle ToRectangle()
            {
                // Right and Bottom are exclusive edges, so Left 10 and Right 110 give a width of
                // 100.
                return new Rectangle(Left, Top, Right - Left, Bottom - Top);
            }
            internal bool Contains(int x, int y)
            {
                // Half-open test: a point on Right or Bottom is outside.
                return x >= Left && x < Right && y >= Top && y < Bottom;
            }
        }

        /// <summary>
        /// Sequential layout keeps X then Y as the native struct expects; C# structs such as RECT
        /// are sequential by default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        internal const int HWND_TOPMOST = -1;
        [DllImport("user32.dll")]
        internal static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd,
            IntPtr hWndlnsertAfter, int X, int Y, int cx, int cy, uint Flags);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(ref POINT pt);

        #endregion

        internal static void SetTopmost(IntPtr hWnd)
        {
            RECT rc = new RECT();
            GetWindowRect(hWnd, ref rc);
            SetWindowPos(hWnd, new IntPtr(HWND_TOPMOST), rc.Left, rc.Top,
                    rc.Right - rc.Left, rc.Bottom - rc.Top, 0);
        }
    }


}
