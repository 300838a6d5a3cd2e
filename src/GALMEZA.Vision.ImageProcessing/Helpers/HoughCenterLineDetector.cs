/*
 * Converts between the library's own line segment types and the Emgu CV LineSegment2D structure by
 * building a new segment from the same P1 and P2 endpoints.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Mathematics;
using GALMEZA.Mathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using GALMEZA.Extensions;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Extensions;

namespace GALMEZA.Vision.ImageProcessing.Helpers
{
    [SupportedOSPlatform("Windows")]
    public class HoughCenterLineDetector<TColor, TDepth> where TColor : struct, IColor where TDepth : new()
    {
        public Image<TColor, TDepth> Source { get; }
        public IHoughLinesParameters Parameters { get; }
        public LineSegment2D ResultLine { get; private set; }
        public Image<TColor, TDepth> ResultImage { get; private set; }

        public HoughCenterLineDetector(Image<TColor, TDepth> source, IHoughLinesParameters parameters)
        {
            Source = source;
            Parameters = parameters;
        }

        /// <summary>
        /// Both results are assigned only after RetrieveCenterLine returns, so a run that throws
        /// leaves the earlier values, or the defaults, in place.
        /// </summary>
        public void ComputeCenterLine()
        {
            ResultLine = RetrieveCenterLine(Source, Parameters, out Image<TColor, TDepth> image);
            ResultImage = image;
        }

        /// <summary>
        /// minPointerWidth is the smallest gap, in pixel coordinates, for two segments to count as
        /// opposite edges; ComputeCenterLine never passes it, so 10 applies.
        /// </summary>
        private static LineSegment2D RetrieveCenterLine(Image<TColor, TDepth> source, IHoughLinesParameters parameters, out Image<TColor, TDepth> result, int minPointerWidth = 10)
        {

            double rho = parameters.RhoResolution;
            double theta = parameters.ThetaResolution;
            var intThreshold = parameters.IntersectionsThreshold;
            var minLineLength = parameters.MinLineLength;
            var maxLineGap = parameters.MaxGapBetweenLines;

            GALMEZAImaging.DetectLinesProbabilistic<TColor, TDepth>(source, Color.Red, out var detectedLines, rho, theta, intThreshold, minLineLength, maxLineGap, 1, 20);

            if (detectedLines.Count < 2)
            {
                throw new InvalidOperationException($"Two lines are needed to get the pointer center. Lines found: {detectedLines.Count}, apply proper line threshold to define a line.");
            }

            List<LineSegmentDefinition> firstSideLines = new List<LineSegmentDefinition>();
            List<LineSegmentDefinition> secondSideLines = new List<LineSegmentDefinition>();
            List<LineSegment2D> computedLines = new List<LineSegment2D>();

            //discriminate lines
            if (detectedLines[0].BlobInfo is LineInfo lineBlobInfo)
            {
                // The first detected segment seeds the first side, and every later segment is
                // compared with this seed alone, not with a side average.
                var firstSideLine = lineBlobInfo.ToLineSegment2D();
                firstSideLines.Add(new LineSegmentDefinition(firstSideLine.ToLineSegment()));
            }
            else
            {
                throw new InvalidOperationException("Blob info does not contain valid line information.");
            }

            for (var i = 1; i < detectedLines.Count; i++)
            {
                // Later entries without LineInfo are skipped, while a missing LineInfo on the
                // first entry throws.
                if (detectedLines[i].BlobInfo is LineInfo lineBlobInfoN)
                {
                    var newLine = new LineSegment(lineBlobInfoN.P1, lineBlobInfoN.P2);
                    // A segment that fails the test joins the seed's side: too close,
                    // perpendicular, or any exception during validation. A segment that passes is
                    // taken as the opposite edge.
                    if (!AreComplementaryLines(firstSideLines[0].LineSegment, newLine, minPointerWidth))
                    {
                        firstSideLines.Add(new LineSegmentDefinition(newLine));
                    }
                    else
                    {
                        secondSideLines.Add(new LineSegmentDefinition(newLine));
                    }
                }
            }

            if (firstSideLines.Count == 0 || secondSideLines.Count == 0)
            {
                throw new InvalidOperationException($"Could not get a valid line for each pointer side (2). Results extracted from hough algorithm: {detectedLines.Count}.");
            }

            // get mean line for each side
            var firstMeanLineDef = GeometryUtilities.GetAverageSimilarLine(firstSideLines.Select(l => l.Definition));
            // Each side is reduced to an averaged line definition, while its longest segment
            // supplies the x range used below.
            var secondMeanLineDef = GeometryUtilities.GetAverageSimilarLine(secondSideLines.Select(l => l.Definition));

            // get line segment with most length
            var firstLine = firstSideLines.MaxBy(l => l.LineSegment.Length).LineSegment;
            var secondLine = secondSideLines.MaxBy(l => l.LineSegment.Length).LineSegment;

            // The x values come from the longest segment and each y is recomputed on the averaged
            // line. A vertical average instead spans y from 0 to the image height.
            computedLines.Add(GetAdaptedLine(firstLine, firstMeanLineDef, null, null, 0, source.Height));
            computedLines.Add(GetAdaptedLine(secondLine, secondMeanLineDef, null, null, 0, source.Height));

            var centralizedLine = GetPointerCentralizedLine(computedLines[0], computedLines[1]);
            // Drawing goes to a clone, so Source itself is not drawn on.
            result = source.Clone();
            DrawCenterLine(ref result, centralizedLine, firstLine, firstMeanLineDef, secondLine, secondMeanLineDef);

            return centralizedLine.ToEmguLineSegment();
        }

        private static void DrawCenterLine(ref Image<TColor, TDepth> source, ILineSegment pointerCenterLine, ILineSegment firstSideLine,
            LineDefinition firstSideAverageLine, ILineSegment secondSideLine, LineDefinition secondSideAverageLine)
        {
            // Side lines are redrawn across the full width, x from 0 to Width, and the center line
            // is extended the same way below.
            var testLines = new List<LineSegment2D>
            {
                GetAdaptedLine(firstSideLine, firstSideAverageLine, 0, source.Width, 0, source.Height),
                GetAdaptedLine(secondSideLine, secondSideAverageLine, 0, source.Width, 0, source.Height)
            };

            foreach (var line in testLines)
            {
                GALMEZAImaging.DrawLine<TColor, TDepth>(ref source, line.P1, line.P2, Color.Red, 2);
            }

            var bigLineDef = new LineDefinition(pointerCenterLine.P1, pointerCenterLine.P2);
            var bigLine = GetAdaptedLine(pointerCenterLine, bigLineDef, 0, source.Width, 0, source.Height);
            GALMEZAImaging.DrawLine<TColor, TDepth>(ref source, bigLine.P1, bigLine.P2, Color.YellowGreen, 2);
        }

        /// <summary>
        /// Rebuilds a segment on adaptedDefinition. A null x bound falls back to oldLine's endpoint
        /// x, and each y is the definition's value at that x, rounded. Example: oldLine
        /// (10,7)-(50,26) with y = 0.5x gives (10,5)-(50,25), and x bounds 0 and 640 give
        /// (0,0)-(640,320).
        /// </summary>
        private static LineSegment2D GetAdaptedLine(ILineSegment oldLine, LineDefinition adaptedDefinition, int? initialXvalue = null, int? finalXvalue = null, int? minYvalue = null, int? maxYValue = null)
        {
            if (adaptedDefinition == null)
            {
                throw new ArgumentNullException(nameof(adaptedDefinition));
            }

            var p1X = initialXvalue ?? oldLine.P1.X;
            var p2X = finalXvalue ?? oldLine.P2.X;
            // A vertical line has no y for a given x, so the result stays at oldLine.P1.X and
            // spans minYvalue to maxYValue, or the full int range when they are null.
            if (adaptedDefinition.IsVerticalLine)
            {
                return new LineSegment2D(new Point(oldLine.P1.X, minYvalue ?? int.MinValue), new Point(oldLine.P1.X, maxYValue ?? int.MaxValue));
            }

            return new LineSegment2D(
                new Point(p1X, (int)Math.Round(adaptedDefinition.GetYValue(p1X))),
                new Point(p2X, (int)Math.Round(adaptedDefinition.GetYValue(p2X))));
        }

        private static ILineSegment GetPointerCentralizedLine(LineSegment2D line1, LineSegment2D line2)
        {
            var corners = new List<Point>
            {
                line1.P1,line1.P2,line2.P1,line2.P2
            };
            // Joins P1 to P1 and P2 to P2. If these joining lines cross inside the polygon of the
            // four corners, the two sides run in opposite directions.
            var lineOne = new LineDefinition(line1.P1, line2.P1);
            var lineTwo = new LineDefinition(line1.P2, line2.P2);
            var intersection = lineOne.GetIntersection(lineTwo);
            if (null == intersection)
            {
                return GeometryUtilities.GetCentralizedLine(line1.ToLineSegment(), line2.ToLineSegment());
            }

            if (!GeometryUtilities.IsPointInPolygon(corners.ToFloatPoints().ToList(), intersection.Value))
            {
                return GeometryUtilities.GetCentralizedLine(line1.ToLineSegment(), line2.ToLineSegment());
            }

            // The crossing lies inside, so line2 is reversed, pairing line1.P1 with line2.P2 and
            // line1.P2 with line2.P1.
            return GeometryUtilities.GetCentralizedLine(line1.ToLineSegment(), new LineSegment(line2.P2, line2.P1));
        }

        /// <summary>
        /// Any exception from ValidatePointerLines, whatever its cause, counts as not
        /// complementary.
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
        /// Throws unless the lines are far enough apart to be opposite edges. Vertical or
        /// horizontal pairs compare intercepts, and a horizontal-vertical pair is rejected. The
        /// checks below still run afterwards, since there is no early return.
        /// </summary>
        private static void ValidatePointerLines(ILineSegment line1, ILineSegment line2, double minDistanceAllowed)
        {
            var lineOne = new LineDefinition(line1.P1, line1.P2);
            var lineTwo = new LineDefinition(line2.P1, line2.P2);
            if (lineOne.IsVerticalLine && lineTwo.IsVerticalLine)
            {
                ValidateDistance(lineOne.XIntercept.Value, lineTwo.XIntercept.Value, minDistanceAllowed);
            }
            else if (lineOne.IsHorizontalLine && lineTwo.IsHorizontalLine)
            {
                ValidateDistance(lineOne.YIntercept.Value, lineTwo.YIntercept.Value, minDistanceAllowed);
            }
            else if ((lineOne.IsHorizontalLine && lineTwo.IsVerticalLine) || (lineOne.IsVerticalLine && lineTwo.IsHorizontalLine))
            {
                throw new InvalidOperationException("Lines are perpendicular.");
            }

            // A vertical line has no y for a given x, so its x-intercept is compared with the
            // other segment's endpoint x values, and one endpoint far enough away is sufficient.
            if (lineOne.IsVerticalLine )
            {
                 if (!IsValidDistance(lineOne.XIntercept.Value, line2.P1.X, minDistanceAllowed) && !IsValidDistance(lineOne.XIntercept.Value, line2.P2.X, minDistanceAllowed))
                {
                    throw new InvalidOperationException($"Distances between corner lines are too short. Min distance allowed: {minDistanceAllowed}");
                }
            }

            else if (lineTwo.IsVerticalLine)
            {
                if (!IsValidDistance(lineTwo.XIntercept.Value, line1.P1.X, minDistanceAllowed) && !IsValidDistance(lineTwo.XIntercept.Value, line1.P2.X, minDistanceAllowed))
                {
                    throw new InvalidOperationException($"Distances between corner lines are too short. Min distance allowed: {minDistanceAllowed}");
                }
            }

            else
            {
                // Both lines are sampled at the midpoint of the longer segment, along the axis it
                // spans most. Example: (0,0)-(100,10) and (0,30)-(80,38) are sampled at x = 50,
                // giving y values 5 and 35, a gap of 30 that passes with the default 10.
                var biggerLine = line1.Length >= line2.Length ? line1 : line2;
                double middleLineValueX1, middleLineValueX2;
                if (Math.Abs(biggerLine.P1.X - biggerLine.P2.X) > Math.Abs(biggerLine.P1.Y - biggerLine.P2.Y))
                {
                    var middlePoint = (biggerLine.P1.X + biggerLine.P2.X) / 2;
                    middleLineValueX1 = lineOne.GetYValue(middlePoint);
                    middleLineValueX2 = lineTwo.GetYValue(middlePoint);
                }
                else
                {
                    var middlePoint = (biggerLine.P1.Y + biggerLine.P2.Y) / 2;
                    middleLineValueX1 = lineOne.GetXValue(middlePoint);
                    middleLineValueX2 = lineTwo.GetXValue(middlePoint);
                }

                ValidateDistance(middleLineValueX1, middleLineValueX2, minDistanceAllowed);
            }
        }

        /// <summary>
        /// The gap must exceed the minimum strictly: with 10, values 20 and 31 pass, while 20 and
        /// 30 fail.
        /// </summary>
        private static bool IsValidDistance(double interceptOne, double interceptTwo, double minDistanceAllowed)
        {
            var min = Math.Min(interceptOne, interceptTwo);
            var max = Math.Max(interceptOne, interceptTwo);

            return (max) - minDistanceAllowed > min;
        }

        /// <summary>
        /// Throws exactly when IsValidDistance would return false for the same values; the argument
        /// order does not matter.
        /// </summary>
        private static void ValidateDistance(double interceptOne, double interceptTwo, double minDistanceAllowed)
        {
            var minIntercept = Math.Min(interceptOne, interceptTwo);
            var maxIntercept = Math.Max(interceptOne, interceptTwo);
            if ((maxIntercept) - minDistanceAllowed <= minIntercept)
            {
                throw new InvalidOperationException($"Distance between lines is too short. Distance: {maxIntercept - minIntercept}. Min distance allowed: {minDistanceAllowed}.");
            }
        }
    }
}
