/*
 * The selectable logical bitwise operations, including negated forms, a NOT and a difference.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum BitwiseOperation
    {
        LogicalAND,
        LogicalNAND,
        LogicalOR,
        LogicalNOR,
        LogicalXOR,
        LogicalXNOR,
        LogicalNot,
        LogicalDifference
    }
}
