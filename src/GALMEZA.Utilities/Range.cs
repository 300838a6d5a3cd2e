/*
 * Bounds are stored unchecked; a reversed or null pair is only detected by IsValid.
 */
namespace GALMEZA.Utilities
{
    /// <summary>
    /// A closed or open interval between <see cref="Min"/> and <see cref="Max"/>.
    /// </summary>
    public class Range<T> where T : IComparable<T>
    {
        public T Min { get; set; }
        public T Max { get; set; }

        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Equal bounds count as valid, e.g. [5, 5].
        /// </summary>
        public bool IsValid() => Min != null && Max != null && Min.CompareTo(Max) <= 0;

        /// <summary>
        /// Inclusive: 5 is in [5, 9]; exclusive it is not, nor is 9.
        /// </summary>
        public bool Contains(T value, bool inclusive)
        {
            return inclusive
                ? value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0
                : value.CompareTo(Min) > 0 && value.CompareTo(Max) < 0;
        }

        public override string ToString() => $"[{Min}, {Max}]";
    }
}
