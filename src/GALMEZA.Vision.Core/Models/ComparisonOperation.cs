/*
 * The five ways to compare a value: less, less or equal, equal, greater or equal, greater.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum ComparisonOperation
    {
        ValueLess,
        ValueLessOrEqual,
        ValueEqual,
        ValueGreaterOrEqual,
        ValueGreater
    }
}
