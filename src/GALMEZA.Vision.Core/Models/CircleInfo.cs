/*
 * Describes a found circle by its centre and radius, and derives its area, integer centre and
 * enclosing square from them; offsets and rounding change the stored values in place.
 */
using System.Drawing;
using Emgu.CV.Structure;

namespace GALMEZA.Vision.Core.Models
{
    public class CircleInfo : ShapeInfoBase
    {
        public PointF CircleCenter { get; private set; }
        public double Radius { get; private set; }

        public CircleInfo(CircleF circle)
        {
            CircleCenter = circle.Center;
            Radius = circle.Radius;
        }

        public override double Area => Math.PI * Radius * Radius;

        protected override Point GetCenter() => Point.Round(CircleCenter);

        /// <summary>
        /// The square of side 2r around the centre, rounded; for example, centre (10.4, 20) and
        /// radius 5 give (5, 15, 10, 10).
        /// </summary>
        public override Rectangle ToEnclosingRectangle()
            => Rectangle.Round(new RectangleF(CircleCenter.X - (float)Radius, CircleCenter.Y - (float)Radius, 2 * (float)Radius, 2 * (float)Radius));

        /// <summary>
        /// Only the centre moves; translation leaves the radius unchanged.
        /// </summary>
        public override void AddOffset(Point offset) => CircleCenter = new PointF(CircleCenter.X + offset.X, CircleCenter.Y + offset.Y);

        public override void ApplyRound(int decimals)
        {
            CircleCenter = new PointF((float)Math.Round(CircleCenter.X, decimals), (float)Math.Round(CircleCenter.Y, decimals));
            Radius = Math.Round(Radius, decimals);
        }
    }
}
