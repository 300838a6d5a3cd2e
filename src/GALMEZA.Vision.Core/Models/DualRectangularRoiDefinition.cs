/*
 * Holds two axis-aligned rectangles and gives them as single ROIs, as database coordinates, or as
 * the internal one in the external one's local frame.
 */
using System.Drawing;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// An external rectangle (the search area) holding an internal one (the template), stored as both pairs of corners.
    /// </summary>
    public class DualRectangularRoiDefinition : IDualRoiDefinition, IRotatableRoi
    {
        public Rectangle External { get; }
        public Rectangle Internal { get; }
        public ShapeType RoiType => ShapeType.DualRectangle;

        public DualRectangularRoiDefinition(Rectangle external, Rectangle @internal)
        {
            External = external;
            Internal = @internal;
        }

        /// <summary>
        /// The internal rectangle plays no part in the enclosing area.
        /// </summary>
        public Rectangle ToIntegerEnclosingRectangle() => External;

        /// <summary>
        /// External coordinates are written with base position 0 and internal ones with 2, external
        /// first.
        /// </summary>
        public IEnumerable<Coordinate> ToDbCoordinates()
            => RectangularRoiDefinition.ToCoordinates(External, 0).Concat(RectangularRoiDefinition.ToCoordinates(Internal, 2));

        public IRoiDefinition GetInternalSearchZone() => new RectangularRoiDefinition(Internal);

        public IRoiDefinition GetExternalSearchZone() => new RectangularRoiDefinition(External);

        /// <summary>
        /// Subtracts the external origin; external at (100, 50) and internal (120, 70, 30, 20) give
        /// (20, 20, 30, 20).
        /// </summary>
        public IRoiDefinition GetLocalInternalDefinition()
            => new RectangularRoiDefinition(new Rectangle(Internal.X - External.X, Internal.Y - External.Y, Internal.Width, Internal.Height));
    }
}
