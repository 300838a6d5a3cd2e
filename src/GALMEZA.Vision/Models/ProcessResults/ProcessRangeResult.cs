/*
 * Judges a comparable value against a min–max range held in a Range<T> from the utilities library.
 * The public Min and Max mirror _range, and SetMin, SetMax and ChangeRange write both so they stay
 * in step. Judge passes only when the range reports itself valid and contains Value. DetailedJudge
 * reports an invalid range on its own before judging, and ToExecutionResult carries that verdict
 * with the collected VisionObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALMEZA.Utilities;
using GALMEZA.Vision.Core.Interfaces;
using Emgu.CV;
using Emgu.CV.Structure;

namespace GALMEZA.Vision.Models.ProcessResults
{
    public class ProcessRangeResult<T> : IProcessResult
        where T : IComparable<T>
    {
        /// <summary>
        /// Judge and DetailedJudge read their bounds from here. Assigning the Min or Max property
        /// directly does not reach this field, and only SetMin and SetMax update both.
        /// </summary>
        private readonly Range<T> _range;
        public T Min { get; set; }
        public T Max { get; set; }
        public T Value { get; set; }
        public string Details { get; set; }
        public JudgementType JudgeType => JudgementType.Range;
        public List<VisionObject> Objects { get; set; }
        public System.Drawing.Bitmap Bitmap => Image.AsBitmap();
        public Image<Bgr, byte> Image { get; set; }

        public ProcessRangeResult(T min, T max, T value)
        {
            Min = min;
            Max = max;
            Value = value;
            Objects = new List<VisionObject>();

            _range = new Range<T>(min, max);
            if (!_range.IsValid())
            {
                // Details is written only here, so it reflects the range as constructed.
                Details =$"Range: {_range} is invalid";
            }
        }

        public bool Judge()
        {
            return _range.IsValid() && _range.Contains(Value, true); 
        }

        public bool Judge(object context)
        {
            return Judge();
        }

        public JudgeResult DetailedJudge()
        {
            if (!_range.IsValid())
            {
                return new JudgeResult(false, $"Range ({_range.Min}-{_range.Max}) is not valid.", Value);
            }
            return new JudgeResult(Judge(), GetJudgeDetails(), Value);
        }

        private string GetJudgeDetails()
        {
            // Value 5 with bounds 1 and 10 gives "Value:5 Min:1 Max:10".
            return $"Value:{Value} Min:{_range.Min} Max:{_range.Max}";
        }

        public JudgeResult DetailedJudge(object context)
        {
            return DetailedJudge();
        }

        public void ChangeRange(object newMin, object newMax)
        {
            SetMin(newMin);
            SetMax(newMax);
        }

        public void SetComparisonValue(object newValue)
        {
            // The cast throws InvalidCastException for an object of another type, and
            // NullReferenceException for null when T is a value type.
            Value = (T) newValue;
        }

        public object GetComparisonValue()
        {
            return Value;
        }

        public void SetMin(object newMin)
        {
            _range.Min = Min = (T)newMin;
        }

        public void SetMax(object newMax)
        {
            _range.Max = Max = (T)newMax;
        }

        public ExecutionResult ToExecutionResult()
        {
            var shapes = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index,
                obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));
            return new ExecutionResult(JudgeType, DetailedJudge(), shapes.ToList());
        }
    }
}
