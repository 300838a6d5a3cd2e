/*
 * Finds the center line of a pointer from line shapes detected in an image region. The first line
 * becomes the reference, and every other line is sorted to the same side or the opposite side by a
 * distance test, which ValidatePointerLines and ValidateDistance enforce through exceptions. Each
 * side is reduced to one averaged line and its longest segment, which are stretched vertically to
 * the image. GetPointerCentralizedLine then takes the middle of the two sides. The lines are drawn
 * on a copy of the source, which comes back through the out parameter, so the caller's image is
 * left untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Extensions;
using GALMEZA.Mathematics;
using GALMEZA.Mathematics.Interfaces;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Extensions;
using GALMEZA.Vision.Models;
using Math = System.Math;

namespace GALMEZA.Vision.Utilities
{
    /// <summary>
    /// Defines functionalities for obtaining a center line from a roi.
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public static class CenterLineUtilities
    {
        #region Public methods

        /// <summary>
        /// Extracts the center line from an specified source.
        /// </summary>
        /// <param name="source">The source to get the center line from.</param>
        /// <param name="result">The image with the center line drawn.</param>
        /// <param name="shapesInfo">A list of detected shapes.</param>
        /// <param name="minPointerWidth">The min allowed width to discard continuous line readings.</param>
        /// <returns>The center line.</returns>
        public static LineSegment2D GetCenterLine<TColor, TDepth>(Image<TColor, TDepth> source, out Image<TColor, TDepth> result, List<VisionObject> shapesInfo, int minPointerWidth = 10)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Two line shapes are the minimum because the pointer is bounded by one line on each
            // edge.
            if (shapesInfo.Count < 2) throw new InvalidOperationException($"Two lines are needed to get the pointer center. Lines found: {shapesInfo.Count}, apply proper line threshold to define a line.");

            List<LineSegmentDefinition> linesSideOne = new List<LineSegmentDefinition>();
            List<LineSegmentDefinition> linesSideTwo = new List<LineSegmentDefinition>();
            List<LineSegment2D> linesSideAverage = new List<LineSegment2D>();

            // The first shape is the reference for grouping, so it must be a line; later shapes
            // that are not lines are skipped instead.
            if (!(shapesInfo[0].BlobInfo is LineInfo extractLine)) throw new InvalidOperationException("Blob info does not contain valid line information.");

            var initialLine = extractLine.ToLineSegment2D();
            linesSideOne.Add(new LineSegmentDefinition(initialLine.ToLineSegment()));

            for (var i = 1; i < shapesInfo.Count; i++)
            {
                if (!(shapesInfo[i].BlobInfo is LineInfo line)) continue;

                var lineSegment = new LineSegment(line.P1, line.P2);
                // Each line is compared only with the first line of side one. Lines closer than
                // minPointerWidth, or perpendicular to it, stay on side one; lines far enough away
                // form side two.
                if (!AreComplementaryLines(linesSideOne[0].LineSegment, lineSegment, minPointerWidth))
                    linesSideOne.Add(new LineSegmentDefinition(lineSegment));
                else
                    linesSideTwo.Add(new LineSegmentDefinition(lineSegment));
            }

            // Side one always holds the reference line, so in practice this throws when no line
            // was far enough from it to form the second side.
            if (linesSideOne.Count == 0 || linesSideTwo.Count == 0) throw new InvalidOperationException($"Could not get a valid line for each pointer side (2). Results extracted from hough algorithm: {shapesInfo.Count}.");

            var mainLineSideOne = GeometryUtilities.GetAverageSimilarLine(linesSideOne.Select(l => l.Definition));
            var mainLineSideTwo = GeometryUtilities.GetAverageSimilarLine(linesSideTwo.Select(l => l.Definition));

            // With no X bounds given, GetAdaptedLine keeps the X endpoints of the longest segment
            // of each side and takes Y from that side's averaged line.
            LineSegmentDefinition sideOneMaxSizeLine = linesSideOne.MaxBy(l => l.LineSegment.Length);
            LineSegmentDefinition sideTwoMaxSizeLine = linesSideTwo.MaxBy(l => l.LineSegment.Length);

            linesSideAverage.Add(GetAdaptedLine(sideOneMaxSizeLine.LineSegment, mainLineSideOne, minYvalue: 0, maxYValue: source.Height));
            linesSideAverage.Add(GetAdaptedLine(sideTwoMaxSizeLine.LineSegment, mainLineSideTwo, minYvalue: 0, maxYValue: source.Height));

            var pointerCenterLine = GetPointerCentralizedLine(linesSideAverage[0], linesSideAverage[1]);

            // Drawing works on a clone, so the caller's source image is not changed; the drawn
            // copy is returned through result.
            var sourceClone = source.Clone();
            DrawCenterLine(ref sourceClone, pointerCenterLine, sideOneMaxSizeLine.LineSegment, mainLineSideOne, sideTwoMaxSizeLine.LineSegment, mainLineSideTwo);

            result = sourceClone;

            return pointerCenterLine.ToEmguLineSegment();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Draws both side lines in red and the center line in yellow-green, each stretched across
        /// the full image width.
        /// </summary>
        private static void DrawCenterLine<TColor, TDepth>(ref Image<TColor, TDepth> source, ILineSegment pointerCenterLine, ILineSegment firstSideLine, LineDefinition firstSideAverageLine, ILineSegment secondSideLine, LineDefinition secondSideAverageLine) where TColor : struct, IColor where TDepth : new()
        {
            var drawLines = new List<LineSegment2D>
            {
                GetAdaptedLine(firstSideLine, firstSideAverageLine, initialXvalue: 0, finalXvalue: source.Width, minYvalue: 0, maxYValue: source.Height),
                GetAdaptedLine(secondSideLine, secondSideAverageLine, initialXvalue: 0, finalXvalue: source.Width, minYvalue: 0, maxYValue: source.Height)
            };

            for (int i = 0; i < drawLines.Count; i++)
            {
                GALMEZAImaging.DrawLine(ref source, drawLines[i].P1, drawLines[i].P2, Color.Red, 2);
            }

            // The center line gets a definition from its own endpoints, so stretching it keeps its
            // slope and only extends it to x = 0 and x = Width.
            var pointerLineAdaptedDefinition = new LineDefinition(pointerCenterLine.P1, pointerCenterLine.P2);
            var adaptedPointerLine = GetAdaptedLine(pointerCenterLine, pointerLineAdaptedDefinition, 0, source.Width, 0, source.Height);
            GALMEZAImaging.DrawLine(ref source, adaptedPointerLine.P1, adaptedPointerLine.P2, Color.YellowGreen, 2);
        }

        /// <summary>
        /// Rebuilds a segment on adaptedDefinition, taking X from the bounds or from oldLine. For
        /// example, a definition y = 2x + 1 with oldLine X values 3 and 10 gives points (3,7) and
        /// (10,21), rounded to integers.
        /// </summary>
        private static LineSegment2D GetAdaptedLine(ILineSegment oldLine, LineDefinition adaptedDefinition, int? initialXvalue = null, int? finalXvalue = null, int? minYvalue = null, int? maxYValue = null)
        {
            if (adaptedDefinition == null) throw new ArgumentNullException(nameof(adaptedDefinition));

            var initialXPoint = initialXvalue ?? oldLine.P1.X;
            var finalXPoint = finalXvalue ?? oldLine.P2.X;

            // A vertical definition has no Y for a given X, so the segment is placed at
            // oldLine.P1.X and spans the Y bounds, or the whole int range when no bounds are
            // given.
            if (adaptedDefinition.IsVerticalLine) return new LineSegment2D(new Point(oldLine.P1.X, minYvalue ?? int.MinValue), new Point(oldLine.P1.X, maxYValue ?? int.MaxValue));

            return new LineSegment2D(
                new Point(initialXPoint, (int)Math.Round(adaptedDefinition.GetYValue(initialXPoint))),
                new Point(finalXPoint, (int)Math.Round(adaptedDefinition.GetYValue(finalXPoint))));
        }

        /// <summary>
        /// The two side segments may run in opposite directions. Joining P1 to P1 and P2 to P2
        /// shows this: with (0,0)-(0,10) and (10,10)-(10,0), the joins cross at (5,5), inside the
        /// four-point polygon, so line2 is reversed before the midline is taken.
        /// </summary>
        private static ILineSegment GetPointerCentralizedLine(LineSegment2D line1, LineSegment2D line2)
        {
            var linePoints = new List<Point> { line1.P1, line1.P2, line2.P1, line2.P2 };
            var minPoint = new Point(linePoints.Min(p => p.X), linePoints.Min(p => p.Y));
            var maxPoint = new Point(linePoints.Max(p => p.X), linePoints.Max(p => p.Y));

            LineDefinition lineDef = new LineDefinition(line1.P1, line2.P1);
            LineDefinition lineDef2 = new LineDefinition(line1.P2, line2.P2);

            var centralLinesIntersection = lineDef.GetIntersection(lineDef2);

            // No intersection - parallel lines.
            if (!centralLinesIntersection.HasValue)
                return GeometryUtilities.GetCentralizedLine(line1.ToLineSegment(), line2.ToLineSegment());

            // A crossing outside the polygon means the endpoints are already paired in the same
            // direction, so no reversal is needed.
            if (!GeometryUtilities.IsPointInPolygon(linePoints.ToFloatPoints().ToList(), centralLinesIntersection.Value))
                return GeometryUtilities.GetCentralizedLine(line1.ToLineSegment(), line2.ToLineSegment());

            return GeometryUtilities.GetCentralizedLine(line1.ToLineSegment(), new LineSegment(line2.P2, line2.P1));
        }

        /// <summary>
        /// Returns true only when ValidatePointerLines throws nothing. Any exception, whether too
        /// short a distance, perpendicular lines or an error from the line math, counts as the same
        /// side.
        /// </summary>
        private static bool AreComplementaryLines(ILineSegment line1, ILineSegment line2, double minDistanceAllowed)
        {
            try
            {
                ValidatePointerLines(line1, line2, minDistanceAllowed);

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// The checks build on one another rather than excluding one another. For example, two
        /// vertical lines pass the intercept test here and then also face the endpoint test below.
        /// </summary>
        private static void ValidatePointerLines(ILineSegment line1, ILineSegment line2,
            double minDistanceAllowed)
        {
            LineDefinition l1Def = new LineDefinition(line1.P1, line1.P2);
            LineDefinition l2Def = new LineDefinition(line2.P1, line2.P2);

            if (l1Def.IsVerticalLine && l2Def.IsVerticalLine)
            {
                ValidateDistance(l1Def.XIntercept.Value, l2Def.XIntercept.Value, minDistanceAllowed);
            }
            else if (l1Def.IsHorizontalLine && l2Def.IsHorizontalLine)
            {
                ValidateDistance(l1Def.YIntercept.Value, l2Def.YIntercept.Value, minDistanceAllowed);
            }
            else if ((l1Def.IsHorizontalLine && l2Def.IsVerticalLine) ||
                     (l1Def.IsVerticalLine && l2Def.IsHorizontalLine))
            {
                throw new InvalidOperationException("Lines are perpendicular.");
            }

            if (l1Def.IsVerticalLine)
            {
                // Against a vertical line1, line2 fails only when both of its endpoints lie within
                // the minimum distance of line1's X; one far endpoint is enough to pass.
                if (!IsValidDistance(l1Def.XIntercept.Value, line2.P1.X, minDistanceAllowed) && !IsValidDistance(l1Def.XIntercept.Value, line2.P2.X, minDistanceAllowed))
                    throw new InvalidOperationException($"Distances between corner lines are too short. Min distance allowed: {minDistanceAllowed}");
            }
            else if (l2Def.IsVerticalLine)
            {
                if (!IsValidDistance(l2Def.XIntercept.Value, line1.P1.X, minDistanceAllowed) && !IsValidDistance(l2Def.XIntercept.Value, line1.P2.X, minDistanceAllowed))
                    throw new InvalidOperationException($"Distances between corner lines are too short. Min distance allowed: {minDistanceAllowed}");
            }
            else
            {
                // For sloped lines, the gap is measured at the midpoint of the longer line along
                // its main axis. For example, (0,0)-(100,20) is mostly horizontal, so both lines'
                // Y values are compared at x = 50.
                var maxSizeLine = line1.Length >= line2.Length ? line1 : line2;
                double intercept1, intercept2;
                if (Math.Abs(maxSizeLine.P1.X - maxSizeLine.P2.X) > Math.Abs(maxSizeLine.P1.Y - maxSizeLine.P2.Y))
                {
                    var mid = (maxSizeLine.P1.X + maxSizeLine.P2.X) / 2;
                    intercept1 = l1Def.GetYValue(mid);
                    intercept2 = l2Def.GetYValue(mid);
                }
                else
                {
                    var mid = (maxSizeLine.P1.Y + maxSizeLine.P2.Y) / 2;
                    intercept1 = l1Def.GetXValue(mid);
                    intercept2 = l2Def.GetXValue(mid);
                }

                ValidateDistance(intercept1, intercept2, minDistanceAllowed);
            }
        }

        /// <summary>
        /// The gap must be strictly greater than the minimum: with intercepts 10 and 25 and a
        /// minimum of 10 the gap is 15, which passes, but 10 and 20 give a gap of 10, which fails.
        /// </summary>
        private static bool IsValidDistance(double interceptOne, double interceptTwo, double minDistanceAllowed)
        {
            var minIntercept = Math.Min(interceptOne, interceptTwo);
            return Math.Max(interceptOne, interceptTwo) - minDistanceAllowed > minIntercept;
        }

        /// <summary>
        /// This is the throwing version of IsValidDistance, failing at a gap equal to or below the
        /// minimum; the message reports the measured gap.
        /// </summary>
        private static void ValidateDistance(double interceptOne, double interceptTwo, double minDistanceAllowed)
        {
            var minIntercept = Math.Min(interceptOne, interceptTwo);
            var maxIntercept = Math.Max(interceptOne, interceptTwo);
            if (maxIntercept - minDistanceAllowed <= minIntercept)
                throw new InvalidOperationException($"Distance between lines is too short. Distance: {maxIntercept - minIntercept}. Min distance allowed: {minDistanceAllowed}.");
        }
        #endregion
    }
}
