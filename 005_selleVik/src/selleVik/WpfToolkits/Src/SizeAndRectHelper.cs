using System.Windows;

namespace selleVik.WpfToolkits.Src
{
    public static class SizeAndRectHelper
    {
        /// <summary>
        /// Cuts the rectangle to match the specified aspect ratio.
        /// </summary>
        /// <param name="r">The rectangle to cut.</param>
        /// <param name="aspectratio">The desired aspect ratio.</param>
        /// <returns>A new rectangle with the cut aspect ratio.</returns>
        public static Rect Cut(this Rect r, double aspectratio)
        {
            // X and Y stay the same. The excess width or height is cut from the right or bottom
            // edge. Example: (10,10,200,100) with ratio 1 gives (10,10,100,100).
            var selfratio = r.Width / r.Height;
            var dest = r;

            if (selfratio > aspectratio)
            {
                dest.Width = dest.Height * aspectratio;
            }
            else if (selfratio < aspectratio)
            {
                dest.Height = dest.Width / aspectratio;
            }

            return dest;
        }

        /// <summary>
        /// Uniformly adjusts the size of the rectangle to fit the specified aspect ratio.
        /// </summary>
        /// <param name="r">The rectangle to adjust.</param>
        /// <param name="aspectratio">The desired aspect ratio.</param>
        /// <returns>The adjusted rectangle.</returns>
        public static Rect Uniform(this Rect r, double aspectratio)
        {
            var selfratio = r.Width / r.Height;
            var dest = r;

            if (selfratio > aspectratio)
            {
                dest.Width = dest.Height * aspectratio;
            }
            else if (selfratio < aspectratio)
            {
                dest.Height = dest.Width / aspectratio;
            }

            // The offsets are based on r's size and ignore r.X and r.Y, so the result is centred
            // in r's local coordinates. Example: 200x100 with ratio 1 gives (50,0,100,100).
            dest.X = (r.Width - dest.Width) / 2;
            dest.Y = (r.Height - dest.Height) / 2;

            return dest;
        }

    }
}
