/*
 * Detects segments in the ROI's Canny edges and merges those lying along a line already kept. It
 * draws the kept lines on a copy of the ROI image and judges their count against the expected
 * range.
 */
using System.Drawing;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Counts the lines of the ROI: the Hough segments of its Canny edges, a segment within 5º and
    /// <see cref="LineCountParameters.LineMergeDistance"/> of a longer one being part of the same line.
    /// </summary>
    public class LineCountProcessor : RoiSeparableImageProcessorBase<LineCountParameters, ProcessRangeResult<uint>, Bgr, byte, Bgr, byte>
    {
        private const double MaxAngleDifference = 5;

        public override bool IsSingleRoiProcess => true;
        public override bool IsObjectManagerRequired => false;

        protected override ProcessRangeResult<uint> RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> inputModel, LineCountParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjects)
        {
            GALMEZAImaging.DetectLinesProbabilistic(GetCannyImage(inputModel.Image, parameters), Color.Red, out var segments, parameters.RhoResolution, parameters.ThetaResolution,
                parameters.IntersectionsThreshold, parameters.MinLineLength, parameters.MaxGapBetweenLines, 1, int.MaxValue);
            var lines = new List<LineInfo>();
            // The query is lazy, so each segment is tested against the lines kept so far while the
            // list grows. The first segment of a group is kept and later ones are dropped, so the
            // count depends on segment order.
            foreach (var segment in segments.Select(s => (LineInfo)s.BlobInfo).Where(s => !lines.Any(line => IsPartOf(s, line, parameters.LineMergeDistance))))
                lines.Add(segment);

            var image = inputModel.Image.Clone();
            lines.ForEach(line => GALMEZAImaging.DrawLine(ref image, line.P1, line.P2, Color.LimeGreen, 2));
            visionObjects = new VisionObjectSets();
            visionObjects.RegisterRange(lines.Select((line, i) => new VisionObject($"Line_{i}", line)), inputModel.Roi);
            return new ProcessRangeResult<uint>(parameters.ExpectedMin, parameters.ExpectedMax, (uint)lines.Count) { Image = image, Details = $"Line count: {lines.Count}" };
        }

        private static bool IsPartOf(LineInfo segment, LineInfo line, double maxDistance)
        {
            // The modulo and the min below treat directions 180º apart as equal: rotations 2º and
            // 178º give 176, then min(176, 4) = 4, which is within 5º.
            var angle = Math.Abs(segment.Rotation - line.Rotation) % 180;
            double dx = line.P2.X - line.P1.X, dy = line.P2.Y - line.P1.Y;
            // This is the perpendicular distance from the segment centre to the infinite line
            // through P1 and P2: for a line (0,0)-(10,0) and a centre at (5,3), |10·3 − 0·5| / 10
            // = 3.
            var distance = Math.Abs(dx * (segment.Center.Y - line.P1.Y) - dy * (segment.Center.X - line.P1.X)) / Math.Sqrt(dx * dx + dy * dy);
            return Math.Min(angle, 180 - angle) <= MaxAngleDifference && distance <= maxDistance;
        }
    }
}
