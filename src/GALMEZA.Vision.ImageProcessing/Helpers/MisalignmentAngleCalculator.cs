/*
 * Measures how far a pointer line is turned from the direction of a target point. Compute
 * intersects the testable and outlier lines and takes the testable line's endpoint farther from
 * that intersection as the pointer direction. It passes that endpoint, TargetPoint and the
 * intersection to GetAngle and formats the result with GetFormattedAngleTo180. It also returns the
 * zero-degree line from the intersection to TargetPoint and a pointer line of the same length.
 */
using Emgu.CV.Structure;
using GALMEZA.Mathematics;
using GALMEZA.Mathematics.Interfaces;
using GALMEZA.Vision.Extensions;
using GALMEZA.Vision.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Versioning;

namespace GALMEZA.Vision.ImageProcessing.Helpers
{
    [SupportedOSPlatform("Windows")]
    public class MisalignmentAngleCalculator
    {
        public System.Drawing.Point TargetPoint { get; }
        public LineSegment2D OutlierLine { get; }
        public LineSegment2D TestableLine { get; }

        public MisalignmentAngleCalculator(LineSegment2D testableLine, LineSegment2D outlierLine, System.Drawing.Point targetPoint)
        {
            OutlierLine = outlierLine;
            TestableLine = testableLine;
            TargetPoint = targetPoint;
        }

        public MisalignmentAngleResults Compute()
        {
            var intersectionPoint = RetrieveLinesIntersection( TestableLine, OutlierLine);
            var zeroDegreesLine = new LineSegment2D(intersectionPoint, TargetPoint);
            // Ties go to P1. Example: P1 at 40 and P2 at 5 from the intersection selects P1.
            var pointerVectorPoint = GeometryUtilities.GetDistanceBetweenPoints(TestableLine.P1, intersectionPoint) >= GeometryUtilities.GetDistanceBetweenPoints(TestableLine.P2, intersectionPoint) ? TestableLine.P1 : TestableLine.P2;
            var angleDifference = GetMisalignmentPointerAngle(pointerVectorPoint, intersectionPoint, TargetPoint);

            // The segment from the intersection toward the chosen endpoint is rescaled by
            // GetProjectedLine to the zero-degree line's length, so both returned lines can be
            // compared at equal length.
            var actualPointerLine = GenerateLineSegment(intersectionPoint, pointerVectorPoint, zeroDegreesLine.Length);
            return new MisalignmentAngleResults
            {
                ActualPointerLine = actualPointerLine,
                AngleDifference = angleDifference,
                LinesIntersection = intersectionPoint,
                ZeroDegreesLine = zeroDegreesLine
            };
        }

        private static LineSegment2D GenerateLineSegment(Point basePoint, Point secondPoint, double targetLength)
        {
            return GeometryUtilities.GetProjectedLine(new LineSegment2D(basePoint, secondPoint).ToLineSegment(), targetLength).ToEmguLineSegment();
        }

        private static double GetMisalignmentPointerAngle(Point startingPoint, Point pointerFigureCenter, Point chapletFigureCenter)
        {
            return GeometryUtilities.GetFormattedAngleTo180(GeometryUtilities.GetAngle(startingPoint, chapletFigureCenter, pointerFigureCenter, true));
        }

        private static Point RetrieveLinesIntersection(LineSegment2D lineOne, LineSegment2D lineTwo)
        {
            // A null intersection stops Compute with an InvalidOperationException instead of
            // producing a default point.
            var pointerLinesIntersection = GeometryUtilities.GetIntersection(new List<ILineSegment>{lineOne.ToLineSegment(), lineTwo.ToLineSegment()});
            if (pointerLinesIntersection == null)
            {
                throw new InvalidOperationException("Lines detected does not intersect at any given time.");
            }

            return pointerLinesIntersection.Value;
        }
    }
}
