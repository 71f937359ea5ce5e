using System;
using System.Windows;
using System.Windows.Interop;

using Screen = System.Windows.Forms.Screen;

namespace selleVik.WpfToolkits.Src
{
    /// <summary>
    /// Window placement across several screens, in WPF units.
    /// </summary>
    public static class MultiScreenExtensionMethod
    {
        /// <summary>
        /// Centres the window on the screen of its owner, else on the screen under the cursor.
        /// </summary>
        public static void RelocateWindowForMultiScreen(Window window)
        {
            Screen screen;
            IntPtr ownerHandle = window.Owner == null ? IntPtr.Zero : new WindowInteropHelper(window.Owner).Handle;
            if (ownerHandle != IntPtr.Zero)
            {
                Win32.RECT rect = new Win32.RECT();
                Win32.GetWindowRect(ownerHandle, ref rect);
                screen = Screen.FromRectangle(rect.ToRectangle());
            }
            else
            {
                Win32.POINT point = new Win32.POINT();
                Win32.GetCursorPos(ref point);
                screen = Screen.FromPoint(new System.Drawing.Point(point.X, point.Y));
            }
            double width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            double height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;
            var area = screen.WorkingArea;
            window.Left = area.Left.ToScreenLX() + (area.Width.ToScreenLX() - width) / 2;
            window.Top = area.Top.ToScreenLY() + (area.Height.ToScreenLY() - height) / 2;
        }

        /// <summary>
        /// Converts a margin measured in screen pixels to WPF units, side by side.
        /// </summary>
        public static Thickness BackChangeforDPI(this Thickness thickness)
        {
            return new Thickness(thickness.Left.ToScreenLX(), thickness.Top.ToScreenLY(), thickness.Right.ToScreenLX(), thickness.Bottom.ToScreenLY());
        }
    }
}
