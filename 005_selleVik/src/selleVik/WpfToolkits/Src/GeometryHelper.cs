using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace selleVik.WpfToolkits.Src
{
    /// <summary>
    /// Provides utility methods for geometry-related calculations and transformations.
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Gets the origin point (0,0).
        /// </summary>
        public static Point OriPt { get; }

        /// <summary>
        /// Moves the specified point by the given x and y offsets.
        /// </summary>
        /// <param name="oriPint">The original point.</param>
        /// <param name="x">The horizontal offset.</param>
        /// <param name="y">The vertical offset.</param>
        /// <returns>The moved point.</returns>
        public static Point Move(this Point oriPint, double x = 0, double y = 0)
        {
            return new Point(oriPint.X + x, oriPint.Y + y);
        }

        /// <summary>
        /// Gets the angle between two vectors formed by the center point and the start and end points.
        /// </summary>
        /// <param name="center">The center point.</param>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <returns>The angle between the two vectors.</returns>
        public static double GetAngle(this Point center, Point start, Point end)
        {
            // Vector.AngleBetween gives a signed angle in degrees from the start leg to the end
            // leg, so swapping start and end flips the sign.
            var vectorS = start - center;
            var vectorE = end - center;
            return Vector.AngleBetween(vectorS, vectorE);
        }

        /// <summary>
        /// Gets the bisector vector of the angle formed by the center point and the start and end points.
        /// </summary>
        /// <param name="center">The center point.</param>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <returns>The bisector vector.</returns>
        public static Vector GetBisectorVector(this Point center, Point start, Point end)
        {
            // Both legs are scaled to the same length so that their sum lies on the bisector. The
            // value 10 only has to match on both legs. A leg of zero length (a point equal to
            // center) gives NaN components.
            var cs = (start - center).StretchTo(10);
            var ce = (end - center).StretchTo(10);
            // Example: center (0,0), start (3,0), end (0,4) gives (10,0) + (0,10) = (10,10), which
            // is 45 degrees. Opposite legs cancel to a zero vector.
            return cs + ce;
        }

        /// <summary>
        /// Gets the angle between the vector and the X-axis.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns>The angle between the vector and the X-axis.</returns>
        public static double GetAngleFromX(this Vector vector)
        {
            var center = new Point(0, 0);
            // This is the reference direction along +X. Its length of 100 does not affect the
            // angle.
            var xAxis = center.Move(100) - center;
            return Vector.AngleBetween(xAxis, vector);
        }

        /// <summary>
        /// Gets the angle between the vector and the Y-axis.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns>The angle between the vector and the Y-axis.</returns>
        public static double GetAngleFromY(this Vector vector)
        {
            var center = new Point(0, 0);
            // This is the reference direction along +Y, which points downward in WPF screen
            // coordinates.
            var yAxis = center.Move(0, 100) - center;
            return Vector.AngleBetween(yAxis, vector);
        }

        /// <summary>
        /// Stretches the vector to the specified length.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="lenght">The desired length.</param>
        /// <returns>The stretched vector.</returns>
        public static Vector StretchTo(this Vector vector, double lenght)
        {
            // A zero-length vector with a nonzero target length gives NaN components. A negative
            // target length reverses the direction.
            return vector.Length != lenght ? vector * (lenght / vector.Length) : vector;
        }

        /// <summary>
        /// Builds a matrix that maps src onto dst. Each Matrix call appends to the transform, so
        /// the order is: move src's corner to the origin, scale by the size ratio, then move to
        /// dst's corner.
        /// </summary>
        public static Matrix GetMatrixTo(this Rect src, Rect dst)
        {
            var mat = Matrix.Identity;
            // Find the transformation between the source and destination rectangles
            mat.Translate(-src.X, -src.Y);
            // Example: src (10,10,100,50) and dst (0,0,200,100) map (60,35) to (50,25), then to
            // (100,50). A src with zero width or height gives an infinite scale.
            mat.Scale(dst.Width / src.Width, dst.Height / src.Height);
            mat.Translate(dst.X, dst.Y);
            return mat;
        }

        /// <summary>
        /// Adjusts the aspect ratio of the rectangle while maintaining its center position.
        /// </summary>
        /// <param name="r">The rectangle to adjust.</param>
        /// <param name="aspectratio">The desired aspect ratio.</param>
        /// <returns>The adjusted rectangle.</returns>
        public static Rect Center(this Rect r, double aspectratio)
        {
            // x and y are offsets inside r's own size. r.X and r.Y are not added, so the result is
            // relative to r's top-left corner. Example: 200x100 with ratio 1 gives (50,0,100,100).
            // An equal ratio gives (0,0,w,h).
            double x = 0, y = 0, w = r.Width, h = r.Height;

            // Calculate the current aspect ratio of the rectangle
            var currentAspectratio = r.Width / r.Height;

            // Check if the current aspect ratio is wider than the desired aspect ratio
            if (currentAspectratio > aspectratio)
            {
                // Adjust the width of the rectangle to match the desired aspect ratio
                w = h * aspectratio;

                // Calculate the horizontal offset to center the rectangle
                x = (r.Width - w) / 2;
            }
            // Check if the current aspect ratio is narrower than the desired aspect ratio
            else if (currentAspectratio < aspectratio)
            {
                // Adjust the height of the rectangle to match the desired aspect ratio
                h = w / aspectratio;

                // Calculate the vertical offset to center the rectangle
                y = (r.Height - h) / 2;
            }

            // Return a new rectangle with the adjusted width, height, and center position
            return new Rect(x, y, w, h);
        }
    }
}
