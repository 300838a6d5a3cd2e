/*
 * Base for results that hold one comparable value. Subclasses supply IsValid, and judging,
 * detailed judging and the execution result all go through it, either on the stored value or on a
 * value passed as context.
 */
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
    /// <summary>
    /// A result holding one value, judged by <see cref="IsValid"/>.
    /// </summary>
    public abstract class ProcessSingleResult<TValue> : IProcessResult
        where TValue : struct, IComparable<TValue>
    {
        public JudgementType JudgeType => JudgementType.Range;
        public string Details { get; set; }
        public List<VisionObject> Objects { get; set; }
        public Bitmap Bitmap => Image.AsBitmap();
        public Image<Bgr, byte> Image { get; set; }
        public TValue Value { get; private set; }

        protected ProcessSingleResult(Image<Bgr, byte> image, TValue value, IEnumerable<VisionObject> objects = null, string details = null)
        {
            Image = image;
            Value = value;
            // The objects are copied into a new list, and null gives an empty list; null details
            // become an empty string.
            Objects = objects?.ToList() ?? new List<VisionObject>();
            Details = details ?? string.Empty;
        }

        protected abstract bool IsValid(TValue value);

        public bool Judge() => IsValid(Value);

        /// <summary>
        /// Context replaces the stored value only when it has exactly type TValue: for a uint
        /// result, 5u is judged, but a boxed int 5 falls back to Value.
        /// </summary>
        public bool Judge(object context) => context is TValue value ? IsValid(value) : Judge();

        public JudgeResult DetailedJudge() => new(Judge(), Details, Value);

        public JudgeResult DetailedJudge(object context) => context is TValue value ? new(IsValid(value), Details, value) : DetailedJudge();

        public void ChangeRange(object newMin, object newMax)
        {
        }

        /// <summary>
        /// A value of any other type is ignored and leaves Value unchanged.
        /// </summary>
        public void SetComparisonValue(object newValue)
        {
            if (newValue is TValue value)
                Value = value;
        }

        public object GetComparisonValue() => Value;

        public void SetMin(object newMin)
        {
        }

        public void SetMax(object newMax)
        {
        }

        public ExecutionResult ToExecutionResult()
        {
            // Each object becomes a shape built from its name and from its BlobInfo's index,
            // centre and enclosing rectangle.
            var shapes = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index, obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));
            return new ExecutionResult(JudgeType, DetailedJudge(), shapes.ToList());
        }
    }
}
