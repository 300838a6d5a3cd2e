using Emgu.CV.Structure;
using GALMEZA.Mathematics;
using GALMEZA.Mathematics.Interfaces;

namespace GALMEZA.Vision.Extensions
{
    /// <summary>
    /// Converts between the Emgu segment type and the library's own segment type, keeping P1 and P2
    /// in order.
    /// </summary>
    public static class ILineSegmentExtensions
    {
        public static LineSegment2D ToEmguLineSegment(this ILineSegment lineSegment)
        {
            return new LineSegment2D(lineSegment.P1, lineSegment.P2);
        }

        public static LineSegment ToLineSegment(this LineSegment2D lineSegment)
        {
            return new LineSegment(lineSegment.P1, lineSegment.P2);
        }
    }
}
