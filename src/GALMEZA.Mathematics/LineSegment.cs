/*
 * Holds two fixed integer end points and measures the segment between them.
 */
using System.Drawing;
using GALMEZA.Mathematics.Interfaces;

namespace GALMEZA.Mathematics
{
    public class LineSegment : ILineSegment
    {
        public LineSegment(Point p1, Point p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public Point P1 { get; }

        public Point P2 { get; }

        /// <summary>
        /// Recomputed on each read; (0,0) to (3,4) gives 5.
        /// </summary>
        public double Length => GeometryUtilities.GetDistanceBetweenPoints(P1, P2);
    }
}
