/*
 * Serves as the base for pass/fail results whose verdict comes entirely from the abstract Result
 * property supplied by a derived class. Judge, DetailedJudge and GetComparisonValue all report
 * Result, and any context argument is ignored. The range and comparison setters leave the object
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
    public abstract class ProcessSingleResult : IProcessResult
    {
        public JudgementType JudgeType => JudgementType.Unknown;
        public string Details { get; set; }
        public List<VisionObject> Objects { get; set; }
        public System.Drawing.Bitmap Bitmap => Image.AsBitmap();
        public Image<Bgr, byte> Image { get; set; }
        /// <summary>
        /// The derived getter runs each time Judge, DetailedJudge or GetComparisonValue reads it.
        /// </summary>
        public abstract bool Result { get; }

        public ProcessSingleResult()
        {
            Objects = new List<VisionObject>();
        }

        public bool Judge()
        {
            return Result;
        }

        public bool Judge(object context)
        {
            return Judge();
        }

        public JudgeResult DetailedJudge()
        {
            // No details text and a null value are attached, so only the boolean carries
            // information.
            return new JudgeResult(Result, string.Empty, null);
        }

        public JudgeResult DetailedJudge(object context)
        {
            return DetailedJudge();
        }

        public void ChangeRange(object newMin, object newMax)
        {
        }

        public void SetComparisonValue(object newValue)
        {
        }

        public object GetComparisonValue()
        {
            return Result;
        }

        public void SetMin(object newMin)
        {
        }

        public void SetMax(object newMax)
        {
        }

        public ExecutionResult ToExecutionResult()
        {
            // Each collected VisionObject becomes one shape entry with its name, blob index,
            // center and enclosing rectangle.
            var shapes = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index,
                obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));
            return new ExecutionResult(JudgeType, DetailedJudge(), shapes.ToList());
        }
    }
}
