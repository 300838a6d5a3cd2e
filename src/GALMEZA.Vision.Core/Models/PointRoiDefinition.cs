/*
 * A reference point ROI of type Point, kept in floating point. It becomes a zero-size rectangle
 * and a single stored coordinate whose Position stays 0.
 */
using System.Drawing;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A reference point (e.g. where blob indexing starts).
    /// </summary>
    public class PointRoiDefinition : IRoiDefinition
    {
        private readonly PointF _point;

        public PointRoiDefinition(PointF point)
        {
            _point = point;
        }

        public ShapeType RoiType => ShapeType.Point;

        public PointF GetPoint() => _point;

        /// <summary>
        /// Point.Round rounds each coordinate, so (2.6, 3.4) gives an empty rectangle at (3,3).
        /// </summary>
        public Rectangle ToIntegerEnclosingRectangle() => new(Point.Round(_point), Size.Empty);

        public IEnumerable<Coordinate> ToDbCoordinates() => new[] { new Coordinate { X = _point.X, Y = _point.Y } };
    }
}
