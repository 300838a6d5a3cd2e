/*
 * Holds a pointer misalignment measurement: two line segments, their angle difference and their
 * intersection point.
 */
using System.Drawing;
using Emgu.CV.Structure;

namespace GALMEZA.Vision.Models
{
    public class MisalignmentAngleResults
    {
        public LineSegment2D ActualPointerLine { get; set; }
        public LineSegment2D ZeroDegreesLine { get; set; }
        public double AngleDifference { get; set; }
        public Point LinesIntersection { get; set; }
    }
}
