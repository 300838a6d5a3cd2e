using System;
using System.Drawing;

namespace GALMEZA.Mathematics
{
    /// <summary>The infinite line through two points.</summary>
    public class LineDefinition
    {
        public LineDefinition(PointF p1, PointF p2)
        {
            P1 = p1;
            P2 = p2;
        }

        internal PointF P1 { get; }

        internal PointF P2 { get; }

        private double Dx => P2.X - P1.X;

        private double Dy => P2.Y - P1.Y;

        public bool IsVerticalLine => P1.X == P2.X;

        public bool IsHorizontalLine => P1.Y == P2.Y;

        /// <summary>The x where the line crosses y = 0 (the x of a vertical line); null for a horizontal line.</summary>
        public double? XIntercept => IsHorizontalLine ? null : GetXValue(0);

        /// <summary>The y where the line crosses x = 0 (the y of a horizontal line); null for a vertical line.</summary>
        public double? YIntercept => IsVerticalLine ? null : GetYValue(0);

        /// <exception cref="InvalidOperationException">The line is vertical.</exception>
        public double GetYValue(double x)
        {
            if (IsVerticalLine) throw new InvalidOperationException("A vertical line has no single y for a given x.");

            return P1.Y + (x - P1.X) * Dy / Dx;
        }

        /// <exception cref="InvalidOperationException">The line is horizontal.</exception>
        public double GetXValue(double y)
        {
            if (IsHorizontalLine) throw new InvalidOperationException("A horizontal line has no single x for a given y.");

            return P1.X + (y - P1.Y) * Dx / Dy;
        }

        /// <summary>The point where both lines cross; null when they are parallel (or the same line).</summary>
        public PointF? GetIntersection(LineDefinition other)
        {
            var cross = Dx * other.Dy - Dy * other.Dx;
            if (cross == 0) return null;

            var t = ((other.P1.X - P1.X) * other.Dy - (other.P1.Y - P1.Y) * other.Dx) / cross;
            return new PointF((float)(P1.X + t * Dx), (float)(P1.Y + t * Dy));
        }
    }
}
