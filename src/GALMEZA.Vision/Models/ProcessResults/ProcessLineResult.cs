/*
 * Records the outcome of a line search: a pass means a LineSegment2D was found, and a fail means
 * the nullable Line is null. DetailedJudge turns the segment into readable text and a compact
 * coordinate string, and the context arguments of Judge and DetailedJudge are ignored.
 * CreateInvalidLineResult builds the failing form with the inspected image attached.
 * SetComparisonValue can later store a found line into the same object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
    public class ProcessLineResult : IProcessResult
    {
        public JudgementType JudgeType => JudgementType.Unknown;
        public List<VisionObject> Objects { get; set; }
        public string Details { get; set; }
        /// <summary>
        /// Null stands for no line, and Judge and DetailedJudge key off this alone.
        /// </summary>
        private LineSegment2D? Line { get; set; }
        public System.Drawing.Bitmap Bitmap => Image.AsBitmap();
        public Image<Bgr, byte> Image { get; set; }

        public ProcessLineResult(LineSegment2D? line, string details=null)
        {
            Line = line;
            Objects = new List<VisionObject>();
            Details = details ?? String.Empty;
        }

        public static IProcessResult CreateInvalidLineResult(Image<Bgr, byte> image, string details=null)
        {
            // The image is attached in the initializer because the constructor takes none.
            return new ProcessLineResult(null)
            {
                Image = image,
                Details = details ?? String.Empty
            };
        }

        public JudgeResult DetailedJudge()
        {
            // Line.Value is read only after Judge confirms a line. The third JudgeResult argument
            // carries the coordinates, so P1 (3,4) and P2 (10,20) give "{3,4},{10,20}", while a
            // missing line uses "{-1,-1},{-1,-1}".
            return Judge()
                ? new JudgeResult(true, $"Line found. P1:{GetPointToString(Line.Value.P1)}, P2:{GetPointToString(Line.Value.P2)}", GetLineToString(Line.Value))
                : new JudgeResult(false, "No line found.", "{-1,-1},{-1,-1}");
        }

        public JudgeResult DetailedJudge(object context)
        {
            return DetailedJudge();
        }

        private static string GetLineToString(LineSegment2D line)
        {
            return GetPointToString(line.P1) + "," + GetPointToString(line.P2);
        }

        private static string GetPointToString(Point point)
        {
            // The doubled braces are literal braces, so the point (3,4) becomes "{3,4}".
            return $"{{{point.X},{point.Y}}}";
        }

        public bool Judge()
        {
            return Line != null;
        }

        public bool Judge(object context)
        {
            return Judge();
        }

        public void SetComparisonValue(object newValue)
        {
            // Any other type, including null, leaves the current Line unchanged.
            if (newValue is LineSegment2D lineSegment2D)
            {
                Line = lineSegment2D;
            }
        }

        public object GetComparisonValue()
        {
            // Boxing a null LineSegment2D? yields null, so callers get null when no line was
            // found.
            return Line;
        }

        public void SetMax(object newMax)
        {
            throw new NotImplementedException("SetMax not implemented in ProcessLineResult.");
        }

        public void SetMin(object newMin)
        {
            throw new NotImplementedException("SetMin not implemented in ProcessLineResult.");
        }

        public void ChangeRange(object newMin, object newMax)
        {
            throw new NotImplementedException("ChangeRange not implemented in ProcessLineResult");
        }

        public ExecutionResult ToExecutionResult()
        {
            var shapes = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index,
                obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));
            return new ExecutionResult(JudgeType, DetailedJudge(), shapes.ToList());
        }
    }
}
