using System.Drawing;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A ring between two circles around a centre (e.g. where a pointer sweeps), stored as the centre and the two radii.
    /// </summary>
    public class AnnulusRoiDefinition : IRoiDefinition, IRotatableRoi
    {
        public PointF Center { get; }
        public float InnerRadius { get; }
        public float OuterRadius { get; }
        public ShapeType RoiType => ShapeType.Annulus;

        public AnnulusRoiDefinition(PointF center, float innerRadius, float outerRadius)
        {
            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
        }

        public Rectangle ToIntegerEnclosingRectangle()
            => Rectangle.Round(new RectangleF(Center.X - OuterRadius, Center.Y - OuterRadius, 2 * OuterRadius, 2 * OuterRadius));

        public IEnumerable<Coordinate> ToDbCoordinates() => new[]
        {
            new Coordinate { Position = 0, X = Center.X, Y = Center.Y },
            new Coordinate { Position = 1, X = InnerRadius, Y = OuterRadius }
        };
    }
}
