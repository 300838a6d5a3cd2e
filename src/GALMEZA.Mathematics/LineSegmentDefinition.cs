namespace GALMEZA.Mathematics
{
    /// <summary>A line segment together with the infinite line it lies on.</summary>
    public class LineSegmentDefinition
    {
        public LineSegmentDefinition(LineSegment lineSegment)
        {
            LineSegment = lineSegment;
            Definition = new LineDefinition(lineSegment.P1, lineSegment.P2);
        }

        public LineSegment LineSegment { get; }

        public LineDefinition Definition { get; }
    }
}
