using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;
using PixelFormat = System.Windows.Media.PixelFormat;
using Point = System.Windows.Point;

namespace selleVik.WpfToolkits.Src
{
    public static class ImageHelper
    {
        /// <summary>
        /// Gets a BitmapSource from a Visual object.
        /// </summary>
        /// <param name="visual">The Visual object.</param>
        /// <param name="width">The width of the BitmapSource.</param>
        /// <param name="height">The height of the BitmapSource.</param>
        /// <returns>A BitmapSource object representing the Visual object.</returns>
        public static BitmapSource GetBitmapSourceFromVisual(this System.Windows.Media.Visual visual,
            int width, int height)
        {
            if (visual == null) return null;
            // At 96 DPI, one pixel equals one device-independent unit, so width and height are in
            // the same units as RenderSize.
            var bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            bmp.Render(visual);
            return bmp;
        }

        /// <summary>
        /// Converts a UI element to a BitmapSource.
        /// </summary>
        /// <param name="fe">The UI element to convert.</param>
        /// <returns>A BitmapSource representing the UI element.</returns>
        public static BitmapSource GetBitmapSourceFromFrameworkElement(this FrameworkElement fe)
        {
            // The int cast truncates: a RenderSize of 100.7 gives 100 pixels.
            return fe == null ? null : GetBitmapSourceFromVisual(fe, (int)fe.RenderSize.Width, (int)fe.RenderSize.Height);
        }

        public static Bitmap ToBitmap(this BitmapSource bitmapSource)
        {
            // The stream is not disposed, because a GDI+ Bitmap created from a stream needs that
            // stream for its whole lifetime.
            var stream = new MemoryStream();
            BitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapSource));
            enc.Save(stream);
            // Rewinds the stream so the Bitmap reads the PNG from its first byte.
            stream.Position = 0;
            return new Bitmap(stream);
        }

        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            // Int32Rect.Empty converts the whole bitmap. The source holds a copy, so the GDI handle
            // is deleted afterwards.
            var hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
                    Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static void Flatten(Bitmap bkLayer, Bitmap topLayer, Rectangle rectangle)
        {
            using (var graphics = Graphics.FromImage(bkLayer))
            {
                // Draws topLayer scaled into the rectangle and changes bkLayer in place.
                graphics.DrawImage(topLayer, rectangle);
            }
        }
    }
}
