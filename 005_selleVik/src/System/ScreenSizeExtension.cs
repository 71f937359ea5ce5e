/*
 * Converts between 96-per-inch device-independent units and screen pixels using the system DPI.
 * The DPI is read afresh from a desktop Graphics on every property access.
 */
using System.Drawing;

namespace System
{
    public static class ScreenSizeExtension
    {
        /// <summary>
        /// 屏幕水平DPI
        /// </summary>
        public static float DpiX
        {
            get
            {
                // A zero handle gives a Graphics for the desktop, which is disposed as soon as the
                // DPI is read.
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return graphics.DpiX;
                }
            }
        }

        /// <summary>
        /// 屏幕垂直DPI
        /// </summary>
        public static float DpiY
        {
            get
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return graphics.DpiY;
                }
            }
        }

        /// <summary>
        /// At 144 DPI, 100 units become 150 pixels, and the cast truncates toward zero.
        /// </summary>
        public static int ToScreenX(this int x) => (int)(x * DpiX / 96f);

        public static int ToScreenX(this double x) => (int)(x * DpiX / 96d);

        public static int ToScreenY(this int y) => (int)(y * DpiY / 96f);

        public static int ToScreenY(this double y) => (int)(y * DpiY / 96d);

        /// <summary>
        /// This is the inverse: at 144 DPI, 150 pixels become 100 units, kept as a double.
        /// </summary>
        public static double ToScreenLX(this int x) => x * 96d / DpiX;

        public static double ToScreenLX(this double x) => x * 96d / DpiX;

        public static double ToScreenLY(this int y) => y * 96d / DpiY;

        public static double ToScreenLY(this double y) => y * 96d / DpiY;
    }
}
