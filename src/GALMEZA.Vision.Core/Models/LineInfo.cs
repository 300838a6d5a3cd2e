/*
 * A line segment kept as its two end points. Its centre, bounding box and offsets are all computed
 * from those points, so setting Center through ShapeInfoBase shifts both ends by the same amount.
 */
using System.Drawing;
using Emgu.CV.Structure;

namespace GALMEZA.Vision.Core.Models
{
    public class LineInfo : ShapeInfoBase
    {
        public Point P1 { get; private set; }
        public Point P2 { get; private set; }

        public LineInfo(LineSegment2D line)
        {
            P1 = line.P1;
            P2 = line.P2;
        }

        /// <summary>Angle of the line from P1 to P2 in degrees, y growing downward.</summary>
        public override double Rotation => Math.Atan2(P2.Y - P1.Y, P2.X - P1.X) * 180 / Math.PI;

        public LineSegment2D ToLineSegment2D() => new(P1, P2);

        /// <summary>
        /// Integer division truncates, so P1 (0,0) and P2 (3,5) give the centre (1,2).
        /// </summary>
        protected override Point GetCenter() => new((P1.X + P2.X) / 2, (P1.Y + P2.Y) / 2);

        /// <summary>
        /// A horizontal segment gives a zero-height rectangle.
        /// </summary>
        public override Rectangle ToEnclosingRectangle() => EnclosingRectangle(new[] { P1, P2 });

        public override void AddOffset(Point offset)
        {
            P1 = new Point(P1.X + offset.X, P1.Y + offset.Y);
            P2 = new Point(P2.X + offset.X, P2.Y + offset.Y);
        }
    }
}
