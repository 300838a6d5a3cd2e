/*
 * Arithmetic operations to choose from, from addition and division to logarithm, exponential and
 * square root.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum MathOperation
    {
        Addition,
        Subtraction,
        Average,
        Division,
        Maximum,
        Minimum,
        Modulo,
        Multiplication,
        Product,
        Log,
        Exp,
        Power2,
        Sqrt,
        PowX,
        Pow1X
    }
}
