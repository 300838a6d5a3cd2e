using Emgu.CV;
using Emgu.CV.Structure;
using System.Collections.Generic;

namespace GALMEZA.Vision.Models.ProcessResults
{
    /// <summary>
    /// TValue must be comparable so IsValid can order values against MinValue.
    /// </summary>
    public class MinProcessResult<TValue> : ProcessSingleResult<TValue>
        where TValue: struct, System.IComparable<TValue>
    {
        #region Public properties
        /// <summary>
        /// Gets the min value. That value is the value where the result pass defined value from configuration.
        /// </summary>
        public TValue MinValue { get; }

        /// <summary>
        /// Gets a boolean value that indicates if history point values are compared inclusively or exclusively. If true value are compare as value >= min value, elst as value > min value.
        /// </summary>
        public bool IsInclusive { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Comparison defaults to inclusive, so a value equal to minValue passes unless isInclusive
        /// is false.
        /// </summary>
        public MinProcessResult(Image<Bgr, byte> image, TValue minValue, TValue value, bool isInclusive = true, IEnumerable<VisionObject> objects = null, string details = null) : base(image, value, objects, details)
        {
            MinValue = minValue;
            IsInclusive = isInclusive;
        }
        #endregion

        #region Overrided members
        protected override bool IsValid(TValue value)
        {
            // Exclusive mode rejects a value equal to the minimum: with MinValue 10, a value of 10
            // fails here but passes below.
            if (!this.IsInclusive) return value.CompareTo(this.MinValue) > 0;
            return value.CompareTo(this.MinValue) >= 0;
        }
        #endregion
    }
}
