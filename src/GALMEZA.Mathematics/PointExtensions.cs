using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GALMEZA.Mathematics
{
    public static class PointExtensions
    {
        /// <summary>Returns <paramref name="point"/> - <paramref name="other"/>.</summary>
        public static Point Subtract(this Point point, Point other) => new Point(point.X - other.X, point.Y - other.Y);

        /// <summary>
        /// Adds the offset coordinate by coordinate. This is int addition, so it wraps on overflow
        /// outside a checked context.
        /// </summary>
        public static Point ApplyPointOffset(this Point point, Point offset) => new Point(point.X + offset.X, point.Y + offset.Y);

        public static PointF ToFloatPoint(this Point point) => new PointF(point.X, point.Y);

        /// <summary>
        /// The conversion is deferred: the points are converted only when the result is enumerated.
        /// </summary>
        public static IEnumerable<PointF> ToFloatPoints(this IEnumerable<Point> points) => points.Select(ToFloatPoint);

        /// <summary>Rounds both coordinates to the nearest integer (as <see cref="Point.Round(PointF)"/>: halves to even).</summary>
        public static Point ToIntegerPoint(this PointF point) => Point.Round(point);
    }
}
