/*
 * Holds a value and an expected value of an equatable type, both set only by the constructor, and
 * judges a pass when they are equal. Judge and DetailedJudge compare Value with CompareValue, or
 * with a context cast to T that stands in for CompareValue. ToExecutionResult packages the
 * detailed verdict together with the VisionObjects gathered in Objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
    public class ProcessImmutableResult<T> : IProcessResult where T : IEquatable<T>
    {
        public JudgementType JudgeType => JudgementType.Unknown;
        public List<VisionObject> Objects { get; set; }
        public string Details { get; set; }
        public T CompareValue { get; }
        public T Value { get; }
        public System.Drawing.Bitmap Bitmap => Image.AsBitmap();
        public Image<Bgr, byte> Image { get; set; }

        public ProcessImmutableResult(T value, T comparison)
        {
            Value = value;
            CompareValue = comparison;
            Objects = new List<VisionObject>();
        }

        public object GetComparisonValue()
        {
            return Value;
        }

        public bool Judge()
        {
            // Equality goes through IEquatable<T>.Equals by way of the constraint, and a null
            // Value for a reference type T throws NullReferenceException.
            return Value.Equals(CompareValue);
        }

        public bool Judge(object context)
        {
            if (context == null)
            {
                return false;
            }
            // The context replaces CompareValue for this call only, and a context that is not a T
            // throws InvalidCastException.
            return Value.Equals((T) context);
        }

        public JudgeResult DetailedJudge()
        {
            return new JudgeResult(Judge(), GetJudgeDetails(), Value);
        }

        public JudgeResult DetailedJudge(object context)
        {
            if (context == null)
            {
                return new JudgeResult(false, "Context is null.", Value);
            }
            return new JudgeResult(Judge((T) context), GetJudgeDetails(context), Value);
        }

        private string GetJudgeDetails(object context = null)
        {
            // With no context the expected side falls back to CompareValue, so Value 3 and
            // CompareValue 5 give "Expected: 5, Received: 3.".
            return $"Expected: {context ?? CompareValue}, Received: {Value}.";
        }

        public ExecutionResult ToExecutionResult()
        {
            var shapes = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index,
                obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));
            return new ExecutionResult(JudgeType, DetailedJudge(), shapes.ToList());
        }

        public void ChangeRange(object newMin, object newMax)
        {
        }

        public void SetComparisonValue(object newValue)
        {
        }

        public void SetMax(object newMax)
        {
        }

        public void SetMin(object newMin)
        {
        }
    }
}
